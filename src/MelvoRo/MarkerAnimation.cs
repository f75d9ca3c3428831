/*
 * Serialized per-frame marker poses, each with a position, a rotation about z, a scale and a skew.
 * The asset keeps them in one array, which the property never lets become null.
 */
using System;

using UnityEngine;

namespace MelvoRo {
    /// <summary>
    /// A 2D transform per frame, played alongside a mesh animation to move a marker.
    /// </summary>
    public class MarkerAnimation : ScriptableObject {
        [SerializeField]
        protected MarkerAnimationFrame[] m_Frames = new MarkerAnimationFrame[0];

        /// <summary>
        /// Assigning null stores an empty array instead, so callers can loop over Frames without
        /// checking for null.
        /// </summary>
        public MarkerAnimationFrame[] Frames { get { return m_Frames; } set { m_Frames = value ?? new MarkerAnimationFrame[0]; } }
    }

    [Serializable]
    public class MarkerAnimationFrame {
        [SerializeField]
        protected Vector3 m_Position;
        [SerializeField]
        protected float m_Rotation;
        /// <summary>
        /// Scale defaults to (1, 1) so that a new frame keeps the marker's size. Position, rotation
        /// and skew default to zero.
        /// </summary>
        [SerializeField]
        protected Vector2 m_Scale = Vector2.one;
        [SerializeField]
        protected Vector2 m_Skew;

        public Vector3 Position { get { return m_Position; } set { m_Position = value; } }
        /// <summary>
        /// Degrees around z.
        /// </summary>
        public float Rotation { get { return m_Rotation; } set { m_Rotation = value; } }
        public Vector2 Scale { get { return m_Scale; } set { m_Scale = value; } }
        public Vector2 Skew { get { return m_Skew; } set { m_Skew = value; } }
    }
}
