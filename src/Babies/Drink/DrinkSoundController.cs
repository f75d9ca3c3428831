/*
 * Plays the drink scene's named sound effects through the AudioSet found among its children. It
 * exposes itself through a static Instance while enabled, so other scripts can reach it without a
 * reference.
 */
using UnityEngine;
using SagoAudio;

namespace Babies.Drink {
    public class DrinkSoundController : MonoBehaviour {
        #region Properties
        public static DrinkSoundController Instance {
            get; private set;
        }

        public Transform Transform {
            get {
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }

        public AudioSet AudioSet {
            get {
                m_AudioSet = m_AudioSet ?? GetComponentInChildren<AudioSet>();
                return m_AudioSet;
            }
        }
        #endregion

        #region Methods
        public void DennisPickup() {
            AudioSet.Play("Dennis Pickup");
        }

        public void Squirt() {
            // Skips the call while the squirt clip is still playing, so repeated calls don't stack
            // copies of it.
            if(!AudioSet.IsPlaying("Squirt")) {
                AudioSet.Play("Squirt");
            }
        }

        public void GrabBottle() {
            AudioSet.Play("Grab Bottle");
        }

        public void HitFloor() {
            AudioSet.Play("Hit Floor");
        }

        public void ThrowAway() {
            AudioSet.Play("Throw Away");
        }

        public void DennisIn() {
            AudioSet.Play("Dennis In");
        }
        #endregion

        #region Event handling
        void OnEnable() {
            // Instance holds the last enabled controller and becomes null once it is disabled, so
            // callers must not use it while none is enabled.
            Instance = this;
        }

        void OnDisable() {
            Instance = null;
        }
        #endregion

        #region Private data
        private Transform m_Transform;
        private AudioSet m_AudioSet;
        #endregion
    }
}
