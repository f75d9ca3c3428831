using UnityEngine;
using TalveLio;

namespace Babies.Bath {

    /// <summary>
    /// Draws the hose with the LineRenderer on its object: a curve from one end to the other that
    /// sags by half the slack, the hose's Length less the distance between the ends.
    /// </summary>
    public class RopeDrawer : MonoBehaviour {

        public Transform From;
        public Transform To;

        [Range(1, 32)] public int Segments;
        [Range(0f, 10f)] public float Length;

        public LineRenderer Line {
            get {
                if (!m_Line) {
                    m_Line = GetComponent<LineRenderer>();
                }
                return m_Line;
            }
        }

        private LineRenderer m_Line;

        public void UpdateRope() {
            Vector2 a = From.position;
            Vector2 b = To.position;
            var sag = 0.5f * Mathf.Max(0f, Length - Vector2.Distance(a, b)) * Vector2.down;

            Line.SetVertexCount(Segments + 1);
            for (var i = 0; i <= Segments; i++) {
                Line.SetPosition(i, MathUtil.Bezier(a, a + sag, b + sag, b, (float)i / Segments));
            }
        }
    }
}
