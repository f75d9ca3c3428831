/*
 * Models one rigid puppet part that rotates about its pivot, with an angular velocity, mass,
 * stiffness and damping. Velocity is in radians per update and is turned into degrees when added
 * to the local z rotation. The resting rotation, captured in Awake and later changed by animators,
 * defines a resting end point that pull controllers aim for. A socket can pin the part's x/y
 * position, and child handles report whether it is grabbed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BabyPuppet
{
	using MathUtil = TalveLio.MathUtil;

	public class BodyPart : MonoBehaviour
	{
		public float AngularVelocity
		{
			get
			{
				return m_AngularVelocity;
			}
			set
			{
				// A zero AngularRange marks the part as fixed, so any velocity written to it
				// becomes 0.
				m_AngularVelocity = IsFixed ? 0.0f : value;
			}
		}

		public Vector2 EndPoint
		{
			get
			{
				return Transform.TransformPoint(LocalEndPoint);
			}
		}

		public float EndPointLength
		{
			get
			{
				return (EndPoint - Position).magnitude;
			}
		}

		public bool IsFixed
		{
			get
			{
				return AngularRange == 0.0f;
			}
		}

		public bool IsGrabbed
		{
			get
			{
				foreach(var handle in Handles) {
					if(handle.IsGrabbed) return true;
				}
				return false;
			}
		}

		public Vector2 Position
		{
			get
			{
				return Transform.position;
			}
		}

		public float LocalRestingRotation
		{
			get
			{
				return m_LocalRestingRotation;
			}
			set
			{
				m_LocalRestingRotation = MathUtil.WrappedAngle(value);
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
				// Dropping to Vector2 zeroes z before the new angle is added, so x and y Euler
				// angles are kept and z is replaced.
				Transform.localEulerAngles = (Vector3)(Vector2)Transform.localEulerAngles + value * Vector3.forward;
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

		public Vector2 RestingEndPoint
		{
			get
			{
				return CalculateRestingEndPoint();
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

		/// <summary>
		/// Damping 0.1 keeps 90% of the velocity each update. The clamp keeps the factor in 0–1.
		/// </summary>
		public virtual void ApplyDamping()
		{
			AngularVelocity *= Mathf.Clamp01(1.0f - AngularDamping);
		}

		[ContextMenu("ApplySocket")]
		public virtual void ApplySocket()
		{
			if(Socket) ApplySocketPosition();
		}

		public virtual void ApplyVelocities()
		{
			LocalRotation += Mathf.Rad2Deg * AngularVelocity;
		}

		[Header("BodyPart")]
		[SerializeField]
		public BodyPartKey Key;

		[SerializeField]
		public BodyPartSocket Socket;

		[SerializeField]
		public Vector2 LocalEndPoint;

		[Header("Angular")]
		[Range(0.0f, 180.0f)]
		[SerializeField]
		public float AngularRange;

		[Range(0.01f, 5.0f)]
		[SerializeField]
		public float AngularMass;

		[Range(0.0f, 1.0f)]
		[SerializeField]
		public float AngularStiffness;

		[Range(0.0f, 1.0f)]
		public float AngularDamping;

		float m_AngularVelocity;
		HashSet<BodyPartHandle> m_Handles;
		float m_LocalRestingRotation;
		Transform m_Transform;

		protected HashSet<BodyPartHandle> Handles
		{
			get
			{
				// Collected once, on first use. Handles added as children later are not seen.
				if(m_Handles == null) m_Handles = new HashSet<BodyPartHandle>(GetComponentsInChildren<BodyPartHandle>());
				return m_Handles;
			}
		}

		protected virtual void Awake()
		{
			// The pose the part starts in becomes its resting pose.
			LocalRestingRotation = LocalRotation;
		}

		protected virtual void OnDrawGizmosSelected()
		{
		}

		/// <summary>
		/// Copies only x and y from the socket and keeps the part's own z depth.
		/// </summary>
		protected virtual void ApplySocketPosition()
		{
			var sp = Socket.Position;
			var lp = Transform.position;
			lp.x = sp.x;
			lp.y = sp.y;
			Transform.position = lp;
		}

		/// <summary>
		/// Rotates LocalEndPoint by the resting rotation rather than the current one, so this is
		/// where the end point would sit at rest, converted out of the parent's space.
		/// </summary>
		protected virtual Vector2 CalculateRestingEndPoint()
		{
			var p = (Vector2)(Transform.localPosition + Quaternion.Euler(LocalRestingRotation * Vector3.forward) * LocalEndPoint);
			return Transform.parent.TransformPoint(p);
		}
	}
}
