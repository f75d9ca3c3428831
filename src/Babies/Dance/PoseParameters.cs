/*
 * Serializable pose data: body parameters pick a part, a motion and a signed amount, and the look
 * offset gives an angle and distance, both in -1..1.
 */
using System;
using UnityEngine;
using BabyPuppet;

namespace Babies.Dance
{
	[System.Serializable]
	public class PoseBodyParameter
	{
		[SerializeField][HideInInspector]
		public BodyPartKey PartKey;
		[SerializeField][HideInInspector]
		public BodyPartMotionKey MotionKey;
		[SerializeField][Range(-1f, 1f)]
		public float Amount;
		[SerializeField][HideInInspector]
		public bool Invert;
	}
	
	[System.Serializable]
	public class PoseLookOffset
	{
		[SerializeField][Range(-1f, 1f)]
		public float Angle;
		[SerializeField][Range(-1f, 1f)]
		public float Distance;
	}
}
