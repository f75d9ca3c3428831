using System;

using UnityEngine;

namespace MelvoRo {
    /// <summary>
    /// A flip-book: the frames a MeshAnimator shows in turn, at FramesPerSecond.
    /// </summary>
    public class MeshAnimation : ScriptableObject {
        [SerializeField]
        protected MeshAnimationFrame[] m_Frames = new MeshAnimationFrame[0];
        [SerializeField]
        protected int m_FramesPerSecond = 12;

        public MeshAnimationFrame[] Frames { get { return m_Frames; } set { m_Frames = value ?? new MeshAnimationFrame[0]; } }
        public int FramesPerSecond { get { return m_FramesPerSecond; } set { m_FramesPerSecond = value; } }
    }

    [Serializable]
    public class MeshAnimationFrame {
        [SerializeField]
        protected Mesh m_Mesh;
        [SerializeField]
        protected AudioClip[] m_AudioClips = new AudioClip[0];

        /// <summary>
        /// The mesh shown on this frame; a frame without one leaves the previous mesh in place.
        /// </summary>
        public Mesh Mesh { get { return m_Mesh; } set { m_Mesh = value; } }
        /// <summary>
        /// The clips that start when this frame is reached.
        /// </summary>
        public AudioClip[] AudioClips { get { return m_AudioClips; } set { m_AudioClips = value ?? new AudioClip[0]; } }
    }
}
