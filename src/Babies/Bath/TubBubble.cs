using UnityEngine;
using TalveLio;

namespace Babies.Bath {

    /// <summary>
    /// A soap bubble taken from a pool. Each use it grows from nothing toward TargetScale, drifts by
    /// its velocity (per frame), which the air slows while the bubble rises, and pops back into its
    /// pool after LifeTime seconds.
    /// </summary>
    public class TubBubble : MonoBehaviour, IComponentPoolElement {

        [Header("Scale")]
        [Range(0.1f, 2f)] public float Scale;
        [Range(0f, 1f)] public float ScaleResponse;

        [Header("Motion")]
        [Range(0f, 0.2f)] public float Drag;
        [Range(0f, 0.01f)] public float Rise;

        [Header("Life")]
        [Range(0f, 10f)] public float Duration;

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
            // The z is kept, so the depth the bubble was given stays.
            set { Transform.position = (Vector3)value + Transform.position.z * Vector3.forward; }
        }

        public Vector2 Velocity { get; set; }
        public float TargetScale { get; set; }
        public float LifeTime { get; set; }

        protected IComponentPool Pool { get; private set; }

        private float Age { get; set; }
        private Transform m_Transform;

        public virtual void OnDepool(IComponentPool pool) {
            Pool = pool;
            Init();
        }

        public virtual void OnRepool(IComponentPool pool) {
            Pool = null;
        }

        protected virtual void Init() {
            TargetScale = Scale;
            LifeTime = Duration;
            Age = 0f;
            Velocity = Vector2.zero;
            Transform.localScale = Vector3.zero;
        }

        private void Update() {
            Velocity = (1f - Drag) * Velocity + Rise * Vector2.up;
            Position += Velocity;
            Transform.localScale = Vector3.Lerp(Transform.localScale, TargetScale * Vector3.one, ScaleResponse);

            Age += Time.deltaTime;
            if (Age > LifeTime && Pool != null) {
                Pool.Repool(this);
            }
        }
    }
}
