/*
 * Maps animation curve values onto one body part's resting pose. Swivel scales AngularRange into a
 * resting local rotation, and the base class ignores stretch. With blend off, the current rotation
 * shifts by the same delta so the part follows the curve at once. With blend on, only the resting
 * target moves and the pull spring eases the part there.
 */
using UnityEngine;

namespace BabyPuppet
{
	using MathUtil = TalveLio.MathUtil;

	public class BodyPartAnimator : MonoBehaviour
	{
		public BodyPart BodyPart
		{
			get
			{
				if(!m_BodyPart) m_BodyPart = GetComponent<BodyPart>();
				return m_BodyPart;
			}
		}
		public Puppet Puppet
		{
			get
			{
				if(!m_Puppet) m_Puppet = GetComponentInParent<Puppet>();
				return m_Puppet;
			}
		}
		public float SwivelAmount { get; protected set; }

		public void ApplyCurve(BodyAnimationCurve curve, float t, bool blend)
		{
			switch(curve.MotionKey) {
				case BodyPartMotionKey.Swivel:
					ApplySwivel(curve.Evaluate(t), blend);
					break;
				case BodyPartMotionKey.Stretch:
					ApplyStretch(curve.Evaluate(t), blend);
					break;
				default:
					break;
			}
		}
		public virtual void ApplyStretch(float amount, bool blend)
		{
		}

		/// <summary>
		/// Example: AngularRange 30 and swivel 0.5 → 1 set the resting rotation to 30 and, without
		/// blend, add 15° to the current rotation.
		/// </summary>
		public virtual void ApplySwivel(float amount, bool blend)
		{
			var prevRotation = LocalRotationFromSwivel(SwivelAmount);
			var nextRotation = LocalRotationFromSwivel(amount);
			SwivelAmount = amount;
			BodyPart.LocalRestingRotation = nextRotation;
			if(!blend) BodyPart.LocalRotation += MathUtil.WrappedAngle(nextRotation - prevRotation);
		}

		public float LocalRotationFromSwivel(float swivel)
		{
			return swivel * BodyPart.AngularRange;
	}

		public float SwivelFromLocalRotation(float localRotation)
		{
			// A fixed part (zero AngularRange) has no swivel, so it yields 0.
			return BodyPart.IsFixed ? 0.0f : localRotation / BodyPart.AngularRange;
	}

		protected virtual void Awake()
		{
			// Seeds SwivelAmount from the starting rotation, so the first unblended swivel moves
			// by a correct delta.
			SwivelAmount = SwivelFromLocalRotation(BodyPart.LocalRotation);
		}

		BodyPart m_BodyPart;
		Puppet m_Puppet;
	}
}
