using UnityEngine;

namespace TalveLio
{
	public interface IDepthGroupElement
	{
		// Set by DepthGroup.AddElement and cleared by RemoveElement.
		DepthGroup DepthGroup { get; set; }
		Transform Transform { get; }
	}
}
