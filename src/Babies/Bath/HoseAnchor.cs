/*
 * Moves the fixed end of a hose and pulls the nozzle toward it like a spring. While the nozzle is
 * held, Track keeps the height and follows the nozzle's x inside the main camera's view. Update
 * eases the anchor 20 percent of the remaining way each frame.
 */
using UnityEngine;
using TalveLio;

namespace Babies.Bath {

    public class HoseAnchor : MonoBehaviour {

        public Vector2 Position {
            get { return Transform.position; }
            // Keeps the current z so only x and y change.
            set { Transform.position = (Vector3)value + (Transform.position.z * Vector3.forward); }
        }

        public Vector2 TargetPosition { get; set; }

        public Transform Transform {
            get {
                if (!m_Transform) {
                    m_Transform = GetComponent<Transform>();
                }
                return m_Transform;
            }
        }

        [Range(0f, 0.1f)]
        public float Damping;

        [Range(0f, 0.01f)]
        public float Strength;

        [Range(0f, 1f)]
        public float RestingLength;

        private Rect m_CameraRect;
        private Transform m_Transform;

        private Rect CameraRect {
            get {
                // A zero-size rect means not yet computed; the viewport corners are converted to
                // world space once, then reused.
                if (m_CameraRect.size.sqrMagnitude == 0f) {

                    var camera = Camera.main;
                    var min = camera.ViewportToWorldPoint(Vector2.zero);
                    var max = camera.ViewportToWorldPoint(Vector2.one);
                    m_CameraRect.min = min;
                    m_CameraRect.max = max;
                }

                return m_CameraRect;
            }
        }

        /// <summary>
        /// Pulls only beyond RestingLength. At distance 0.5 with RestingLength 0.3 and Strength
        /// 0.01, the nozzle gains 0.002 toward the anchor, then its whole velocity is scaled by 1 -
        /// Damping.
        /// </summary>
        public void ApplyForces(HoseNozzle nozzle) {

            var delta = Position - nozzle.Position;

            var squeeze = Mathf.Max(0f, delta.magnitude - RestingLength);
            nozzle.Velocity += Strength * squeeze * delta.normalized;
            nozzle.Velocity *= Mathf.Clamp01(1f - Damping);
        }

        public void Track(HoseNozzle nozzle) {
            var x = Mathf.Clamp(nozzle.Position.x, CameraRect.min.x, CameraRect.max.x);
            var y = Position.y;
            TargetPosition = new Vector2(x, y);
        }

        private void Start() {
            TargetPosition = Position;
        }

        private void Update() {
            Position += 0.2f * (TargetPosition - Position);
        }
    }
}
