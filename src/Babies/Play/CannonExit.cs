/*
 * When a collider leaves this trigger, an object on the IgnoreCannon layer is moved back to the
 * Toy layer; objects on other layers are left untouched.
 */
using UnityEngine;

namespace Babies.Play {
    public class CannonExit : MonoBehaviour {
        private void OnTriggerExit2D(Collider2D collider) {
            GameObject o = collider.gameObject;
            int ignoreCannonLayer = LayerMask.NameToLayer("IgnoreCannon");
            int toyLayer = LayerMask.NameToLayer("Toy");
            if (o.layer == ignoreCannonLayer) {
                o.layer = toyLayer;
            }
        }
    }
}
