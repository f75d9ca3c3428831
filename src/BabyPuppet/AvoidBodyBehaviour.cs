using System;
using SagoEasing;
using TalveLio;
using UnityEngine;

namespace BabyPuppet
{
    /// <summary>
    /// An AvoidBodyBehaviour pulls the torso away from a target that comes too close and waves the arms in panic.
    /// </summary>
    public class AvoidBodyBehaviour : BodyBehaviour
    {
        #region Inspector

        [SerializeField]
        [Range(1f, 5f)]
        [Header("Avoid")]
        public float PersonalSpace = 2.5f;

        [Header("Panic")]
        [SerializeField]
        [Range(0f, 3f)]
        public float PanicFrequency = 2.0f;

        [SerializeField]
        [Range(0f, 1f)]
        public float PanicArmsAmount = 1.0f;

        [Range(0f, 1f)]
        [SerializeField]
        public float PanicTorsoAmount = 1.0f;

        #endregion

        #region Overrides / Event Handlers

        /// <summary>
        /// Called when the puppet updates content.
        /// </summary>
        public override void ApplyUpdate()
        {
            base.ApplyUpdate();

            UpdateTorso();
            UpdateArms();
        }

        #endregion

        #region Helper Properties

        protected override Vector2 TargetPointOffset
        {
            get
            {
                // Sways the target sideways at PanicFrequency Hz with amplitude PanicTorsoAmount ×
                // PanicLevel, so there is no sway when PanicLevel is 0.
                return this.PanicTorsoAmount * this.Puppet.PanicLevel * Mathf.Sin(this.PanicFrequency * 2f * Mathf.PI * Time.time) * Vector2.right;
            }
        }

        private float PanicAmplitude
        {
            get
            {
                return this.PanicArmsAmount * this.Puppet.PanicLevel * this.Puppet.PullController.DistanceLimit;
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Avoid the target by pulling the torso away from the target when too close.
        /// </summary>
        private void UpdateTorso()
        {
            Vector2 face = this.Face.Position;
            Vector2 neck = this.Torso.EndPoint;
            Vector2 delta = face - this.TargetPoint;
            float distance = delta.magnitude;
            // Zero when the face sits exactly on the target point, and then the pull adds no
            // displacement.
            Vector2 direction = delta.normalized; // to buoy the point away from target

            if (distance < this.PersonalSpace)
            {
                // Ranges from 0 at the edge of PersonalSpace to 1 when touching. For example, with
                // a distance of 1 and PersonalSpace of 2.5, intensity is 0.6.
                float intensity = Mathf.Clamp01(1f - (distance / this.PersonalSpace)); // Subtract from one to flip it, because we want to move away from the target
                float scale = this.Puppet.PullController.DistanceLimit;
                float scaledIntensity = SagoEasing.Sine.EaseInOut(0f, scale, intensity);
                float strength = this.Puppet.PullController.Strength;
                Vector2 endpoint = neck + (scaledIntensity * direction);
                this.Puppet.PullTorsoController.PullTowardPoint(endpoint, strength);
            }
        }

        /// <summary>
        /// Panic by frantically waving the arms up and down.
        /// </summary>
        private void UpdateArms()
        {
            UpdateArm(this.Puppet.BodyPartsByKey[BodyPartKey.ArmLeft], 0f);
            // The right arm runs about a third faster, so the two arms drift out of sync instead
            // of moving in unison.
            UpdateArm(this.Puppet.BodyPartsByKey[BodyPartKey.ArmRight], 0.333f);
        }

        private void UpdateArm(BodyPart arm, float phaseOffset)
        {
            // Calculate the displacement
            Vector2 origin = arm.RestingEndPoint;
            // Uses absolute Time.time, so the phase does not restart when the behaviour is
            // activated.
            float angle = (1f + phaseOffset) * 2f * Mathf.PI * Time.time * this.PanicFrequency;
            // The absolute value of the sine keeps the arms at or above their resting point, with
            // two beats per sine period.
            Vector2 displacement = this.PanicAmplitude * Mathf.Abs(Mathf.Sin(angle)) * Vector2.up;

            // Set the arm endpoint
            this.Puppet.PullBodyPartController.PullPartTowardPoint(arm, origin + displacement, this.Puppet.PullController.Strength);
        }

        #endregion
    }
}
