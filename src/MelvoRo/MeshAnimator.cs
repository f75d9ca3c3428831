using System;

using UnityEngine;

namespace MelvoRo {
    /// <summary>
    /// Plays the MeshAnimation of the MeshAnimationSource on the same GameObject: it steps the
    /// frames at the animation's FramesPerSecond in game time, shows each frame's mesh in the
    /// MeshFilter and tells the IMeshAnimatorObserver components on its GameObject.
    /// </summary>
    public class MeshAnimator : MonoBehaviour {
        [SerializeField]
        protected bool m_AutoPlay;
        [SerializeField]
        protected bool m_IsLoop = true;
        [SerializeField]
        protected MeshAnimatorDirection m_Direction;

        [NonSerialized]
        protected int m_CurrentIndex;
        [NonSerialized]
        protected float m_Elapsed;
        [NonSerialized]
        protected bool m_IsComplete;
        [NonSerialized]
        protected bool m_IsPlaying;
        [NonSerialized]
        protected bool m_IsStarted;
        [NonSerialized]
        protected MeshFilter m_MeshFilter;
        [NonSerialized]
        protected Renderer m_Renderer;
        [NonSerialized]
        protected MeshAnimationSource m_Source;
        [NonSerialized]
        protected Transform m_Transform;

        // Properties
        public MeshAnimation Animation { get { return Source ? Source.Animation : null; } }
        /// <summary>
        /// Plays on its first Start and whenever it is enabled again.
        /// </summary>
        public bool AutoPlay { get { return m_AutoPlay; } set { m_AutoPlay = value; } }
        /// <summary>
        /// World bounds of the mesh it shows.
        /// </summary>
        public Bounds Bounds { get { return Renderer ? Renderer.bounds : new Bounds(Transform.position, Vector3.zero); } }
        /// <summary>
        /// World bounds of the box that holds every frame of the animation.
        /// </summary>
        public Bounds Crop {
            get {
                Bounds local = new Bounds();
                bool found = false;

                if (Animation && Animation.Frames != null) {
                    foreach (MeshAnimationFrame frame in Animation.Frames) {
                        if (frame != null && frame.Mesh) {
                            if (found) {
                                local.Encapsulate(frame.Mesh.bounds);
                            } else {
                                local = frame.Mesh.bounds;
                                found = true;
                            }
                        }
                    }
                }

                if (!found) {
                    return Bounds;
                }

                Matrix4x4 matrix = Transform.localToWorldMatrix;
                Bounds world = new Bounds(matrix.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++) {
                    world.Encapsulate(matrix.MultiplyPoint3x4(new Vector3(
                        (i & 1) == 0 ? local.min.x : local.max.x,
                        (i & 2) == 0 ? local.min.y : local.max.y,
                        (i & 4) == 0 ? local.min.z : local.max.z)));
                }
                return world;
            }
        }
        public int CurrentIndex { get { return Mathf.Clamp(m_CurrentIndex, 0, LastIndex); } }
        public MeshAnimatorDirection Direction { get { return m_Direction; } }
        /// <summary>
        /// True once a non-looping playback has shown its last frame for a full frame time; a
        /// Jump or Play clears it.
        /// </summary>
        public bool IsComplete { get { return m_IsComplete; } }
        public bool IsLoop { get { return m_IsLoop; } set { m_IsLoop = value; } }
        public bool IsPlaying { get { return m_IsPlaying; } }
        public bool IsVisible { get { return Renderer && Renderer.isVisible; } }
        public int LastIndex { get { return FrameCount > 0 ? FrameCount - 1 : 0; } }
        public MeshFilter MeshFilter { get { m_MeshFilter = m_MeshFilter ?? GetComponent<MeshFilter>(); return m_MeshFilter; } }
        /// <summary>
        /// CurrentIndex over LastIndex, from 0 to 1.
        /// </summary>
        public float Progress { get { return LastIndex > 0 ? (float)CurrentIndex / LastIndex : 0.0f; } }
        public Renderer Renderer { get { m_Renderer = m_Renderer ?? GetComponent<Renderer>(); return m_Renderer; } }
        public MeshAnimationSource Source { get { m_Source = m_Source ?? GetComponent<MeshAnimationSource>(); return m_Source; } }
        public Transform Transform { get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; } }

        protected int FrameCount { get { return Animation && Animation.Frames != null ? Animation.Frames.Length : 0; } }
        protected int StartIndex { get { return m_Direction == MeshAnimatorDirection.Forward ? 0 : LastIndex; } }

        // Methods
        public void Forward() {
            m_Direction = MeshAnimatorDirection.Forward;
        }

        public void Reverse() {
            m_Direction = MeshAnimatorDirection.Reverse;
        }

        /// <summary>
        /// Shows the frame at index (clamped) and tells the observers, playing or not. The frame
        /// then stays for a full frame time.
        /// </summary>
        public void Jump(int index) {
            m_Elapsed = 0.0f;
            m_IsComplete = false;
            m_CurrentIndex = Mathf.Clamp(index, 0, LastIndex);
            ShowFrame();
            NotifyJump();
        }

        /// <summary>
        /// Starts or resumes playback from the current frame. A completed animator starts over,
        /// and so does a non-looping one in reverse on frame 0 (the frame callers pass by
        /// default), so that it plays the whole clip backward. Does nothing while playing.
        /// </summary>
        public void Play() {
            if (m_IsPlaying) {
                return;
            }

            // The restart's Jump comes before IsPlaying is set, so the first frame's audio plays
            // once, on the Play event.
            if (m_IsComplete || !m_IsLoop && m_Direction == MeshAnimatorDirection.Reverse && CurrentIndex == 0) {
                Jump(StartIndex);
            }

            m_IsComplete = false;
            m_IsPlaying = true;
            NotifyPlay();
        }

        /// <summary>
        /// Stops on the current frame; it stays shown. Does nothing while stopped.
        /// </summary>
        public void Stop() {
            if (!m_IsPlaying) {
                return;
            }

            m_IsPlaying = false;
            NotifyStop();
        }

        protected virtual void OnEnable() {
            ShowFrame();
            if (m_AutoPlay && m_IsStarted) {
                Play();
            }
        }

        protected virtual void Start() {
            m_IsStarted = true;
            if (m_AutoPlay) {
                Play();
            }
        }

        protected virtual void Update() {
            if (!m_IsPlaying || FrameCount == 0 || Animation.FramesPerSecond <= 0) {
                return;
            }

            float interval = 1.0f / Animation.FramesPerSecond;
            m_Elapsed += Time.deltaTime;

            // An observer may stop, jump or replay the animator from a step; Jump resets the time.
            while (m_IsPlaying && m_Elapsed + 0.0001f >= interval) {
                m_Elapsed -= interval;
                Step();
            }
        }

        protected void Step() {
            int next = CurrentIndex + (m_Direction == MeshAnimatorDirection.Forward ? 1 : -1);

            if (next < 0 || next > LastIndex) {
                if (!m_IsLoop) {
                    m_IsComplete = true;
                    m_IsPlaying = false;
                    NotifyStop();
                    return;
                }
                next = StartIndex;
            }

            m_CurrentIndex = next;
            ShowFrame();
            NotifyJump();
        }

        protected void ShowFrame() {
            if (FrameCount > 0 && MeshFilter) {
                MeshAnimationFrame frame = Animation.Frames[CurrentIndex];
                if (frame != null && frame.Mesh) {
                    MeshFilter.sharedMesh = frame.Mesh;
                }
            }
        }

        protected void NotifyJump() {
            foreach (IMeshAnimatorObserver observer in GetComponents<IMeshAnimatorObserver>()) {
                observer.OnMeshAnimatorJump(this);
            }
        }

        protected void NotifyPlay() {
            foreach (IMeshAnimatorObserver observer in GetComponents<IMeshAnimatorObserver>()) {
                observer.OnMeshAnimatorPlay(this);
            }
        }

        protected void NotifyStop() {
            foreach (IMeshAnimatorObserver observer in GetComponents<IMeshAnimatorObserver>()) {
                observer.OnMeshAnimatorStop(this);
            }
        }
    }
}
