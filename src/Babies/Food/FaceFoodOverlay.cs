/*
 * Hit-tests world points against the face, eyes and mouth, and creates attachment sockets for
 * food. Every test uses Vector2.Distance, so the z depth of both points is dropped. CreateSocket
 * gives each new socket a z depth that follows a curved face surface.
 */
using UnityEngine;
using BabyPuppet;

namespace Babies.Food
{ 
	public class FaceFoodOverlay : FaceOverlay 
	{
		[SerializeField]
		public FacePartSocket LeftEyeSocket;
		[SerializeField]
		public FacePartSocket RightEyeSocket;
		[SerializeField]
		public FacePartSocket MouthSocket;
		[SerializeField]
		public float FaceRadius = 0.67f;
		[SerializeField]
		public float MouthRadius = 0.12f;

		public bool IsPointOnFace(Vector3 pos)
		{
			// A point counts as on the face only inside 80% of FaceRadius, which is 0.536 with the
			// default 0.67.
			return Vector2.Distance(pos, Transform.position) < FaceRadius * 0.8f;
		}

		public bool OnLeftEye(Vector3 pos)
		{
			return Vector2.Distance(pos, LeftEyeSocket.Transform.position) < 0.12f;
		}

		public bool OnRightEye(Vector3 pos)
		{
			return Vector2.Distance(pos, RightEyeSocket.Transform.position) < 0.12f;
		}

		public bool OnMouth(Vector3 pos)
		{
			return Vector2.Distance(pos, MouthSocket.Transform.position) < 0.3f;
		}

		/// <summary>
		/// The depth comes from the planar distance to Sockets, which also becomes the parent. That
		/// distance is normalised by FaceRadius and clamped to 0..1. The z value is minus the
		/// absolute value of cos(t·π/2)·FaceRadius. At the centre z is -0.67, at half radius it is
		/// about -0.47, and at or beyond FaceRadius it is 0.
		/// </summary>
		public FacePartSocket CreateSocket(Vector3 socketPos)
		{
			GameObject socketObj = new GameObject();
			socketObj.name = "FacePartSocket";
			float dist = Vector2.Distance(socketPos, Sockets.position);
			float distConst = Mathf.Clamp01(dist / FaceRadius);
			Vector3 pos = socketPos;
			pos.z = -Mathf.Abs(Mathf.Cos(distConst * Mathf.PI * 0.5f) * FaceRadius);
			socketObj.transform.position = pos;
			socketObj.transform.parent = Sockets;
			return socketObj.AddComponent<FacePartSocket>();
		}

		void FoodOverFace()
		{
		}
	}
}
