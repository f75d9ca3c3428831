/*
 * Bottom piece of the bomb toy. It caches its mesh animator, found among its children, and its own
 * transform on first access. The bomb jumps that animator between light frames.
 */
using UnityEngine;

namespace Babies.Play {
    public class BombBottom : MonoBehaviour {
        [System.NonSerialized] protected MelvoRo.MeshAnimator m_Animator;
        public MelvoRo.MeshAnimator Animator {
            get { m_Animator = m_Animator ?? GetComponentInChildren<MelvoRo.MeshAnimator>(); return m_Animator; }
        }

        [System.NonSerialized] protected Transform m_Transform;
        public Transform Transform {
            get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; }
        }
    }
}
