/*
 * Gives global access, through a static Instance, to the most recently enabled sound controller.
 * Disabling it clears the reference. Each method plays one named clip from an AudioSet found among
 * its children.
 */
using SagoAudio;
using UnityEngine;

namespace Babies.Swing {
    public class SwingSoundController : MonoBehaviour {
    #region Unserialized members
        private Transform m_Transform;
        private AudioSet m_AudioSet;
    #endregion
        
    #region Properties
        /// <summary>
        /// Set by OnEnable and set to null by OnDisable. Callers reach sounds through this while
        /// the component is enabled.
        /// </summary>
        public static SwingSoundController Instance {
            get;
            private set;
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
        
    #region Monobehaviours
        private void OnEnable() {
            Instance = this;
        }
        private void OnDisable() {
            Instance = null;
        }
    #endregion
        
    #region PUBLIC METHODS
        public void Swish() {
            AudioSet.Play("Swish");
        }
        public void EyeAppear() {
            AudioSet.Play("Eye Appear");
        }
        public void EyeDisappear() {
            AudioSet.Play("Eye Disappear");
        }
        public void PineconeHit() {
            AudioSet.Play("Pinecone Hit");
        }
    #endregion
    }
}
