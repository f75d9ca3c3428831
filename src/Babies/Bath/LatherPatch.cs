using UnityEngine;

namespace Babies.Bath {

    /// <summary>
    /// Lather on a part of the baby, on a collider on the sponge's and the stream's layer. Scrubbing
    /// builds it up and rinsing takes it off, between 0 and 1, and the foam fades with it. Lather
    /// that the stream just took off bubbles.
    /// </summary>
    public class LatherPatch : MonoBehaviour, ILather {

        public Renderer Foam;

        [Range(0, 5)] public int BubblesPerRinse;

        public float Amount { get; private set; }

        public Collider2D Collider {
            get {
                if (!m_Collider) {
                    m_Collider = GetComponent<Collider2D>();
                }
                return m_Collider;
            }
        }

        private Collider2D m_Collider;
        private float Rinsed { get; set; }

        public void Lather(float amount) {
            var previous = Amount;
            Amount = Mathf.Clamp01(Amount + amount);
            Rinsed = previous - Amount;
            ApplyFoam();
        }

        public void Bubble(TubBubbleController bubbleController) {
            if (!bubbleController || Rinsed <= 0f) {
                return;
            }

            var bounds = Collider.bounds;
            for (var i = 0; i < BubblesPerRinse; i++) {
                var point = new Vector2(bounds.min.x + Random.value * bounds.size.x, bounds.min.y + Random.value * bounds.size.y);
                bubbleController.CreateBubble(point, Vector2.zero);
            }
        }

        private void Start() {
            ApplyFoam();
        }

        private void ApplyFoam() {
            var color = Foam.material.color;
            color.a = Amount;
            Foam.material.color = color;
        }
    }
}
