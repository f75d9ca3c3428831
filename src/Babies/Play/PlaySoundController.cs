/*
 * Plays named sound cues for play-scene events through the audio set among its children. Instance
 * is set on enable and set to null on any disable.
 */
using UnityEngine;

namespace Babies.Play {
    public class PlaySoundController : MonoBehaviour {
        public static PlaySoundController Instance { get; private set; }

        private Transform m_Transform;
        public Transform Transform {
            get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; }
        }

        private SagoAudio.AudioSet m_AudioSet;
        public SagoAudio.AudioSet AudioSet {
            get { m_AudioSet = m_AudioSet ?? GetComponentInChildren<SagoAudio.AudioSet>(); return m_AudioSet; }
        }

        private void OnEnable() { Instance = this; }
        private void OnDisable() { Instance = null; }

        public void BombFired() { AudioSet.Play("Bomb"); }
        public void CannonballFired() { AudioSet.Play("Cannonball Fired"); }
        public void CannonballExploded() { AudioSet.Play("Cannonball Exploded"); }
        public void Pluck() { AudioSet.Play("Pluck"); }

        public void Impact() {
            // Impact is skipped while one is still playing, so a burst of collisions yields one
            // sound rather than stacked copies.
            if (!AudioSet.IsPlaying("Impact")) {
                AudioSet.Play("Impact");
            }
        }

        public void HitFloor() { AudioSet.Play("Hit Floor"); }
    }
}
