/*
 * Controls an object that the swing knocks off. It starts playing an Idle animation, set kinematic
 * just to one side of its placed position. When the swing enters its collider while it is Idle, it
 * is launched up and sideways, switches to a Hit animation with a quick scale-up, and turns to
 * face its flight direction each physics step. A coroutine then waits until it leaves the
 * background, hides it far away, and respawns it once the spawn area is out of camera view. Each
 * respawn flips the side it appears on.
 */
using System.Collections;
using MelvoRo;
using UnityEngine;

namespace Babies.Swing {
    [RequireComponent(typeof(MeshAnimatorMultiplexer))]
    [RequireComponent(typeof(Rigidbody2D))]
    public class SwingSquirrel : MonoBehaviour {
    #region Unserialized members
        [System.NonSerialized] protected Camera m_Camera;
        [System.NonSerialized] protected MeshAnimator m_HitAnimator;
        [System.NonSerialized] protected MeshAnimatorMultiplexer m_Mux;
        [System.NonSerialized] protected Rigidbody2D m_Rigidbody;
        [System.NonSerialized] protected SwingSceneController m_Scene;
        [System.NonSerialized] protected SwingSquirrelState m_State;
        [System.NonSerialized] protected Transform m_Transform;
    #endregion
        
    #region Properties
        public Camera Camera {
            get {
                m_Camera = m_Camera ?? SagoTouch.CameraUtils.FindRootCamera(Transform);
                return m_Camera;
            }
        }
        public Bounds CameraBounds {
            get {
                var bounds = new Bounds();
                bounds.SetMinMax(Camera.ViewportToWorldPoint(Vector2.zero), Camera.ViewportToWorldPoint(Vector2.one));
                bounds.size += Vector3.forward * 100.0f;
                return bounds;
            }
        }
        /// <summary>
        /// Alternates between 1 and -1. It starts at 0, so the first Respawn makes it 1.
        /// </summary>
        public int Direction {
            get;
            protected set;
        }
        public MeshAnimator HitAnimator {
            get { return Mux.GetAnimator("Hit"); }
        }
        /// <summary>
        /// If the multiplexer has no Hit animator, a zero-size box at the current position is used
        /// instead.
        /// </summary>
        public Bounds HitBounds {
            get {
                var animator = HitAnimator;
                if (animator) {
                    var bounds = animator.Bounds;
                    bounds.size += Vector3.forward * 100.0f;
                    return bounds;
                } else {
                    var bounds = new Bounds();
                    bounds.center = Transform.position;
                    bounds.size = Vector3.zero;
                    return bounds;
                }
            }
        }
        public MeshAnimator IdleAnimator {
            get { return Mux.GetAnimator("Idle"); }
        }
        public Bounds IdleBounds {
            get {
                var animator = IdleAnimator;
                if (animator) {
                    var bounds = animator.Bounds;
                    bounds.size += Vector3.forward * 100.0f;
                    return bounds;
                } else {
                    var bounds = new Bounds();
                    bounds.center = Transform.position;
                    bounds.size = Vector3.zero;
                    return bounds;
                }
            }
        }
        public MeshAnimatorMultiplexer Mux {
            get {
                m_Mux = m_Mux ?? GetComponent<MeshAnimatorMultiplexer>();
                return m_Mux;
            }
        }
        /// <summary>
        /// Hit-animator-sized box moved to the spawn point, used to check whether respawning would
        /// be visible.
        /// </summary>
        public Bounds RespawnBounds {
            get {
                var bounds = HitBounds;
                bounds.center = RespawnPosition;
                bounds.size += Vector3.forward * 100.0f;
                return bounds;
            }
        }
        public Vector3 RespawnPosition {
            get;
            protected set;
        }
        public Rigidbody2D Rigidbody {
            get {
                m_Rigidbody = m_Rigidbody ?? GetComponent<Rigidbody2D>();
                return m_Rigidbody;
            }
        }
        public SwingSceneController Scene {
            get {
                m_Scene = m_Scene ?? GetComponentInParent<SwingSceneController>();
                return m_Scene;
            }
        }
        public SwingSquirrelState State {
            get { return m_State; }
            protected set { m_State = value; }
        }
        public Transform Transform {
            get {
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }
    #endregion
        
    #region Monobehaviours
        private void OnTriggerEnter2D(Collider2D collider) {
            if (State == SwingSquirrelState.Idle) {
                var swing = collider.GetComponentInParent<Swing>();
                if (swing != null) {
                    // A fixed upward impulse of 5 plus a random 3 to 5 sideways in Direction. The
                    // squirrel flies away on the same side that Respawn placed it.
                    var force = Vector3.up * 5.0f + Vector3.right * Random.Range(3.0f, 5.0f) * Direction;
                    Rigidbody.isKinematic = false;
                    Rigidbody.AddForce(force, ForceMode2D.Impulse);
                    // Runs the orientation step once right away instead of waiting for the next
                    // physics step.
                    FixedUpdate();
                    
                    Mux.Play(HitAnimator);
                    State = SwingSquirrelState.Hit;
                    StopAllCoroutines();
                    StartCoroutine(UpdateAsync());
                }
            }
        }
        private void FixedUpdate() {
            if (!Rigidbody.isKinematic) {
                var velocity = (Vector3)Rigidbody.velocity;
                if (velocity.y < 0.0f) {
                    // Falling speed grows by 5% every physics step on top of gravity, so -2
                    // becomes -2.1.
                    velocity.y *= 1.05f;
                }
                // Turns the object's up axis toward its velocity. Moving straight up gives 0
                // degrees and moving right gives -90.
                Rigidbody.rotation = Mathf.Atan2(velocity.y, velocity.x) * (180.0f / Mathf.PI) - 90.0f;
                Rigidbody.velocity = velocity;
            }
        }
        
        private void Respawn() {
            Mux.Play(IdleAnimator);
            Rigidbody.isKinematic = true;
            Rigidbody.velocity = Vector2.zero;
            Rigidbody.angularVelocity = 0.0f;
            State = SwingSquirrelState.Idle;
            // The direction flips before the position is set, so consecutive spawns land on
            // alternate sides of RespawnPosition, 0.3 to 0.9 units out.
            ToggleDirection();
            Transform.localRotation = Quaternion.identity;
            Transform.position = RespawnPosition + Vector3.right * Random.Range(0.3f, 0.9f) * Direction;
        }
        private void Start() {
            RespawnPosition = Transform.position;
            Respawn();
        }
        private void ToggleDirection() {
            Direction = Direction == 0 ? 1 : -Direction;
        }
        private IEnumerator ScaleAsync() {
            // Works on the Hit animator's own transform, so the root body's scale is left alone.
            var transform = HitAnimator.GetComponent<Transform>();
            var initial = Vector3.one * 0.5f;
            var target = Vector3.one;
            var duration = 0.2f;
            
            var elapsed = 0.0f;
            var t = 0.0f;
            
            while (elapsed < duration) {
                elapsed += Time.deltaTime;
                t = Mathf.Clamp(elapsed / duration, 0.0f, 1.0f);
                transform.localScale = SagoEasing.Cubic.EaseIn(initial, target, t);
                yield return null;
            }
            // Snaps to exactly full scale, since the last eased step may fall short.
            transform.localScale = target;
            
            yield break;
        }
        private IEnumerator UpdateAsync() {
            // Runs alongside the tracking loop. StopAllCoroutines in OnTriggerEnter2D ends both.
            StartCoroutine(ScaleAsync());
            while (true) {
                var animatorBounds = HitBounds;
                var cameraBounds = Scene.Background.Bounds;
                // Same exit rule as the seed: the flight continues while the hit box overlaps the
                // background horizontally and its top is above the background's bottom.
                if (animatorBounds.max.x > cameraBounds.min.x && animatorBounds.min.x < cameraBounds.max.x) {
                    if (animatorBounds.max.y > cameraBounds.min.y) {
                        yield return null;
                        continue;
                    }
                    break;
                }
                break;
            }
            Rigidbody.isKinematic = true;
            State = SwingSquirrelState.Respawn;
            Transform.position = Vector3.right * 1000.0f;
            
            // Waits until the spawn spot is outside the camera so the reappearance is not seen.
            while (RespawnBounds.Intersects(CameraBounds)) {
                yield return null;
            }
            Respawn();
            
            yield break;
        }
    #endregion
    }
}
