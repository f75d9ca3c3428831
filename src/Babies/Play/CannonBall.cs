/*
 * A ball fired by a cannon toy, reporting its collisions and touches back to that cannon. While
 * enabled it is registered with the touch dispatcher, and it is removed again on disable.
 * OnTouchBegan converts the touch to a world point and claims the touch, returning true, only when
 * that point lies inside the ball's collider.
 */
using UnityEngine;
using SagoTouch;

namespace Babies.Play {
    public class CannonBall : MonoBehaviour, ISingleTouchObserver {
        [System.NonSerialized] protected Rigidbody2D m_Body;
        public Rigidbody2D Body { get { m_Body = m_Body ?? GetComponent<Rigidbody2D>(); return m_Body; } }

        [System.NonSerialized] protected Camera m_Camera;
        public Camera Camera { get { m_Camera = m_Camera ?? CameraUtils.FindRootCamera(Transform); return m_Camera; } }

        /// <summary>
        /// Set by the cannon when it fires or resets this ball; the collision and touch callbacks
        /// dereference it.
        /// </summary>
        public CannonToy Cannon { get; set; }

        [System.NonSerialized] protected Collider2D m_Collider;
        public Collider2D Collider { get { m_Collider = m_Collider ?? GetComponent<Collider2D>(); return m_Collider; } }

        /// <summary>
        /// Firing side: the cannon multiplies its force and spawn offset by this value, so -1 fires
        /// left, 1 fires right and 0 gives no push.
        /// </summary>
        [SerializeField, Range(-1, 1)] protected int m_Direction;
        public int Direction { get { return m_Direction; } set { m_Direction = value; } }

        [System.NonSerialized] protected Renderer m_Renderer;
        public Renderer Renderer { get { m_Renderer = m_Renderer ?? GetComponent<Renderer>(); return m_Renderer; } }

        [System.NonSerialized] protected Transform m_Transform;
        public Transform Transform { get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; } }

        private void OnCollisionEnter2D(Collision2D collision) {
            Cannon.OnCannonBallCollisionEnter2D(this, collision);
        }

        private void OnCollisionStay2D(Collision2D collision) {
            Cannon.OnCannonBallCollisionStay2D(this, collision);
        }

        private void OnDisable() {
            // Skipped when no dispatcher exists.
            if (TouchDispatcher.Instance) {
                TouchDispatcher.Instance.Remove(this);
            }
        }

        private void OnEnable() {
            if (TouchDispatcher.Instance) {
                TouchDispatcher.Instance.Add(this, 1, true);
            }
        }

        public bool OnTouchBegan(SagoTouch.Touch touch) {
            if (Collider.OverlapPoint(CameraUtils.TouchToWorldPoint(touch, Transform, Camera))) {
                Cannon.OnCannonBallTouchBegan(this, touch);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the began touch matters; moves, ends and cancels are ignored.
        /// </summary>
        public void OnTouchMoved(SagoTouch.Touch touch) {
        }

        public void OnTouchEnded(SagoTouch.Touch touch) {
        }

        public void OnTouchCancelled(SagoTouch.Touch touch) {
        }
    }
}
