/*
 * Plays the audio elements that an AudioAnimation assigns to each MeshAnimator frame index. Play
 * stores the animator and reuses the jump handler so the starting frame sounds too. Each jump
 * while playing fetches the elements at CurrentIndex and starts them through the AudioManager.
 * Started players are kept in a list until their completion callback removes them.
 */
using System.Collections.Generic;

using UnityEngine;

using SagoAudio;
using MelvoRo;

namespace Babies.Utils {
    public class MeshSlavedAudioAnimator : MonoBehaviour, IMeshAnimatorObserver {
        [SerializeField]
        public AudioAnimation CurrentAudio;
        protected MeshAnimator MeshAnimator { get; set; }
        /// <summary>
        /// Created on first use, so adding and removing players never meets a null list.
        /// </summary>
        protected List<AudioPlayer> AudioPlayers { get { m_AudioPlayers = (m_AudioPlayers ?? new List<AudioPlayer>()); return m_AudioPlayers; } }

        private List<AudioPlayer> m_AudioPlayers;
        private Transform m_Transform;

        // Properties
        public Transform Transform { get { m_Transform = (m_Transform ?? GetComponent<Transform>()); return m_Transform; } }

        // Methods
        public virtual void OnMeshAnimatorJump(MeshAnimator animator) {
            // Nothing plays without an assigned AudioAnimation or while the animator is not
            // playing.
            if (CurrentAudio && animator.IsPlaying) {
                PlayElementsAtIndex(animator.CurrentIndex);
            }
        }

        public virtual void OnMeshAnimatorPlay(MeshAnimator animator) {
            MeshAnimator = animator;
            OnMeshAnimatorJump(animator);
        }

        public virtual void OnMeshAnimatorStop(MeshAnimator animator) {
            
        }

        protected virtual void PlayElementsAtIndex(int index) {
            foreach (AudioAnimationElement element in CurrentAudio.ElementsAt(index)) {
                PlayElement(element);
            }
        }

        protected virtual void PlayElement(AudioAnimationElement element) {
            AudioPlayer player = AudioManager.Instance.Play(element.AudioClip, Transform);

            // If Play gives no player, it is neither configured nor tracked.
            if (player) {
                player.PlaybackCompleteDelegate = OnPlaybackComplete;
                player.Source.loop = element.IsLoop;
                player.Source.pitch = element.Pitch;
                player.Volume = element.Volume;
                OnPlaybackStart(player);
            }
        }

        protected virtual void OnPlaybackStart(AudioPlayer audioPlayer) {
            AudioPlayers.Add(audioPlayer);
        }

        protected virtual void OnPlaybackComplete(AudioPlayer audioPlayer) {
            AudioPlayers.Remove(audioPlayer);
        }

    }
}
