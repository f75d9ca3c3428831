using UnityEngine;
using TalveLio;

namespace Babies.Bath {

    /// <summary>
    /// A drop of water taken from a pool. Each use starts at rest at its configured Scale; every
    /// frame gravity pulls it, it moves by its velocity (per frame), its scale is applied, and it
    /// goes back to its pool once it falls below Floor.
    /// </summary>
    public class TubSplashParticle : MonoBehaviour, IComponentPoolElement {

        [Header("Scale")]
        [Range(0f, 2f)] public float Scale;

        [Header("Motion")]
        [Range(0f, 0.01f)] public float Gravity;
        [Range(-5f, 0f)] public float Floor;

        public Transform Transform {
            get {
                if (!m_Transform) {
                    m_Transform = GetComponent<Transform>();
                }
                return m_Transform;
            }
        }

        public Vector2 Position {
            get { return Transform.position; }
            set { Transform.position = (Vector3)value + Transform.position.z * Vector3.forward; }
        }

        public Vector2 Velocity { get; set; }
        public float BaseScale { get; set; }

        protected IComponentPool Pool { get; private set; }

        private Transform m_Transform;

        public void OnDepool(IComponentPool pool) {
            Pool = pool;
            Init();
        }

        public void OnRepool(IComponentPool pool) {}

        public void ApplyScale() {
            Transform.localScale = BaseScale * Vector3.one;
        }

        /// <summary>
        /// BaseScale comes back from Scale on every use, whatever the last use left in it.
        /// </summary>
        protected virtual void Init() {
            BaseScale = Scale;
            Velocity = Vector2.zero;
            ApplyScale();
        }

        protected virtual void UpdateScale() {
            ApplyScale();
        }

        protected virtual void UpdateRepool() {
            if (Position.y < Floor) {
                Pool.Repool(this);
            }
        }

        private void Update() {
            Velocity -= Gravity * Vector2.up;
            Position += Velocity;
            UpdateScale();
            UpdateRepool();
        }
    }
}
