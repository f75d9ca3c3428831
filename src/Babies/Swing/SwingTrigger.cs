/*
 * Handles a scene object that reacts when the swing passes through it or when it is tapped. A
 * reaction plays the next animator from the pool, notifies the scene controller, and moves the
 * object from Ready to Animating. When the animation stops, the object returns to Idle and becomes
 * Ready, or Waiting if the swing is still inside. Waiting lasts until the swing leaves. Unless
 * IsAlwaysAllowed is set, a reaction must pass the scene's gate and resets the scene's shared
 * trigger cooldown.
 */
using MelvoRo;
using SagoTouch;
using UnityEngine;

namespace Babies.Swing {
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(MeshAnimatorMultiplexer))]
    [RequireComponent(typeof(MeshAnimatorPool))]
    public class SwingTrigger : MonoBehaviour, IMeshAnimatorObserver, ISingleTouchObserver {
    #region Serializable members
        /// <summary>
        /// When set, this trigger skips the scene's permission checks and leaves the shared
        /// cooldown untouched.
        /// </summary>
        [SerializeField] public bool IsAlwaysAllowed;
    #endregion
        
    #region Unserialized members
        [System.NonSerialized] protected Camera m_Camera;
        [System.NonSerialized] protected Collider2D m_Collider;
        [System.NonSerialized] protected MeshAnimatorMultiplexer m_Mux;
        [System.NonSerialized] protected MeshAnimatorPool m_Pool;
        [System.NonSerialized] protected SwingSceneController m_Scene;
        [System.NonSerialized] protected SwingTriggerState m_State;
        [System.NonSerialized] protected Transform m_Transform;
    #endregion
        
    #region Properties
        public Camera Camera {
            get {
                m_Camera = m_Camera ?? CameraUtils.FindRootCamera(Transform);
                return m_Camera;
            }
        }
        public Collider2D Collider {
            get {
                m_Collider = m_Collider ?? GetComponent<Collider2D>();
                return m_Collider;
            }
        }
        /// <summary>
        /// True from the first stay contact until an exit. It decides whether a finished animation
        /// goes to Waiting or Ready.
        /// </summary>
        public bool IsColliding {
            get;
            protected set;
        }
        public MeshAnimatorMultiplexer Mux {
            get {
                m_Mux = m_Mux ?? GetComponent<MeshAnimatorMultiplexer>();
                return m_Mux;
            }
        }
        public MeshAnimatorPool Pool {
            get {
                m_Pool = m_Pool ?? GetComponent<MeshAnimatorPool>();
                return m_Pool;
            }
        }
        public SwingSceneController Scene {
            get {
                m_Scene = m_Scene ?? GetComponentInParent<SwingSceneController>();
                return m_Scene;
            }
        }
        public SwingTriggerState State {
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
        private void OnEnable() {
            if (TouchDispatcher.Instance) {
                TouchDispatcher.Instance.Add(this, 0, true);
            }
        }
        private void OnDisable() {
            if (TouchDispatcher.Instance) {
                TouchDispatcher.Instance.Remove(this);
            }
        }
        private void Start() {
            Mux.Play(Mux.GetAnimator("Idle"));
            // Attaches an observer to every pooled animator so a finished reaction calls
            // OnMeshAnimatorStop and the state can leave Animating.
            foreach (var animator in Pool.AllAnimators) {
                var observer = animator.gameObject.AddComponent<MeshAnimatorObserver>();
                observer.StopDelegate = OnMeshAnimatorStop;
            }
        }
        /// <summary>
        /// Using Stay rather than Enter means a swing already resting inside fires the trigger as
        /// soon as the cooldown allows.
        /// </summary>
        private void OnTriggerStay2D(Collider2D collider) {
            IsColliding = true;
            if (State == SwingTriggerState.Ready) {
                if (IsAlwaysAllowed || Scene.AllowTriggerEnter) {
                    State = SwingTriggerState.Animating;
                    Mux.Play(Pool.NextAnimator);
                    // Only triggers that obey the cooldown restart it. Always-allowed ones write
                    // back the current value.
                    Scene.TimeSinceLastTrigger = IsAlwaysAllowed ? Scene.TimeSinceLastTrigger : 0.0f;
                    Scene.OnSwingTriggerEnter(this);
                }
            }
        }
        private void OnTriggerExit2D(Collider2D collider) {
            IsColliding = false;
            if (State == SwingTriggerState.Waiting) {
                State = SwingTriggerState.Ready;
            }
        }
    #endregion
        
    #region ISingleTouchObserver implementation
        public bool OnTouchBegan(SagoTouch.Touch touch) {
            if (State == SwingTriggerState.Ready) {
                if (IsAlwaysAllowed || Scene.AllowTriggerTouchBegan) {
                    var point = CameraUtils.TouchToWorldPoint(touch, Transform, Camera);
                    // Only touches whose world point falls inside this collider are claimed.
                    // Returning true takes the touch, while false lets it go elsewhere.
                    if (Collider.OverlapPoint(point)) {
                        State = SwingTriggerState.Animating;
                        Mux.Play(Pool.NextAnimator);
                        Scene.TimeSinceLastTrigger = IsAlwaysAllowed ? Scene.TimeSinceLastTrigger : 0.0f;
                        Scene.OnSwingTriggerTouchBegan(this);
                        return true;
                    }
                }
            }
            return false;
        }
        public void OnTouchMoved(SagoTouch.Touch touch) { }
        public void OnTouchEnded(SagoTouch.Touch touch) { }
        public void OnTouchCancelled(SagoTouch.Touch touch) { }
    #endregion
        
    #region IMeshAnimatorObserver implementation
        public void OnMeshAnimatorPlay(MeshAnimator animator) { }
        public void OnMeshAnimatorJump(MeshAnimator animator) { }
        public void OnMeshAnimatorStop(MeshAnimator animator) {
            if (State == SwingTriggerState.Animating) {
                // If the swing is still inside, the trigger waits for an exit before it can fire
                // again, which stops one long overlap from replaying the reaction.
                State = IsColliding ? SwingTriggerState.Waiting : SwingTriggerState.Ready;
                Mux.Play(Mux.GetAnimator("Idle"));
            }
        }
    #endregion
    }
}
