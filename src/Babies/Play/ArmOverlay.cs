/*
 * Body-part overlay that finds the hand overlay among its children on first access and caches it.
 */
using UnityEngine;

namespace Babies.Play {
    public class ArmOverlay : BabyPuppet.BodyPartOverlay {
        [System.NonSerialized] protected HandOverlay m_Hand;
        public HandOverlay Hand {
            get { m_Hand = m_Hand ?? GetComponentInChildren<HandOverlay>(); return m_Hand; }
        }
    }
}
