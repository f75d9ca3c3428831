/*
 * Gives a body part a circular grab area centred at LocalPosition in the part's space. It
 * hit-tests world points against it and records the grab in local space so the point moves with
 * the part.
 */
using UnityEngine;

namespace BabyPuppet
{
	public class BodyPartHandle : MonoBehaviour
	{
		public BodyPart BodyPart
		{
			get
			{
				if(!m_BodyPart) m_BodyPart = GetComponent<BodyPart>();
				return m_BodyPart;
			}
		}

		public bool IsGrabbed { get; private set; }

		public Vector2 GrabPoint
		{
			get
			{
				return Transform.TransformPoint(LocalGrabPoint);
			}
			private set
			{
				// Stored in local space, so GrabPoint follows the part as it rotates or moves.
				LocalGrabPoint = Transform.InverseTransformPoint(value);
			}
		}

		public Vector2 LocalGrabPoint { get; private set; }

		public Vector3 Position
		{
			get
			{
				return Transform.TransformPoint(LocalPosition);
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

		public void Grab(Vector3 grabPoint)
		{
			GrabPoint = grabPoint;
			IsGrabbed = true;
		}

		public void Release()
		{
			IsGrabbed = false;
		}

		/// <summary>
		/// Ignores z. With radius 0.5, a point 0.4 away hits and one 0.6 away does not.
		/// </summary>
		public bool HitTest(Vector3 worldPoint)
		{
			var dist = (Vector2)(worldPoint - Position);
			return dist.sqrMagnitude <= Radius * Radius;
		}

		void OnDrawGizmosSelected()
		{
		}

		[SerializeField]
		public Vector3 LocalPosition;

		[Range(0.0f, 1.0f)]
		[SerializeField]
		public float Radius;

		BodyPart m_BodyPart;
		Transform m_Transform;
	}
}
