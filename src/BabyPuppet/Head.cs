/*
 * A body part that uses the base socket behaviour unchanged.
 */
using UnityEngine;

namespace BabyPuppet
{
	public class Head : BodyPart
	{
		[ContextMenu("ApplySocket")]
		public override void ApplySocket()
		{
			base.ApplySocket();
		}
	}
}
