using UnityEngine;

namespace Babies.Bath {

    /// <summary>
    /// Makes the tub's bubbles, taken from the pool on a child object.
    /// </summary>
    public class TubBubbleController : MonoBehaviour {

        private TubBubblePool m_Pool;

        private TubBubblePool Pool {
            get {
                if (!m_Pool) {
                    m_Pool = GetComponentInChildren<TubBubblePool>();
                }
                return m_Pool;
            }
        }

        /// <summary>
        /// Null when the pool has no bubble to give.
        /// </summary>
        public TubBubble CreateBubble(Vector2 position, Vector2 velocity) {
            var bubble = Pool.Depool();
            if (bubble) {
                bubble.Position = position;
                bubble.Velocity = velocity;
            }
            return bubble;
        }

        private void Start() {
            Pool.gameObject.SetActive(false);
        }
    }
}
