/*
 * Makes the puppet reach for the target on each update. Both arms and the torso get target
 * rotations aimed at the target point, and the torso also gets a stretch target along its radial
 * axis. ApplyReach then moves each part's resting rotation and the torso's resting radius a
 * Response fraction toward those targets. Reaching arms wag around their target, while an arm on
 * the far side only lifts partway. On a frame interval the torso is also pulled toward the target
 * over several frames. Deactivation resets the body animator's resting state, which ApplyReach has
 * been shifting.
 */
using System;
using System.Collections.Generic;
using SagoEasing;
using TalveLio;
using UnityEngine;

namespace BabyPuppet
{
    public class ReachBodyBehaviour : BodyBehaviour
    {
        #region Inspector

        [SerializeField]
        [Range(0f, 1f)]
        [Header("Reach")]
        public float Response = 0.1f;

        [SerializeField]
        [Range(0f, 0.2f)]
        [Header("Body")]
        public float BodyStretch = 0.2f;

        [SerializeField]
        [Range(0f, 5f)]
        public float FullBodyLeanDistance = 1.5f;

        [Range(0f, 5f)]
        [SerializeField]
        public float FullBodyStretchDistance = 0.7f;

        [SerializeField]
        [Range(0f, 1f)]
        [Header("Arms")]
        public float ArmRaiseRatio = 0.35f;

        [Range(0f, 30f)]
        [SerializeField]
        public float ArmWagAmplitude = 10f;

        [Range(1f, 60f)]
        [SerializeField]
        public float ArmWagPeriodInFrames = 20f;

        [Header("Pull")]
        [Range(1, 60)]
        [SerializeField]
        public int PullIntervalInFrames = 30;

        [Range(1, 20)]
        [SerializeField]
        public int PullDurationInFrames = 15;

        [SerializeField]
        [Range(0f, 1f)]
        public float PullStrength = 0.3f;

        #endregion

        #region Overrides

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            this.Puppet.BodyAnimator.ResetRestingState();
        }

        public override void ApplyUpdate()
        {
            // Runs the face-expression tracking from BodyBehaviour first.
            base.ApplyUpdate();

            // Read once, so every step this frame uses the same clamped point.
            Vector2 targetPoint = this.TargetPoint;

            // Calculate all reaching gestures
            ReachWithArms(targetPoint);
            ReachWithTorso(targetPoint);

            // Apply all reaching gestures
            ApplyReach();

            // Calculate pulling toward target
            UpdatePull(targetPoint);
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Radius offset set by ReachWithTorso and consumed by ApplyReach on the same frame.
        /// </summary>
        private float TorsoStretchTarget { get; set; }

        /// <summary>
        /// Only the arms get wag offsets. The torso has a rotation target but no offset, which
        /// ApplyReach handles with ContainsKey.
        /// </summary>
        private Dictionary<BodyPart, float> RotationOffsetsByBodyPart
        {
            get
            {
                if (m_RotationOffsetsByBodyPart == null)
                {
                    m_RotationOffsetsByBodyPart = new Dictionary<BodyPart, float>();
                    m_RotationOffsetsByBodyPart.Add(this.ArmLeft, 0f);
                    m_RotationOffsetsByBodyPart.Add(this.ArmRight, 0f);
                }
                return m_RotationOffsetsByBodyPart;
            }
        }

        /// <summary>
        /// Built lazily, so the puppet's arms and torso are read on first use. The keys don't
        /// change afterwards.
        /// </summary>
        private Dictionary<BodyPart, float> RotationTargetsByBodyPart
        {
            get
            {
                if (m_RotationTargetsByBodyPart == null)
                {
                    m_RotationTargetsByBodyPart = new Dictionary<BodyPart, float>();
                    m_RotationTargetsByBodyPart.Add(this.ArmLeft, 0f);
                    m_RotationTargetsByBodyPart.Add(this.ArmRight, 0f);
                    m_RotationTargetsByBodyPart.Add(this.Torso, 0f);
                }
                return m_RotationTargetsByBodyPart;
            }
        }

        /// <summary>
        /// Starts at 0, so the first update already triggers a pull.
        /// </summary>
        private int FramesBeforePull { get; set; }

        private int FramesWagging { get; set; }

        #endregion

        #region Calculations

        /// <summary>
        /// Aim the arms towards the targetPoint
        /// </summary>
        private void ReachWithArms(Vector2 targetPoint)
        {
            // Figure out the ideal angles towards target
            float angleLeft = ReachWithArm(this.ArmLeft, targetPoint);
            float angleRight = ReachWithArm(this.ArmRight, targetPoint);

            // Change the wagging progress
            this.FramesWagging = (int)MathUtil.WrappedPeriodic(this.FramesWagging + 1, this.ArmWagPeriodInFrames, 0.5f * this.ArmWagPeriodInFrames);
            // With a period of 20 and an amplitude of 10, frame 5 gives 10*sin(pi/2) = 10.
            float wagAmount = this.ArmWagAmplitude * Mathf.Sin(2 * Mathf.PI * this.FramesWagging / (1f * this.ArmWagPeriodInFrames));

            // Calculate rotation targets in such a way that the arms don't cross
            if (targetPoint.x < this.ArmRight.Socket.Position.x)
            {
                this.RotationTargetsByBodyPart[this.ArmLeft] = angleLeft;
                this.RotationOffsetsByBodyPart[this.ArmLeft] = wagAmount;
            }
            else
            {
                this.RotationTargetsByBodyPart[this.ArmLeft] = -this.ArmRaiseRatio * angleRight;
                this.RotationOffsetsByBodyPart[this.ArmLeft] = 0f;
            }

            // When the left socket lies left of the right one, a target between them passes both
            // tests and both arms reach.
            if (targetPoint.x > this.ArmLeft.Socket.Position.x)
            {
                this.RotationTargetsByBodyPart[this.ArmRight] = angleRight;
                // The right arm wags with the opposite sign of the left.
                this.RotationOffsetsByBodyPart[this.ArmRight] = -wagAmount;
            }
            else
            {
                this.RotationTargetsByBodyPart[this.ArmRight] = -this.ArmRaiseRatio * angleLeft;
                this.RotationOffsetsByBodyPart[this.ArmRight] = 0f;
            }
        }

        /// <summary>
        /// Calculate an angle to rotate an arm so that it points towards targetPoint.
        /// </summary>
        private float ReachWithArm(BodyPart arm, Vector2 targetPoint)
        {
            // Get local rotation
            Vector2 armDirection = arm.EndPoint - arm.Position;
            Vector2 armToTargetDirection = targetPoint - arm.Position;
            float armLength = arm.EndPointLength;

            // Ease curve
            float easePower = Mathf.Clamp01(armToTargetDirection.magnitude / armLength);
            float ease = SagoEasing.Sine.EaseInOut(0.0f, 1f, easePower);

            // The angle from the arm's current direction to the target is added to its local
            // rotation and wrapped. The result is then clamped to ±AngularRange and scaled by the
            // ease.
            float localAngle = MathUtil.SignedAngle(armDirection, armToTargetDirection);
            float bodyLocalAngle = MathUtil.WrappedAngle(arm.LocalRotation + localAngle);
            bodyLocalAngle = ease * Mathf.Sign(bodyLocalAngle) * Mathf.Min(Mathf.Abs(bodyLocalAngle), arm.AngularRange);

            return bodyLocalAngle;
        }

        /// <summary>
        /// Aim the torso towards the targetPoint and stretch towards it if it's in front.
        /// </summary>
        private void ReachWithTorso(Vector2 targetPoint)
        {
            Vector2 endPoint = this.Torso.EndPoint;
            Vector2 restingPoint = this.Torso.Position;
            // The lean ease is driven by distance from the torso's base position, not from its end
            // point.
            float length = (targetPoint - restingPoint).magnitude;

            // ROTATION

            // Evaluate
            float easePowerRotation = Mathf.Clamp01(length / this.FullBodyLeanDistance);
            float easeRotation = SagoEasing.Sine.EaseInOut(0.0f, 1f, easePowerRotation);

            // Get local rotation
            float localAngle = MathUtil.SignedAngle(endPoint - restingPoint, targetPoint - restingPoint);
            float bodyLocalAngle = MathUtil.WrappedAngle(this.Torso.LocalRotation + localAngle);
            bodyLocalAngle = easeRotation * Mathf.Sign(bodyLocalAngle) * Mathf.Min(Mathf.Abs(bodyLocalAngle), this.Torso.AngularRange);

            // STRETCH

            // Get horizontal distance from target before endpoint
            float targetDistance = Vector2.Dot(targetPoint - endPoint, this.Torso.RadialAxis);

            // Evaluate
            float easePowerStretch = Mathf.Clamp01(Mathf.Abs(targetDistance / this.FullBodyStretchDistance));
            float easeStretch = SagoEasing.Sine.EaseInOut(0.0f, 1f, easePowerStretch);

            // Get stretch
            float stretch = this.BodyStretch * Mathf.Sign(targetDistance) * easeStretch;

            // SET TARGETS

            this.RotationTargetsByBodyPart[this.Torso] = bodyLocalAngle;
            this.TorsoStretchTarget = stretch * this.Torso.RadialRange;
        }

        private void ApplyReach()
        {
            // Apply the torso stretch target
            float ratio = this.Response;
            // Each frame closes a Response fraction of the gap to base radius plus stretch. With
            // 0.1, a gap of 1 shrinks to 0.9, then 0.81. A Response of 0 freezes the radius and 1
            // snaps it to the target.
            this.Torso.LocalRestingRadius += ratio * (this.Torso.LocalBaseRadius + this.TorsoStretchTarget - this.Torso.LocalRestingRadius);

            // Apply the rotational targets
            foreach (BodyPart part in this.RotationTargetsByBodyPart.Keys)
            {
                float target = this.RotationTargetsByBodyPart[part];
                if (this.RotationOffsetsByBodyPart.ContainsKey(part))
                {
                    // The wag offset is added on top of the arm's target, so the smoothing also
                    // softens the wag.
                    target = MathUtil.WrappedAngle(target + this.RotationOffsetsByBodyPart[part]);
                }
                // The step is taken on the wrapped difference rather than the raw one.
                part.LocalRestingRotation += ratio * MathUtil.WrappedAngle(target - part.LocalRestingRotation);
            }
        }

        /// <summary>
        /// Pull towards target on an interval
        /// </summary>
        private void UpdatePull(Vector2 targetPoint)
        {
            // Pre-decrement: with an interval of 30, a pull fires on the first frame and then
            // every 30th frame.
            if (--this.FramesBeforePull < 1)
            {
                this.FramesBeforePull = this.PullIntervalInFrames;
                ApplyPull(targetPoint);
            }
        }

        private void ApplyPull(Vector2 targetPoint)
        {
            // Spreads PullStrength over the pull's frames, so 0.3 over 15 frames is 0.02 per
            // frame.
            float strengthPerFrame = this.PullStrength / (1f * this.PullDurationInFrames);
            this.Puppet.PullTorsoController.PullTowardPoint(targetPoint, strengthPerFrame, this.PullDurationInFrames);
        }

        #endregion

        #region Helper Variables

        private Dictionary<BodyPart, float> m_RotationOffsetsByBodyPart;

        private Dictionary<BodyPart, float> m_RotationTargetsByBodyPart;

        #endregion
    }
}
