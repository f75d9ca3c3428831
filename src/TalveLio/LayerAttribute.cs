/*
 * Property attribute carrying a layer index in its public Layer field.
 */
using UnityEngine;

namespace TalveLio
{
	public class LayerAttribute : PropertyAttribute
	{
		public int Layer;

		public LayerAttribute()
			: base() { }
	}
}
