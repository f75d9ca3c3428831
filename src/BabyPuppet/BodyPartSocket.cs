/*
 * Marks an anchor point for a body part. Its rotation setters replace only the z Euler angle and
 * keep x and y.
 */
using UnityEngine;

namespace BabyPuppet
{
	using MathUtil = TalveLio.MathUtil;

	public class BodyPartSocket : MonoBehaviour
	{
		public Vector2 Position
		{
			get
			{
				return Transform.position;
			}
		}

		public Vector2 LocalPosition
		{
			get
			{
				return Transform.localPosition;
			}
		}

		public float Rotation
		{
			get
			{
				return MathUtil.WrappedAngle(Transform.eulerAngles.z);
			}
			set
			{
				Transform.eulerAngles = (Vector3)(Vector2)Transform.eulerAngles + value * Vector3.forward;
			}
		}

		public float LocalRotation
		{
			get
			{
				return MathUtil.WrappedAngle(Transform.localEulerAngles.z);
			}
			set
			{
				Transform.localEulerAngles = (Vector3)(Vector2)Transform.localEulerAngles + value * Vector3.forward;
			}
		}

		public Transform Transform
		{
			get
			{
				if(!m_Transform) m_Transform = GetComponent<Transform>();
				return m_Transform;
			}
		}

		Transform m_Transform;
	}
}
