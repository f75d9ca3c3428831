using UnityEngine;

namespace MelvoRo {
    /// <summary>
    /// Holds the animation that the MeshAnimator on the same GameObject plays.
    /// </summary>
    public class MeshAnimationSource : MonoBehaviour {
        [SerializeField]
        protected MeshAnimation m_Animation;

        public MeshAnimation Animation { get { return m_Animation; } set { m_Animation = value; } }
    }
}
