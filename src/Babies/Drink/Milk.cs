/*
 * Draws a milk surface by rewriting mesh vertices each frame. LateUpdate first lays thirteen
 * vertices flat along Surface, then shifts them with a sine wave scaled by WaveAgitation.
 * Flattening before each animation step keeps the wave from building up over frames.
 */
using System;
using UnityEngine;

namespace Babies.Drink {
    public class Milk : MonoBehaviour {
        #region Subclasses
        /// <summary>
        /// Start and end of the surface in world space; only start.y sets the height, and the end
        /// counts only towards the length.
        /// </summary>
        public struct SurfaceLine {
            public Vector2 start;
            public Vector2 end;

            public SurfaceLine(Vector2 Start, Vector2 End) {
                start = Start;
                end = End;
            }
        }
        #endregion
        #region Properties
        public virtual float WaveHeight {
            get { return m_WaveHeight; }
            set { m_WaveHeight = value; }
        }

        public virtual float WaveAgitation {
            get { return m_WaveAgitation; }
            set { m_WaveAgitation = value; }
        }

        public virtual Transform Transform {
            get {
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }

        public SurfaceLine Surface {
            get { return m_Surface; }
            set { m_Surface = value; }
        }

        public Renderer Renderer {
            get {
                m_Renderer = m_Renderer ?? GetComponent<Renderer>();
                return m_Renderer;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Scales the level by the maximum of 5 and clamps: 0.4 gives 2, 2 gives 10 clamped to 5,
        /// and any negative level gives 0.
        /// </summary>
        public void SetDisturbanceLevel(float level) {
            float vMinWaveAgitation = 0;
            float vMaxWaveAgitation = 5f;

            WaveAgitation = level * vMaxWaveAgitation;
            WaveAgitation = Mathf.Clamp(WaveAgitation, vMinWaveAgitation, vMaxWaveAgitation);
        }
        #endregion

        #region Event handling
        protected void LateUpdate() {
            ContainSurfaceToBottle();
            AnimateSurface();
        }
        #endregion

        #region Private
        [SerializeField]
        [Range(0, 5f)]
        protected float m_WaveAgitation;
        [SerializeField]
        [Range(-1.5f, 0.45f)]
        protected float m_WaveHeight;
        [NonSerialized]
        protected const float m_WaveSpeed = 6;

        [NonSerialized]
        protected Transform m_Transform;
        [NonSerialized]
        protected Mesh m_Mesh;
        [NonSerialized]
        protected MeshFilter m_MeshFilter;
        [NonSerialized]
        protected SurfaceLine m_Surface;
        [NonSerialized]
        protected Renderer m_Renderer;

        protected Mesh Mesh {
            get {
                m_Mesh = m_Mesh ?? MeshFilter.mesh;
                return m_Mesh;
            }
        }

        protected MeshFilter MeshFilter {
            get {
                m_MeshFilter = m_MeshFilter ?? GetComponent<MeshFilter>();
                return m_MeshFilter;
            }
        }

        protected Vector3[] MilkVerts { get; set; }

        protected void ContainSurfaceToBottle() {
            if(MilkVerts == null) {
                // Copies the vertex array once; later frames edit this copy, and AnimateSurface
                // writes it back.
                MilkVerts = Mesh.vertices;
            }
            int vVertsLength = 13;
            // Indices 1 to 13 are overwritten, so the mesh needs at least 14 vertices, while index
            // 0 is kept. A surface 1.2 long gives a spacing of 0.1.
            float vSpacing = Vector3.Distance(Surface.start, Surface.end) / (vVertsLength - 1);
            for(var i = 0; i < vVertsLength; i++) {
                float newX = Surface.start.x + (vSpacing * i);
                float newY = Surface.start.y;
                float newZ = Transform.position.z;
                Vector3 newVert = new Vector3(newX, newY, newZ);
                newVert = Transform.InverseTransformPoint(newVert);
                MilkVerts[i + 1] = newVert;
            }
        }

        protected void AnimateSurface() {
            int vVertsLength = 13;
            int vMiddle = (vVertsLength - 1) / 2;
            int i = 1;
            for(i = 1; i < vMiddle + 1; i++) {
                // The left six vertices get eased weights from an input of 1 at index 1 down to
                // 1/6 at index 6, and move against the wave.
                MilkVerts[i] = AgitateVert(MilkVerts[i], true, SagoEasing.Quadratic.EaseOut(0, 1, ((vMiddle + 1) - i) / 6f));
            }
            i = 8;
            for(i = 8; i < vMiddle + 8; i++) {
                // Indices 8 to 13 mirror that, rising from 1/6 to 1 and moving with the wave, so
                // the sides tip in opposite directions; the middle vertex, index 7, stays level.
                MilkVerts[i] = AgitateVert(MilkVerts[i], false, SagoEasing.Quadratic.EaseOut(0, 1, ((i - 8) + 1) / 6f));
            }
            Mesh.vertices = MilkVerts;
        }

        protected Vector3 AgitateVert(Vector3 vert, bool inverted, float agitationLevel) {
            agitationLevel *= 0.05f;
            // At full agitation of 5 and a weight of 1, the offset swings up to 0.25 either way,
            // about once a second at speed 6.
            float pos = Mathf.Sin(Time.time * m_WaveSpeed) * (WaveAgitation) * agitationLevel;
            pos = inverted ? vert.y - pos : vert.y + pos;
            vert = new Vector3(vert.x, pos, vert.z);
            return vert;
        }
        #endregion
    }
}
