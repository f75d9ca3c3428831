/*
 * Once dropped outside a spawner while off, this toy fires its left and right balls in turn. Each
 * shot gives the ball an impulse and the cannon a smaller opposite recoil, flashes a muzzle frame
 * and notifies the scene. A ball explodes on touch, on hitting a toy, on hitting the floor out of
 * view, on colliding while still on IgnoreCannon, or after three seconds. Exploding plays
 * particles, parks the ball and schedules the next shot two seconds later.
 */
using UnityEngine;
using System.Collections;

namespace Babies.Play {
    public class CannonToy : Toy {
        [System.NonSerialized] protected MelvoRo.MeshAnimator m_Animator;
        public MelvoRo.MeshAnimator Animator { get { m_Animator = m_Animator ?? GetComponentInChildren<MelvoRo.MeshAnimator>(); return m_Animator; } }

        [SerializeField] protected CannonBall m_LeftBall;
        public CannonBall LeftBall { get { return m_LeftBall; } set { m_LeftBall = value; } }

        public readonly Color32 LeftBallColor = new Color32(255, 140, 71, 255);

        public CannonBall CurrentBall { get; protected set; }

        [System.NonSerialized] protected CannonParticleSystem m_ParticleSystem;
        public CannonParticleSystem ParticleSystem { get { m_ParticleSystem = m_ParticleSystem ?? GetComponentInChildren<CannonParticleSystem>(); return m_ParticleSystem; } set { m_ParticleSystem = value; } }

        [SerializeField] protected CannonBall m_RightBall;
        public CannonBall RightBall { get { return m_RightBall; } set { m_RightBall = value; } }
        public readonly Color32 RightBallColor = new Color32(237, 96, 86, 255);

        public CannonState State { get; protected set; }

        private const float ExplosionDuration = 0.2f;
        private const float FireDelay = 2f;
        private const float FireForce = 10f;
        private const float FireRecoilCompensation = 0.2f;
        /// <summary>
        /// 0.4 s before the muzzle frame returns to frame 0.
        /// </summary>
        private const float ResetAnimationDelay = 1f * 0.4f;

        private void OnDestroy() {
            if (LeftBall) {
                Destroy(LeftBall.gameObject);
                LeftBall = null;
            }
            if (RightBall) {
                Destroy(RightBall.gameObject);
                RightBall = null;
            }
            if (ParticleSystem) {
                Destroy(ParticleSystem.gameObject);
                ParticleSystem = null;
            }
        }

        private void Start() {
            TurnOff();
        }

        public override void OnDragEnded2D(Babies.Utils.RigidbodyDrag2D drag) {
            base.OnDragEnded2D(drag);
            if (State == CannonState.Off && Spawner == null) {
                TurnOn();
            }
        }

        private void ExplodeBall(CannonBall ball) {
            // Reset balls are inactive, so repeated enter or stay callbacks for one ball cause
            // only one explosion.
            if (ball.gameObject.activeSelf) {
                StopCoroutine("ExplodeAsync");
                StartCoroutine("ExplodeAsync", ball);
                // Restarting FireAsync cancels any pending shot, including the three-second
                // timeout of the ball that just exploded.
                StopCoroutine("FireAsync");
                StartCoroutine("FireAsync", FireDelay);
                Scene.OnCannonBallExploded(this, ball);
                ResetBall(ball);
            }
        }

        private IEnumerator ExplodeAsync(CannonBall ball) {
            // The colour follows which ball exploded. The particles move out of the cannon so they
            // stay where the ball was.
            ParticleSystem.System.startColor = ball == LeftBall ? LeftBallColor : RightBallColor;
            ParticleSystem.Transform.parent = Transform.parent;
            ParticleSystem.Transform.position = ball.Transform.position;
            ParticleSystem.Play();

            float duration = ExplosionDuration;
            float elapsed = 0f;
            Vector3 velocity = ball.Body.velocity;
            while (elapsed < duration) {
                // StartCoroutine runs this up to its first yield at once, so the velocity is read
                // before ResetBall zeroes it. A ball at 10 units/s drifts the effect about 2
                // units/s for 0.2 s.
                ParticleSystem.Transform.position += velocity * Time.deltaTime * ExplosionDuration;
                elapsed += Time.deltaTime;
                yield return null;
            }
        }

        private IEnumerator FireAsync(float delay) {
            yield return new WaitForSeconds(delay);
            yield return new WaitForFixedUpdate();

            // Alternates balls: the right one follows the left, otherwise the left fires. On the
            // first shot CurrentBall is null, so the left ball fires.
            CannonBall nextBall = CurrentBall == LeftBall ? RightBall : LeftBall;
            CurrentBall = nextBall;

            CannonBall ball = nextBall;
            int animFrame = ball == LeftBall ? 1 : 2;
            StopCoroutine("ResetAnimationAsync");
            Animator.Jump(animFrame);
            StartCoroutine("ResetAnimationAsync", ResetAnimationDelay);

            // With direction 1 the ball gets a (10, 0) impulse in its frame and the cannon gets
            // (-2, 0), and the ball starts 0.2 units to the firing side.
            Vector2 force = Vector2.right * ball.Direction * FireForce;
            Vector2 recoil = Vector2.right * ball.Direction * FireForce * -FireRecoilCompensation;
            Vector3 position = Transform.TransformPoint(Vector3.right * 0.2f * ball.Direction);
            ball.gameObject.SetActive(true);
            ball.Body.isKinematic = false;
            ball.Body.position = position;
            ball.Body.rotation = Body.rotation;
            ball.Body.velocity = Vector2.zero;
            ball.Body.AddRelativeForce(force, ForceMode2D.Impulse);
            ball.Cannon = this;
            ball.Transform.parent = Transform.parent;
            ball.Transform.position = position;
            ball.Transform.rotation = Transform.rotation;
            Body.AddRelativeForce(recoil, ForceMode2D.Impulse);
            Scene.OnCannonBallFired(this, ball);
            yield return new WaitForSeconds(3f);
            ExplodeBall(ball);
        }

        private IEnumerator ResetAnimationAsync(float delay) {
            yield return new WaitForSeconds(delay);
            Animator.Jump(0);
        }

        private void ResetBall(CannonBall ball) {
            ball.Cannon = this;
            ball.Transform.localRotation = Quaternion.identity;
            ball.Transform.position = Transform.position;
            ball.Body.angularVelocity = 0f;
            // Parked kinematic and inactive at the cannon. Back on IgnoreCannon, any collision
            // explodes it until the exit trigger moves it to Toy.
            ball.Body.isKinematic = true;
            ball.Body.position = ball.Transform.position;
            ball.Body.rotation = 0f;
            ball.Body.velocity = Vector2.zero;
            ball.gameObject.SetActive(false);
            ball.gameObject.layer = LayerMask.NameToLayer("IgnoreCannon");
        }

        private void TurnOn() {
            StopCoroutine("FireAsync");
            State = CannonState.On;
            ResetBall(LeftBall);
            ResetBall(RightBall);
            // With zero delay, the first shot waits only for the next physics step.
            StartCoroutine("FireAsync", 0);
        }

        private void TurnOff() {
            StopCoroutine("FireAsync");
            State = CannonState.Off;
            ResetBall(LeftBall);
            ResetBall(RightBall);
        }

        public void OnCannonBallCollisionEnter2D(CannonBall ball, Collision2D collision) {
            if (ball.gameObject.layer == LayerMask.NameToLayer("IgnoreCannon")) {
                ExplodeBall(ball);
            } else if (collision.gameObject.tag == "Toy") {
                ExplodeBall(ball);
            } else if (collision.gameObject.tag == "Floor") {
                // A floor hit explodes only a ball no camera renders; a visible ball keeps rolling
                // until touched or timed out.
                if (!ball.Renderer.isVisible) {
                    ExplodeBall(ball);
                }
            }
        }

        public void OnCannonBallCollisionStay2D(CannonBall ball, Collision2D collision) {
            // Stay is handled like enter, so a ball resting against a toy still explodes.
            OnCannonBallCollisionEnter2D(ball, collision);
        }

        public void OnCannonBallTouchBegan(CannonBall ball, SagoTouch.Touch touch) {
            ExplodeBall(ball);
        }
    }
}
