using System;
using TalveLio;
using UnityEngine;

namespace BabyPuppet
{
    /// <summary>
    /// An IdleBodyBehaviour bobs the body up and down over time.
    /// </summary>
    public class IdleBodyBehaviour : BodyBehaviour
    {
        #region Inspector

        [SerializeField]
        [Header("Bob")]
        [Range(0f, 0.2f)]
        public float BobAmplitude;

        [Range(0f, 5f)]
        [SerializeField]
        public float BobFrequency;

        [SerializeField]
        [Range(0f, 1f)]
        public float BobPhase = 0f;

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

        #region Helper Methods

        /// <summary>
        /// Bob the torso around its resting end point.
        /// </summary>
        private void UpdateTorso()
        {
            Vector2 neck = this.Torso.RestingEndPoint;
            UpdateBob(neck);
        }

        /// <summary>
        /// Move the endpoint back and forth in the vertical direction
        /// </summary>
        private void UpdateBob(Vector2 origin)
        {
            // Calculate the displacement
            float angle = (this.BobPhase + this.BobFrequency * this.TimeSinceEnabled) * (2f * Mathf.PI);
            float magnitude = this.BobAmplitude * Mathf.Sin(angle);
            Vector2 displacement = origin + (magnitude * Vector2.up);

            // Set the body part endpoint
            float strength = this.Puppet.PullController.Strength;
            this.Puppet.PullTorsoController.PullTowardPoint(displacement, strength);
        }

        private void UpdateArms()
        {
        }

        #endregion
    }
}
