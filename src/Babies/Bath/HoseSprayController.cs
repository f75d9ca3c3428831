/*
 * Emits spray droplets below the nozzle and upward droplets where the stream hits. A trigger value
 * eases toward 1 while the nozzle is held and back to 0 after release. Above TriggerThreshold a
 * droplet spawns on each eligible frame, so spray starts shortly after grabbing and trails off
 * after letting go.
 */
using UnityEngine;
using BabyPuppet;
using TalveLio;

namespace Babies.Bath {

    public class HoseSprayController : MonoBehaviour {

        public HoseSprayParticlePool ParticlePool {
            get {
                if (!m_ParticlePool) {
                    m_ParticlePool = GetComponentInChildren<HoseSprayParticlePool>();
                }
                return m_ParticlePool;
            }
        }

        [Header("Nozzle")]
        public HoseNozzle Nozzle;

        [Header("Trigger")]
        [Range(0f, 1f)] public float TriggerResponse;
        [Range(0f, 1f)] public float TriggerThreshold;
        [Range(1, 3)] public int FramesBetweenParticles;

        [Header("Motion")]
        [Range(0f, 30f)] public float SpreadAngle;
        [Range(0f, 0.2f)] public float SpreadDistance;

        private HoseSprayParticlePool m_ParticlePool;

        private float TriggerValue { get; set; }

        public void SplashAt(Vector2 point) {
            CreateSplashParticleNear(point);
            CreateSplashParticleNear(point);
        }

        private void Start() {
            ParticlePool.gameObject.SetActive(false);
        }

        private void Update() {
            UpdateTriggerValue();
            Spray();
        }

        private bool ShouldSpray {
            // While held, only every FramesBetweenParticles-th frame sprays; after release the
            // decaying trigger tail sprays every frame.
            get { return !Nozzle.IsGrabbed || Time.frameCount % FramesBetweenParticles == 0; }
        }

        private void UpdateTriggerValue() {

            // This eases toward 1 while grabbed and toward 0 when released, by TriggerResponse per
            // frame. With 0.1, from 0 it reads 0.1, then 0.19, and so on, so spraying starts a few
            // frames after grabbing.
            var target = Nozzle.IsGrabbed ? 1 : 0;
            var error = target - TriggerValue;
            TriggerValue += TriggerResponse * error;
        }

        private void Spray() {

            if (TriggerValue > TriggerThreshold && ShouldSpray) {
                CreateSprayParticle();
            }
        }

        private void CreateSprayParticle() {

            // One factor between -1 and 1 sets both the turn and the sideways offset, so a droplet
            // turned left also starts left. With -0.5, SpreadAngle 20 and SpreadDistance 0.1, the
            // velocity turns -10 degrees and the start moves 0.05 left.
            var angle = MathUtil.RandomSign() * Random.value;

            var particle = ParticlePool.Depool();
            // When Depool gives no particle, nothing spawns this frame.
            if (!particle) return;

            particle.Velocity =
            Quaternion.Euler(angle * SpreadAngle * Vector3.forward) * particle.Velocity;

            particle.Position = Nozzle.Bottom
                              + angle * SpreadDistance * Vector2.right
                              + particle.Velocity;
        }

        private void CreateSplashParticleNear(Vector2 point) {

            // Speed between 0.015 and 0.03, along a direction within 45 degrees either side of
            // straight up.
            var speed = 0.03f * Random.Range(0.5f, 1.0f);

            var angle = MathUtil.RandomSign() * 45f * Random.value;
            Vector2 velocity = Quaternion.Euler(angle * Vector3.forward) * Vector2.up * speed;

            var particle = ParticlePool.Depool();
            if (!particle) return;

            particle.Position = point;
            particle.Velocity = velocity;
        }
    }
}
