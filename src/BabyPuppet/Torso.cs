/*
 * Adds a springy radius to a body part. LocalEndPoint.y is the base radius. Changing the radius
 * scales y by radius/base and x by its inverse, which keeps the product of the x and y scales at
 * 1. A radial velocity is integrated and damped alongside the angular one. The resting radius is
 * clamped within RadialRange of the base and sets the resting end point along local up.
 */
using UnityEngine;

namespace BabyPuppet
{
	using MathUtil = TalveLio.MathUtil;

	public class Torso : BodyPart
	{
		public float LocalBaseRadius
		{
			get
			{
				return LocalEndPoint.y;
			}
		}

		public float LocalRadius
		{
			get
			{
				return GetLocalRadius();
			}
			set
			{
				SetLocalRadius(value);
			}
		}

		public float LocalRestingRadius
		{
			get
			{
				// A stored 0 counts as unset and falls back to the base radius.
				if(m_LocalRestingRadius == 0.0f) m_LocalRestingRadius = LocalBaseRadius;
				return m_LocalRestingRadius;
			}
			set
			{
				// Base 1 with RadialRange 0.1 limits the resting radius to 0.9–1.1.
				var min = LocalBaseRadius - RadialRange;
				var max = LocalBaseRadius + RadialRange;
				m_LocalRestingRadius = Mathf.Clamp(value, min, max);
			}
		}

		public Vector2 RadialAxis
		{
			get
			{
				return Transform.TransformDirection(Vector2.up);
			}
		}

		public float RadialVelocity { get; set; }

		public override void ApplyDamping()
		{
			base.ApplyDamping();
			RadialVelocity *= Mathf.Clamp01(1.0f - RadialDamping);
		}

		[ContextMenu("ApplySocket")]
		public override void ApplySocket()
		{
			base.ApplySocket();
		}

		public override void ApplyVelocities()
		{
			base.ApplyVelocities();
			LocalRadius += RadialVelocity;
		}

		[Header("Radial")]
		[Range(0.01f, 0.2f)]
		[SerializeField]
		public float RadialRange;

		[Range(1.0f, 20.0f)]
		[SerializeField]
		public float RadialMass;

		[Range(0.0f, 1.0f)]
		[SerializeField]
		public float RadialStiffness;

		[Range(0.0f, 1.0f)]
		public float RadialDamping;

		float m_LocalRestingRadius;

		protected override Vector2 CalculateRestingEndPoint()
		{
			// Uses the resting radius along local up in place of LocalEndPoint.
			var p = (Vector2)(Transform.localPosition + Quaternion.Euler(LocalRestingRotation * Vector3.forward) * (LocalRestingRadius * Vector2.up));
			return Transform.parent.TransformPoint(p);
		}

		float GetLocalRadius()
		{
			return LocalBaseRadius * Transform.localScale.y;
		}

		/// <summary>
		/// Example: base 0.5 and value 0.6 give scale y 1.2 and x ≈ 0.833. Values below 0.01 are
		/// raised to it.
		/// </summary>
		void SetLocalRadius(float value)
		{
			value = Mathf.Max(0.01f, value);
			var m = value / LocalBaseRadius;
			var r = 1.0f / m;
			var s = Transform.localScale;
			s.x = r;
			s.y = m;
			Transform.localScale = s;
		}

		float GetLocalRotation()
		{
			return MathUtil.WrappedAngle(Transform.localEulerAngles.z);
		}
	}
}
