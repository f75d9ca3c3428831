/*
 * Holds the toy attached to a hand overlay and tests whether the hand's position lies inside any
 * collider on a toy's shape. AddToy and RemoveToy notify the toy through its hand callbacks.
 * RemoveToy acts on the stored toy, not on its argument.
 */
using UnityEngine;

namespace Babies.Play {
    public class HandOverlay : MonoBehaviour {
        public Toy Toy { get; set; }

        [System.NonSerialized] protected Transform m_Transform;
        public Transform Transform { get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; } }

        public void AddToy(Toy toy) {
            Toy = toy;
            Toy.OnAddedToHand(this);
        }

        public void RemoveToy(Toy toy) {
            Toy.OnRemovedFromHand(this);
            Toy = null;
        }

        public bool HitTest(Toy toy) {
            Collider2D[] colliders = toy.Shape.GetComponents<Collider2D>();
            foreach (var collider in colliders) {
                if (collider.OverlapPoint(Transform.position)) {
                    return true;
                }
            }
            return false;
        }
    }
}
