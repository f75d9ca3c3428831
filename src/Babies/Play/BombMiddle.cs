/*
 * Middle piece of the bomb toy, with a cached transform whose vertical scale the bomb stretches.
 */
using UnityEngine;

namespace Babies.Play {
    public class BombMiddle : MonoBehaviour {
        [System.NonSerialized] protected Transform m_Transform;
        public Transform Transform {
            get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; }
        }
    }
}
