/*
 * Plays a BodyAnimation on the puppet by advancing a 0–1 progress value and handing each curve to
 * the BodyPartAnimator on the matching part. Progress moves one fixed step per update while
 * playing, and loops or clamps by the animation's IsLoop flag. Curves are applied each update,
 * blended only when the animation asks for it. Switching animations resets progress to zero and
 * applies the curves blended.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BabyPuppet
{
	using MathUtil = TalveLio.MathUtil;

	public class BodyAnimator : BaseController
	{
		public bool IsPlaying { get; private set; }
		public float Progress { get; private set; }

		[SerializeField]
		public BodyAnimation Animation;

		public override void ApplyUpdate()
		{
			Step();
			// With blending, animators change only resting targets. The part springs toward them
			// instead of jumping.
			ApplyCurves(Animation && Animation.AlwaysBlend);
		}

		public BodyPartAnimator GetAnimator(BodyPartKey bodyPartKey)
		{
			// Returns null for a key with no entry. ApplyCurve indexes the dictionary directly and
			// would throw instead.
			return AnimatorsByBodyPartKey.ContainsKey(bodyPartKey) ? AnimatorsByBodyPartKey[bodyPartKey] : null;
		}

		public void SetAnimation(BodyAnimation animation)
		{
			Animation = animation;
			Jump(0.0f);
			ApplyCurves(true);
		}

		public void Jump(float progress)
		{
			Progress = ClampedProgress(progress);
		}

		public void Play()
		{
			if(Animation) IsPlaying = true;
		}

		public void Stop()
		{
			IsPlaying = false;
		}

		/// <summary>
		/// Clears the animation and resets every resting rotation and the torso's resting radius to
		/// their base values. Current rotations are left alone.
		/// </summary>
		public void ResetRestingState()
		{
			Stop();
			Animation = null;
			Torso.LocalRestingRadius = Torso.LocalBaseRadius;
			foreach(var part in BodyParts) {
				part.LocalRestingRotation = 0.0f;
			}
		}

		/// <summary>
		/// Built once, on first access, from the parts present then. Dictionary.Add throws if two
		/// parts share a key.
		/// </summary>
		Dictionary<BodyPartKey, BodyPartAnimator> m_AnimatorsByBodyPartKey;
		Dictionary<BodyPartKey, BodyPartAnimator> AnimatorsByBodyPartKey
		{
			get
			{
				if(m_AnimatorsByBodyPartKey == null) {
					m_AnimatorsByBodyPartKey = new Dictionary<BodyPartKey, BodyPartAnimator>();
					foreach(var bodyPart in Puppet.BodyParts) {
						m_AnimatorsByBodyPartKey.Add(bodyPart.Key, bodyPart.GetComponent<BodyPartAnimator>());
					}
				}
				return m_AnimatorsByBodyPartKey;
			}
		}

		float AppFramerate
		{
			get
			{
				// A negative target frame rate means no fixed target in Unity, so 60 is assumed.
				return Application.targetFrameRate < 0 ? 60 : Application.targetFrameRate;
			}
		}

		float StepSize
		{
			get
			{
				// Step is per update, not per elapsed time, so the playback speed follows the
				// actual frame rate. A zero duration steps a whole period at once.
				return Animation.Duration > 0.0f ? 1.0f / (Animation.Duration * AppFramerate) : 1.0f;
			}
		}

		void Step()
		{
			if(IsPlaying) Jump(Progress + StepSize);
		}

		void ApplyCurves(bool blend)
		{
			if(Animation) foreach(var curve in Animation.Curves) { ApplyCurve(curve, Progress, blend); }
		}

		void ApplyCurve(BodyAnimationCurve curve, float t, bool blend)
		{
			var animator = AnimatorsByBodyPartKey[curve.PartKey];
			animator.ApplyCurve(curve, t, blend);
		}

		float ClampedProgress(float value)
		{
			if(Animation) {
				// Looping progress passes through MathUtil.WrappedPeriodic with period 1. Other
				// progress is clamped to 0–1. With no animation, progress stays at 0.
				return Animation.IsLoop ? MathUtil.WrappedPeriodic(value, 1.0f, 0.5f) : Mathf.Clamp01(value);
			} else {
				return 0.0f;
			}
		}
	}
}
