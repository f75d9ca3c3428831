/*
 * Each of the three animator callbacks calls its matching delegate with the animator, and does
 * nothing when that delegate is unassigned. Subscribers therefore never need to implement the
 * interface themselves.
 */
using UnityEngine;

namespace MelvoRo {
    /// <summary>
    /// Forwards the events of the MeshAnimator on the same GameObject to delegates.
    /// </summary>
    public class MeshAnimatorObserver : MonoBehaviour, IMeshAnimatorObserver {
        public delegate void Delegate(MeshAnimator animator);

        /// <summary>
        /// Public delegate fields: assigning one replaces any earlier handler, while += chains
        /// several handlers for the same event.
        /// </summary>
        public Delegate JumpDelegate;
        public Delegate PlayDelegate;
        public Delegate StopDelegate;

        public void OnMeshAnimatorJump(MeshAnimator animator) {
            if (JumpDelegate != null) {
                JumpDelegate(animator);
            }
        }

        public void OnMeshAnimatorPlay(MeshAnimator animator) {
            if (PlayDelegate != null) {
                PlayDelegate(animator);
            }
        }

        public void OnMeshAnimatorStop(MeshAnimator animator) {
            if (StopDelegate != null) {
                StopDelegate(animator);
            }
        }
    }
}
