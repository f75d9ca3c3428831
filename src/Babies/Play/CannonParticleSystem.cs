/*
 * Wraps the cannon's explosion particle system. Play stops the system and toggles the game object
 * off and on before playing, so the effect restarts even while a burst is still running.
 */
using UnityEngine;

namespace Babies.Play {
    public class CannonParticleSystem : MonoBehaviour {
        [System.NonSerialized] protected ParticleSystem m_System;
        public ParticleSystem System { get { m_System = m_System ?? GetComponent<ParticleSystem>(); return m_System; } }

        [System.NonSerialized] protected Transform m_Transform;
        public Transform Transform { get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; } }

        public void Play() {
            System.Stop();
            gameObject.SetActive(false);
            gameObject.SetActive(true);
            System.Play();
        }
    }
}
