/*
 * Plays named menu sound cues through the audio set found among its children, caching it after the
 * first lookup. The static Instance is set whenever one is enabled and set to null on any disable.
 */
using UnityEngine;

namespace Babies.Menu {
    public class MenuSoundController : MonoBehaviour {
        public static MenuSoundController Instance { get; private set; }

        private SagoAudio.AudioSet m_AudioSet;
        public SagoAudio.AudioSet AudioSet {
            get { m_AudioSet = m_AudioSet ?? GetComponentInChildren<SagoAudio.AudioSet>(); return m_AudioSet; }
        }

        private Transform m_Transform;
        public Transform Transform {
            get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; }
        }

        private void OnEnable() { Instance = this; }
        private void OnDisable() { Instance = null; }

        public void ButtonIn() { AudioSet.Play("Button In"); }

        public void Selected() { AudioSet.Play("Selected"); }
    }
}
