using System;
using System.Linq;

using UnityEngine;

namespace MelvoRo {
    /// <summary>
    /// Switches between the MeshAnimators below it: only the current one (Animator) is active;
    /// the others are stopped and their GameObjects deactivated, so their renderers and
    /// colliders are off too. An animator is found by its path below the multiplexer.
    /// </summary>
    public class MeshAnimatorMultiplexer : MonoBehaviour {
        [NonSerialized]
        protected MeshAnimator m_Animator;
        [NonSerialized]
        protected MeshAnimator[] m_Animators;
        [NonSerialized]
        protected Transform m_Transform;

        // Properties
        /// <summary>
        /// The current animator; null after playing null, or when none was active at the start.
        /// </summary>
        public MeshAnimator Animator { get { return m_Animator; } }
        /// <summary>
        /// Every MeshAnimator below this GameObject, active or not.
        /// </summary>
        public MeshAnimator[] Animators {
            get {
                // Looked up again while empty, for a multiplexer that woke before its children.
                if (m_Animators == null || m_Animators.Length == 0) {
                    m_Animators = GetComponentsInChildren<MeshAnimator>(true).Where(a => a.gameObject != gameObject).ToArray();
                }
                return m_Animators;
            }
        }
        public Transform Transform { get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; } }

        // Methods
        /// <summary>
        /// The animator at this path below the multiplexer (e.g. "Idle"), or else the first one of
        /// that name; null when there is none.
        /// </summary>
        public MeshAnimator GetAnimator(string name) {
            Transform child = Transform.Find(name);
            MeshAnimator animator = child ? child.GetComponent<MeshAnimator>() : null;
            return animator ? animator : Animators.FirstOrDefault(a => a && a.name == name);
        }

        /// <summary>
        /// Shows the animator as it is, without starting or stopping it, and hides the others.
        /// Null hides them all.
        /// </summary>
        public void Jump(MeshAnimator animator) {
            if (Show(animator) && animator) {
                animator.gameObject.SetActive(true);
            }
        }

        public void Play(MeshAnimator animator) {
            Play(animator, 0);
        }

        /// <summary>
        /// Shows the animator, hides the others and plays it from the frame (a restart when it
        /// is already playing). Null stops and hides them all.
        /// </summary>
        public void Play(MeshAnimator animator, int frame) {
            if (Show(animator) && animator) {
                // The jump comes while stopped, so the frame's audio plays once, on the Play event.
                animator.Stop();
                if (m_Animator != animator) {
                    return;
                }
                animator.Jump(frame);
                animator.gameObject.SetActive(true);
                animator.Play();
            }
        }

        protected virtual void Awake() {
            // The first active animator is the current one; the others are hidden.
            if (!m_Animator) {
                m_Animator = Animators.FirstOrDefault(a => a && a.gameObject.activeSelf);
            }
            Show(m_Animator);
        }

        /// <summary>
        /// Makes the animator current and stops and hides the others. False when an observer
        /// switched to another animator meanwhile.
        /// </summary>
        protected bool Show(MeshAnimator animator) {
            m_Animator = animator;
            foreach (MeshAnimator other in Animators) {
                if (other && other != animator) {
                    other.Stop();
                    if (m_Animator != animator) {
                        return false;
                    }
                    other.gameObject.SetActive(false);
                }
            }
            return true;
        }
    }
}
