/*
 * Body-part overlay exposing the 2D collider on its own object, cached on first use;
 * HoseStreamController gives it to stream particles.
 */
using UnityEngine;

namespace Babies.Bath {

    public class HeadColliderOverlay : BabyPuppet.BodyPartOverlay {

        public Collider2D Collider {
            get {
                if (!m_Collider) {
                    m_Collider = GetComponent<Collider2D>();
                }
                return m_Collider;
            }
        }
        private Collider2D m_Collider;

        [ContextMenu("Align")]
        public override void Align() {
            base.Align();
        }
    }
}
