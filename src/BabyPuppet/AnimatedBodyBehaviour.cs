/*
 * A body behaviour that drives the puppet's body animator with an optionally assigned animation.
 * Activation sets and plays it, each update forwards to the animator, and deactivation stops it
 * and restores the resting state.
 */
using UnityEngine;

namespace BabyPuppet
{
    public class AnimatedBodyBehaviour : BodyBehaviour
    {
        //
        // Inspector
        //
        [SerializeField, Header("Animation")]
        public BodyAnimation Animation;

        //
        // BodyBehaviour
        //
        public override void OnDeactivate()
        {
            base.OnDeactivate();

            Puppet.BodyAnimator.Stop();
            Puppet.BodyAnimator.ResetRestingState();
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // With no animation assigned, activation leaves the animator as it was.
            if (Animation)
            {
                Puppet.BodyAnimator.SetAnimation(Animation);
                Puppet.BodyAnimator.Play();
            }
        }

        public override void ApplyUpdate()
        {
            base.ApplyUpdate();

            Puppet.BodyAnimator.ApplyUpdate();
        }
    }
}
