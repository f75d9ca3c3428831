/*
 * Drives the torso's resting radius from stretch curves, as the base animator does rotation from
 * swivel. Stretch −1 to 1 maps to base radius ± RadialRange. With blend off, the current radius
 * shifts by the same delta.
 */
using UnityEngine;

namespace BabyPuppet
{
	using MathUtil = TalveLio.MathUtil;

	public class TorsoAnimator : BodyPartAnimator
	{
		public Torso Torso
		{
			get
			{
				return (Torso)(BodyPart);
			}
		}

		public float StretchAmount { get; private set; }

		public override void ApplyStretch(float amount, bool blend)
		{
			var prevRadius = LocalRadiusFromStretch(StretchAmount);
			var nextRadius = LocalRadiusFromStretch(amount);
			StretchAmount = amount;
			Torso.LocalRestingRadius = nextRadius;
			// Example: base 1, range 0.1 and stretch 0 → 1 move the resting radius to 1.1 and,
			// without blend, add 0.1 to the current radius.
			if(!blend) Torso.LocalRadius += (nextRadius - prevRadius);
		}

		public float LocalRadiusFromStretch(float stretch) { return Torso.LocalBaseRadius + stretch * Torso.RadialRange; }
		public float StretchFromLocalRadius(float localRadius) { return (localRadius - Torso.LocalBaseRadius) / Torso.RadialRange; }

		protected override void Awake()
		{
			// Runs the base Awake first so the swivel amount is seeded, then derives the stretch
			// amount from the starting radius.
			base.Awake();
			StretchAmount = StretchFromLocalRadius(Torso.LocalRadius);
		}
	}
}
