/*
 * Plays the mood-based face expression, then turns the gaze toward the clamped target point on
 * each update.
 */
using UnityEngine;

namespace BabyPuppet
{
    public class FollowFaceBehaviour : FaceBehaviour
    {
        #region Overrides

        public override void ApplyUpdate()
        {
            base.ApplyUpdate();

            this.Puppet.LookController.LookAt(this.TargetPoint);
        }
    	
    	#endregion
    }
}
