/*
 * Swings a hanger as a damped pendulum about its z axis, driven by a pull toward upright and by
 * the device's gyro user acceleration. Bodysuit calls Align each frame while hanging, and Rock on
 * reveal and grab.
 */
using UnityEngine;

namespace Babies.Dress
{
	public class BodysuitHanger : MonoBehaviour
	{
		[Header("Align")]
		[SerializeField] public Transform Anchor;

		[Header("Motion")]
		[Range(0f, 1f)] [SerializeField] public float Gravity;
		[Range(0f, 1f)] [SerializeField] public float SwingDamping;
		[Range(0f, 2f)] [SerializeField] public float RockForce;

		private Transform m_Anchor;
		private Transform m_Transform;

		public float SwingAngle
		{
			get
			{
				return Transform.localEulerAngles.z;
			}
			set
			{
				Transform.localEulerAngles = value * Vector3.forward;
			}
		}

		public float SwingVelocity { get; set; }

		public Transform Transform
		{
			get
			{
				if (!m_Transform)
				{
					m_Transform = GetComponent<Transform>();
				}

				return m_Transform;
			}
		}

		private Vector3 Down
		{
			get
			{
				return Transform.TransformDirection(Vector3.down);
			}
		}

		private Vector2 LocalAnchorPoint
		{
			get
			{
				return Anchor.localPosition;
			}
		}

		private float ShakeForce
		{
			get
			{
				// The z of the cross product is the hanger's down direction crossed with the
				// sideways acceleration, capped at length 1 and scaled by 0.3.
				return +0.3f * Vector3.Cross(Down, Vector3.ClampMagnitude((Vector2) Input.gyro.userAcceleration, 1f)).z;
			}
		}

		private float SwingForce
		{
			get
			{
				// Equals −Gravity times the sine of the tilt, so it always pushes back toward
				// hanging straight.
				return +1f * Gravity * Vector3.Cross(Down, Vector3.down).z;
			}
		}

		public void Align(Bodysuit bodysuit)
		{
			// Moves the suit so its top point sits on the anchor, but only when the suit is a
			// direct child of this hanger.
			if (bodysuit.Transform.parent == Transform)
			{
				Vector2 currentTopPoint = Transform.InverseTransformPoint(bodysuit.TopPoint);
				Vector2 displacement    = LocalAnchorPoint - currentTopPoint;

				bodysuit.Transform.localPosition += (Vector3) displacement;
			}
		}

		public void Rock()
		{
			// Adds RockForce in the direction already swinging. Mathf.Sign returns 1 for zero, so
			// a hanger at rest swings positive.
			SwingVelocity += +1f * Mathf.Sign(SwingVelocity) * RockForce;
		}

		void Update()
		{
			SwingVelocity += ShakeForce + SwingForce;
			// A SwingDamping of 0.1 keeps 90% of the speed each frame.
			SwingVelocity *= Mathf.Clamp01(1f - SwingDamping);
			SwingAngle    += SwingVelocity;
		}
	}
}
