using System;
using System.Collections.Generic;

using UnityEngine;

namespace MelvoRo {
    /// <summary>
    /// Hands out its animators in shuffled rounds: each one once per round, in random order, and
    /// never the same one twice in a row when there are several.
    /// </summary>
    public class MeshAnimatorPool : MonoBehaviour {
        [SerializeField]
        protected MeshAnimator[] m_AllAnimators = new MeshAnimator[0];

        [NonSerialized]
        protected MeshAnimator m_LastAnimator;
        [NonSerialized]
        protected List<MeshAnimator> m_Round;

        // Properties
        public MeshAnimator[] AllAnimators { get { return m_AllAnimators; } set { m_AllAnimators = value ?? new MeshAnimator[0]; m_Round = null; } }
        /// <summary>
        /// The next animator of the round; null when the pool is empty.
        /// </summary>
        public MeshAnimator NextAnimator {
            get {
                if (m_Round == null || m_Round.Count == 0) {
                    m_Round = Shuffle();
                }
                if (m_Round.Count == 0) {
                    return null;
                }

                m_LastAnimator = m_Round[0];
                m_Round.RemoveAt(0);
                return m_LastAnimator;
            }
        }

        protected List<MeshAnimator> Shuffle() {
            List<MeshAnimator> round = new List<MeshAnimator>();
            foreach (MeshAnimator animator in m_AllAnimators ?? new MeshAnimator[0]) {
                if (animator) {
                    round.Insert(UnityEngine.Random.Range(0, round.Count + 1), animator);
                }
            }
            // A new round does not start with the animator that ended the last one.
            if (round.Count > 1 && round[0] == m_LastAnimator) {
                int swap = UnityEngine.Random.Range(1, round.Count);
                round[0] = round[swap];
                round[swap] = m_LastAnimator;
            }
            return round;
        }
    }
}
