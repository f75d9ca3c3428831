using System;
using UnityEngine;

namespace Babies.Drink {
    public class MilkParticles : MonoBehaviour {
        #region Properties
        public Color Color {
            get {
                return ParticleSystem.startColor;
            }
            set {
                ParticleSystem.startColor = value;
            }
        }
        #endregion

        #region Methods
        public void Play() {
            // Real time since the start, which is never set back, so the throttle keeps running
            // while the game's timescale is paused or scaled.
            long vMilli = GetCurrentTimeInMilliseconds();
            float vSpamWaitMillis = 250;
            long? vDiff = vMilli - Timestamp;

            //And check that timestamp is higher than minimum before next play
            if(vDiff > vSpamWaitMillis) {
                ParticleSystem.Play();
                Timestamp = GetCurrentTimeInMilliseconds();
            }
        }
        #endregion
        #region Private
        [NonSerialized]
        protected long? m_Timestamp;
        [NonSerialized]
        protected ParticleSystem m_ParticleSystem;
        [NonSerialized]
        protected ParticleSystemRenderer m_ParticleRenderer;

        protected ParticleSystem ParticleSystem {
            get {
                m_ParticleSystem = m_ParticleSystem ?? GetComponent<ParticleSystem>();
                return m_ParticleSystem;
            }
        }

        protected ParticleSystemRenderer ParticleSystemRenderer {
            get {
                m_ParticleRenderer = m_ParticleRenderer ?? ParticleSystem.GetComponent<ParticleSystemRenderer>();
                return m_ParticleRenderer;
            }
        }

        protected long? Timestamp {
            get {
                // The first read sets the timestamp to the start, so the first Play, more than 250 ms
                // after it, starts the particles.
                m_Timestamp = m_Timestamp ?? 0;
                return m_Timestamp;
            }
            set {
                m_Timestamp = value;
            }
        }

        protected long GetCurrentTimeInMilliseconds() {
            return (long)(Time.realtimeSinceStartup * 1000f);
        }
        #endregion
    }
}
