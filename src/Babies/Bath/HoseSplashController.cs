/*
 * Places pooled splash particles at random offsets around a point. Each SplashAt takes one
 * particle from the child pool and moves it up to SpreadX sideways and SpreadY vertically in
 * either direction. With SpreadX 0.1, x lands within 0.1 of the point.
 */
using UnityEngine;
using BabyPuppet;
using TalveLio;
namespace Babies.Bath {

    public class HoseSplashController : MonoBehaviour {

        private HoseSplashParticlePool ParticlePool {
            get {
                if (!m_ParticlePool) {
                    m_ParticlePool = GetComponentInChildren<HoseSplashParticlePool>();
                }
                return m_ParticlePool;
            }
        }

        [Range(0f, 0.2f)]
        public float SpreadX;

        [Range(0f, 0.2f)]
        public float SpreadY;

        private HoseSplashParticlePool m_ParticlePool;

        public void SplashAt(Vector2 point) {
            CreateParticleNear(point);
        }

        /// <summary>
        /// The pool's own GameObject is switched off at start.
        /// </summary>
        private void Start() {
            ParticlePool.gameObject.SetActive(false);
        }

        private void CreateParticleNear(Vector2 point) {

            Vector2 pos = point;
            pos.x += MathUtil.RandomSign() * Random.value * SpreadX;
            pos.y += MathUtil.RandomSign() * Random.value * SpreadY;

            var particle = ParticlePool.Depool();
            particle.Position = pos;
        }
    }
}
