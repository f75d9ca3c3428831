/*
 * Runs the hose each frame. It steps the nozzle's motion, then, while the nozzle is held, emits a
 * stream particle from its bottom every FramesBetweenParticles frames. Particles aim at the
 * scene's head collider. A hit reports to an observer found up the hierarchy, spawns splash and
 * spray droplets at the hit point, and repools the particle. Particles reaching the floor may
 * spawn a bubble, limited by time and chance.
 */
using UnityEngine;
using BabyPuppet;
using TalveLio;

namespace Babies.Bath {

    public class HoseStreamController : MonoBehaviour {

        private HoseStreamParticlePool ParticlePool {
            get {
                if (!m_ParticlePool) {
                    m_ParticlePool = GetComponentInChildren<HoseStreamParticlePool>();
                }
                return m_ParticlePool;
            }
        }

        private HeadColliderOverlay HeadColliderOverlay {
            get {
                if (!m_HeadColliderOverlay) {
                    m_HeadColliderOverlay = GameObject.FindObjectOfType<HeadColliderOverlay>();
                }
                return m_HeadColliderOverlay;
            }
        }

        public HoseNozzle Nozzle;
        public HoseSplashController SplashController;
        public HoseSprayController SprayController;
        public TubBubbleController BubbleController;

        [Range(1, 3)]
        public int FramesBetweenParticles;

        [Range(0.1f, 1.0f)]
        public float SecondsBetweenBubbles;

        [Range(0f, 1.0f)]
        public float BubbleProbability;

        private float BubbleTimestamp { get; set; }

        private HeadColliderOverlay m_HeadColliderOverlay;
        private IHoseStreamObserver m_Observer;
        private HoseStreamParticlePool m_ParticlePool;

        private IHoseStreamObserver Observer {
            get {
                if (m_Observer == null) {
                    m_Observer = GetComponentInParent<IHoseStreamObserver>();
                }
                return m_Observer;
            }
        }

        private void Start() {
            ParticlePool.gameObject.SetActive(false);
        }

        private void Update() {
            // The nozzle's own Update does nothing, so it moves here, before new particles take
            // Nozzle.Bottom as their start.
            Nozzle.ApplyUpdate();
            UpdateStream();
        }

        private void UpdateStream() {

            if (Nozzle.IsGrabbed && Time.frameCount % FramesBetweenParticles == 0) {
                CreateStreamParticle();
            }
        }

        private void CreateStreamParticle() {
            var particle = ParticlePool.Depool();
            particle.Collider = HeadColliderOverlay.Collider;
            particle.CollideAction = OnParticleCollide;
            particle.FloorAction = OnParticleFloor;
            particle.Position = Nozzle.Bottom;
        }

        private void OnParticleCollide(HoseStreamParticle particle, Collider2D collider) {

            Observer.OnStreamCollision(particle, collider);
            SplashController.SplashAt(particle.Position);
            SprayController.SplashAt(particle.Position);
            particle.Repool();
        }

        private void OnParticleFloor(HoseStreamParticle particle) {

            // Allows at most one bubble attempt per SecondsBetweenBubbles, and the timestamp
            // resets even when the chance roll fails. With 0.5 seconds and probability 0.5, steady
            // floor hits give about one bubble per second.
            var deltaTime = Time.time - BubbleTimestamp;

            if (deltaTime > SecondsBetweenBubbles) {
                BubbleTimestamp = Time.time;
                MakeBubbleForParticle(particle);
            }
        }

        private void MakeBubbleForParticle(HoseStreamParticle particle) {

            if (Random.value  < BubbleProbability) {

                var xjitter = 0.2f * MathUtil.RandomSign() * Random.value;
                Vector2 pos = particle.Position + xjitter * Vector2.right;

                Vector2 vel = particle.Velocity;
                // The y speed is made non-negative so the bubble never starts moving down.
                vel.y = Mathf.Abs(vel.y);

                var bubble = BubbleController.CreateBubble(pos, vel);

                if (bubble) {
                    // Stream bubbles live 30 percent as long and sit at 0.01 less than the pool's
                    // z.
                    bubble.LifeTime *= 0.3f;
                    bubble.Transform.position = (Vector3)bubble.Position +
                        (ParticlePool.Transform.position.z - 0.01f) * Vector3.forward;
                }
            }
        }
    }
}
