/*
 * Lets a swing-struck object fly off and later reappear. The object rests kinematic at its start
 * position. When a swing collider enters while it is Idle, it becomes dynamic, takes an impulse
 * from the swing's velocity and plays a hit sound. A coroutine then follows it until it leaves the
 * background, parks it far off to the side, and waits until its start spot is out of camera view
 * before restoring it. State runs Idle, then Hit, then Respawn, then back to Idle.
 */
using MelvoRo;
using System.Collections;
using UnityEngine;

namespace Babies.Swing {
    [RequireComponent(typeof(MeshAnimator))]
    [RequireComponent(typeof(Rigidbody2D))]
    public class SwingSeed : MonoBehaviour {
    #region Unserialized members
        [System.NonSerialized] protected MeshAnimator m_Animator;
        [System.NonSerialized] protected Camera m_Camera;
        [System.NonSerialized] protected Rigidbody2D m_Rigidbody;
        [System.NonSerialized] protected SwingSceneController m_Scene;
        [System.NonSerialized] protected SwingSeedState m_State;
        [System.NonSerialized] protected Transform m_Transform;
    #endregion
        
    #region Properties
        public MeshAnimator Animator {
            get {
                m_Animator = m_Animator ?? GetComponent<MeshAnimator>();
                return m_Animator;
            }
        }
        /// <summary>
        /// Every bounds property widens depth by 100 units so Intersects tests behave as 2D checks
        /// whatever the z positions.
        /// </summary>
        public Bounds AnimatorBounds {
            get {
                var bounds = Animator.Bounds;
                bounds.size += Vector3.forward * 100.0f;
                return bounds;
            }
        }
        public Camera Camera {
            get {
                m_Camera = m_Camera ?? SagoTouch.CameraUtils.FindRootCamera(Transform);
                return m_Camera;
            }
        }
        /// <summary>
        /// World-space box of the whole viewport, from the bottom-left to the top-right corner.
        /// </summary>
        public Bounds CameraBounds {
            get {
                var bounds = new Bounds();
                bounds.SetMinMax(Camera.ViewportToWorldPoint(Vector2.zero), Camera.ViewportToWorldPoint(Vector2.one));
                bounds.size += Vector3.forward * 100.0f;
                return bounds;
            }
        }
        /// <summary>
        /// A box the size of the animator, centred where the object will reappear.
        /// </summary>
        public Bounds RespawnBounds {
            get {
                var bounds = Animator.Bounds;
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
        public SwingSeedState State {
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
            if (State == SwingSeedState.Idle) {
                var swing = collider.GetComponentInParent<Swing>();
                if (swing != null) {
                    Rigidbody.isKinematic = false;
                    // The impulse is half the swing's Velocity divided by the frame time. A
                    // Velocity of (0.1, 0) at 1/60 s gives an impulse of (3, 0), applied at the
                    // swing's position so it can also spin the object.
                    Rigidbody.AddForceAtPosition(swing.Velocity / Time.deltaTime * 0.5f, swing.Transform.position, ForceMode2D.Impulse);
                    
                    SwingSoundController.Instance.PineconeHit();
                    
                    State = SwingSeedState.Hit;
                    // Clears any earlier run before starting the tracking coroutine.
                    StopAllCoroutines();
                    StartCoroutine(UpdateAsync());
                }
            }
        }
        
        private void Respawn() {
            // Zeroing velocities while kinematic keeps motion from the previous flight from
            // carrying over into the next hit.
            Rigidbody.isKinematic = true;
            Rigidbody.velocity = Vector2.zero;
            Rigidbody.angularVelocity = 0.0f;
            State = SwingSeedState.Idle;
            Transform.localRotation = Quaternion.identity;
            Transform.position = RespawnPosition;
        }
        private void Start() {
            // The first spawn position is wherever the object was placed in the scene.
            RespawnPosition = Transform.position;
            Respawn();
        }
        private IEnumerator UpdateAsync() {
            while (true) {
                var animatorBounds = AnimatorBounds;
                var cameraBounds = Scene.Background.Bounds;
                // Keeps waiting while the object overlaps the background horizontally and its top
                // is still above the background's bottom. Leaving sideways or falling below ends
                // the flight.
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
            State = SwingSeedState.Respawn;
            // Parks the object far to the right, off screen, while it waits to respawn.
            Transform.position = Vector3.right * 1000.0f;
            
            // Respawn is delayed until the start spot is outside the camera, so the object never
            // visibly pops back in.
            while (RespawnBounds.Intersects(CameraBounds)) {
                yield return null;
            }
            Respawn();
            
            yield break;
        }
    #endregion
    }
}
