/*
 * Plays the mood-based face expression, then makes the puppet look straight ahead on each update.
 */
namespace BabyPuppet
{
    public class ForwardFaceBehaviour : FaceBehaviour
    {
        #region Overrides

        public override void ApplyUpdate()
        {
            base.ApplyUpdate();

            this.Puppet.LookController.LookForward();
        }

        #endregion
    }
}
