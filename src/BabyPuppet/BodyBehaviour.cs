/*
 * Base for body behaviours that make the torso and arms follow the vertical motion of a face part
 * while an expression plays. Face animator callbacks turn tracking on when an expression starts
 * playing in or out, and off once it finishes playing in. While tracking is on, each ApplyUpdate
 * reads that part's socket displacement and takes the change since the last sample. The vertical
 * part of that change becomes pulls on the torso and on both arms.
 */
using SagoEasing;
using TalveLio;
using UnityEngine;

namespace BabyPuppet
{
    /// <summary>
    /// A base class for PuppetBehaviours that also track the body motion of a face expression.
    /// </summary>
    public class BodyBehaviour : PuppetBehaviour
    {
        public override void ApplyUpdate()
        {
            TrackFaceExpression(this.BodyMotionMarkerKey);
        }

        protected bool IsTrackFaceExpressionEnabled { get; set; }

        /// <summary>
        /// Keeps its value while tracking is off, so the first delta after re-enabling is measured
        /// against the last sample of the previous tracking period.
        /// </summary>
        protected Vector2 TrackedFacePartDisplacement { get; set; }

        protected FacePartKey BodyMotionMarkerKey
        {
            get
            {
                // Falls back to the mouth when the puppet has no expression.
                return this.Puppet.FaceExpression ? this.Puppet.FaceExpression.MotionMarkerKey : FacePartKey.Mouth;
            }
        }

        public override void OnFaceExpressionWillPlayOut(FaceExpression expression)
        {
            IsTrackFaceExpressionEnabled = true;
        }

        public override void OnFaceExpressionWillPlayIn(FaceExpression expression)
        {
            IsTrackFaceExpressionEnabled = true;
        }

        public override void OnFaceExpressionDidFinishIn(FaceExpression expression)
        {
            IsTrackFaceExpressionEnabled = false;
        }

        protected void TrackFaceExpression(FacePartKey key)
        {
            if (IsTrackFaceExpressionEnabled)
            {
                Vector2 position = this.Puppet.FaceAnimator.GetSocketDisplacement(key);
                Vector2 delta = position - TrackedFacePartDisplacement;
                TrackedFacePartDisplacement = position;

                // Move with vertical displacement
                TrackFaceExpressionWithTorso(delta.y);
                TrackFaceExpressionWithArm(this.ArmLeft, delta.y);
                TrackFaceExpressionWithArm(this.ArmRight, delta.y);
            }
        }

        protected void TrackFaceExpressionWithTorso(float dy)
        {
            float strength = this.Puppet.PullController.Strength;

            float sensitivity = 50f;
            float range = 0.3f;

            // A change of 0.006 saturates: 50*0.006/0.3 = 1, which gives the full 0.3
            // displacement. Smaller changes ease in along a sine, and the sign of dy chooses up or
            // down.
            float scale = Mathf.Clamp01(sensitivity * Mathf.Abs(dy) / range);
            Vector2 displacement = SagoEasing.Sine.EaseInOut(0.0f, range, scale) * Mathf.Sign(dy) * Vector2.up;
            Vector2 endPoint = this.Torso.RestingEndPoint + displacement;
            this.Puppet.PullTorsoController.PullTowardPoint(endPoint, strength);
        }

        protected void TrackFaceExpressionWithArm(Arm arm, float dy)
        {
            // Arms move opposite to the torso, because displacement is subtracted, and use a tenth
            // of the pull strength. Sensitivity 500 over range 1 saturates at a change of 0.002.
            float strength = 0.1f * this.Puppet.PullController.Strength;

            float sensitivity = 500f;
            float range = 1f;

            float scale = Mathf.Clamp01(sensitivity * Mathf.Abs(dy) / range);
            Vector2 displacement = SagoEasing.Sine.EaseInOut(0.0f, range, scale) * Mathf.Sign(dy) * Vector2.up;
            Vector2 endPoint = arm.RestingEndPoint - displacement;
            this.Puppet.PullBodyPartController.PullPartTowardPoint(arm, endPoint, strength);
        }

        protected void NotifyBehaviourComplete()
        {
            // Iterates over a ToArray snapshot, so observers that add or remove themselves during
            // the callback don't disturb the loop.
            foreach (IPuppetObserver observer in this.Puppet.Observers.ToArray())
            {
                observer.OnBodyBehaviourComplete(this);
            }
        }
    }
}
