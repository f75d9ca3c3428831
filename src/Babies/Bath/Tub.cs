using UnityEngine;
using TalveLio;

namespace Babies.Bath {

    /// <summary>
    /// The water in the tub: a level surface at the tub's height. An item crossing it, in or out,
    /// throws up bubbles at the surface, faster the faster the item moves.
    /// </summary>
    public class Tub : MonoBehaviour {

        [Header("Splash")]
        [Range(0, 5)] public int SplashBubbles;
        [Range(0f, 1f)] public float SplashVelocityTransfer;

        public TubBubbleController BubbleController {
            get {
                if (!m_BubbleController) {
                    m_BubbleController = GetComponentInChildren<TubBubbleController>();
                }
                return m_BubbleController;
            }
        }

        public Transform Transform {
            get {
                if (!m_Transform) {
                    m_Transform = GetComponent<Transform>();
                }
                return m_Transform;
            }
        }

        private TubBubbleController m_BubbleController;
        private Transform m_Transform;

        public float SurfaceAt(float x) {
            return Transform.position.y;
        }

        public bool IsBelowSurface(Vector2 point) {
            return point.y < SurfaceAt(point.x);
        }

        public void OnItemEnter(BathItem item) {
            Splash(item);
        }

        public void OnItemExit(BathItem item) {
            Splash(item);
        }

        private void Splash(BathItem item) {
            var speed = SplashVelocityTransfer * item.Velocity.magnitude;
            for (var i = 0; i < SplashBubbles; i++) {
                // Spread across the item's width, thrown up within ±45°.
                var x = item.Bottom.x + MathUtil.RandomSign() * Random.value * item.Bounds.extents.x;
                var angle = MathUtil.RandomSign() * 45f * Random.value;
                Vector2 velocity = Quaternion.Euler(angle * Vector3.forward) * Vector2.up * speed;
                BubbleController.CreateBubble(new Vector2(x, SurfaceAt(x)), velocity);
            }
        }
    }
}
