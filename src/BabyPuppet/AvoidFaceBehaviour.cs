/*
 * Makes the face look away from the target on each update. LookPoint mirrors the target point
 * through the face position, and the target point is shaken sideways by a 4 Hz sine scaled by the
 * puppet's PanicLevel.
 */
using UnityEngine;

namespace BabyPuppet
{
    public class AvoidFaceBehaviour : FaceBehaviour
    {
        #region Overrides

        public override void ApplyUpdate()
        {
            base.ApplyUpdate();

            this.Puppet.LookController.LookAt(this.LookPoint);
        }

        #endregion

        #region Helper Properties

        protected override Vector2 TargetPointOffset
        {
            get
            {
                return this.Puppet.PanicLevel * Mathf.Sin(PanicFrequency * 2f * Mathf.PI * Time.time) * Vector2.right;
            }
        }

        #endregion

        #region Helper Properties

        private float PanicFrequency
        {
            get
            {
                return 4f;
            }
        }

        private Vector2 LookPoint
        {
            get
            {
                // Point reflection: a face at (1,0) and a target at (3,0) give a look point of
                // (-1,0).
                return 2f * this.Face.Position - this.TargetPoint;
            }
        }

        #endregion
    }
}
