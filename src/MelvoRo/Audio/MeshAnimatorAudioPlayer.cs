/*
 * Plays the audio clips on each MeshAnimator frame at a volume that fades with how far the mesh
 * lies outside the camera view. On play or jump it computes one volume, skips the frame if that
 * volume is not positive, and starts every clip of the current frame through the AudioManager.
 * With UpdateAfterPlaying set, one coroutine per clip recomputes the volume each frame while the
 * animator and player keep playing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using UnityEngine;

using SagoAudio;

namespace MelvoRo.Audio {
    public class MeshAnimatorAudioPlayer : MonoBehaviour, IMeshAnimatorObserver {
        [SerializeField]
        [Tooltip("For longer sounds and large fade distances, continually update the volume")]
        protected bool m_UpdateAfterPlaying;
        [SerializeField]
        [Range(0.1f, 20)]
        protected float m_FadeDistance = 2.0f;
        [NonSerialized]
        protected Camera m_Camera;
        [NonSerialized]
        protected Transform m_Transform;

        // Members
        public virtual Camera Camera {
            get {
                if (m_Camera == null) {
                    // Searches under this object's root first, falls back to Camera.main, and
                    // caches the result once one is found.
                    m_Camera = Transform.root.GetComponentInChildren<Camera>();

                    if (m_Camera == null) {
                        m_Camera = Camera.main;
                    }
                }

                return m_Camera;
            }
        }

        public virtual float FadeDistance { get { return m_FadeDistance; } }
        public Transform Transform { get { m_Transform = (m_Transform ?? GetComponent<Transform>()); return m_Transform; } }
        public virtual bool UpdateAfterPlaying { get { return m_UpdateAfterPlaying; } }

        public void OnMeshAnimatorJump(MeshAnimator animator) {
            if (animator.Animation && animator.IsPlaying && Camera) {
                float volume = CalcVolume(animator);

                // A volume of zero or less means the mesh is at least 0.75 of FadeDistance outside
                // the view, so nothing starts.
                if (volume > 0.0f) {
                    foreach (AudioClip clip in animator.Animation.Frames[animator.CurrentIndex].AudioClips) {
                        AudioPlayer player = AudioManager.Instance.Play(clip, Transform);
                        player.Volume = volume;

                        if (UpdateAfterPlaying) {
                            StartCoroutine(UpdatePlayerAsync(animator, player));
                        }
                    }
                }
            }
        }

        public void OnMeshAnimatorPlay(MeshAnimator animator) {
            OnMeshAnimatorJump(animator);
        }

        public void OnMeshAnimatorStop(MeshAnimator animator) {
        }

        private IEnumerator UpdatePlayerAsync(MeshAnimator animator, AudioPlayer player) {
            // Stops once the animator, its animation, the player or the camera is gone, or either
            // the animator or the player stops playing.
            while (animator && animator.Animation && animator.IsPlaying && player && player.IsPlaying && Camera) {
                player.Volume = CalcVolume(animator);
                yield return null;
            }
        }

        protected virtual float CalcVolume(MeshAnimator animator) {
            float volume;

            if (animator.IsVisible) {
                volume = 0.75f;
            } else {
                // The view rectangle is taken at the animator's depth from the camera so it can be
                // compared with the mesh bounds in world x and y.
                float depth = (animator.transform.position.z - Camera.transform.position.z);
                Vector3 min = Camera.ViewportToWorldPoint(new Vector3(0, 0, depth));
                Vector3 max = Camera.ViewportToWorldPoint(new Vector3(1, 1, depth));
                Bounds bounds = animator.Bounds;
                float distToBox;

                // A horizontal gap takes priority; the vertical gap counts only when the bounds
                // overlap the view in x, and overlap on both axes gives zero distance.
                if (bounds.min.x > max.x || bounds.max.x < min.x) {
                    distToBox = Mathf.Min(Mathf.Abs(bounds.min.x - max.x), Mathf.Abs(min.x - bounds.max.x));
                } else if (bounds.min.y > max.y || bounds.max.y < min.y) {
                    distToBox = Mathf.Min(Mathf.Abs(bounds.min.y - max.y), Mathf.Abs(min.y - bounds.max.y));
                } else {
                    distToBox = 0.0f;
                }

                // Example: FadeDistance 2 and a gap of 1 give 0.75 - 0.5 = 0.25.
                volume = 0.75f - Mathf.Clamp01(distToBox / FadeDistance);
            }

            return volume;
        }
    }
}
