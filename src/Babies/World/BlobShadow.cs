using System;

using UnityEngine;


namespace Babies.World
{
    /// <summary>
    /// Synchronizes the scale and opacity of a blob shadow quad to the position of a baby.
    /// </summary>
    public class BlobShadow : MonoBehaviour
    {
        /// <summary>
        /// Gets the associated baby character.
        /// </summary>
        public virtual WorldBaby Baby
        {
            get
            {
                // Found once in the parents and then cached. LateUpdate dereferences it every
                // frame, so the shadow has to sit under a WorldBaby.
                this.m_Baby = this.m_Baby ?? this.GetComponentInParent<WorldBaby>();
                return this.m_Baby;
            }
        }


        /// <summary>
        /// Gets the offset from the baby's floor value.
        /// </summary>
        public virtual float FloorOffset
        {
            get { return this.m_FloorOffset; }
        }

        /// <summary>
        /// Gets the material.
        /// </summary>
        public virtual Material Material
        {
            // Unity's material property gives this renderer its own material instance, so the
            // alpha written below changes only this shadow.
            get { return this.Renderer.material; }
        }

        /// <summary>
        /// Gets the mesh renderer component.
        /// </summary>
        public virtual MeshRenderer Renderer
        {
            get
            {
                this.m_Renderer = this.m_Renderer ?? this.GetComponentInChildren<MeshRenderer>();
                return this.m_Renderer;
            }
        }


        /// <summary>
        /// Gets the transform component.
        /// </summary>
        public virtual Transform Transform
        {
            get
            {
                this.m_Transform = this.m_Transform ?? this.GetComponent<Transform>();
                return this.m_Transform;
            }
        }

        /// <summary>
        /// Gets the scaling factor for the shadow along the x or width axis.
        /// </summary>
        public virtual float WidthScale
        {
            get { return this.m_WidthScale; }
        }


        /// <summary>
        /// Resets this instance.
        /// </summary>
        public virtual void Reset()
        {
            this.m_FloorOffset = 0.0f;
            this.m_WidthScale = 1.0f;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected virtual void Start()
        {
            // Only y and z of the starting scale are used later; x is rebuilt from the baby's
            // bounds every frame.
            this.InitialScale = this.Transform.localScale;
        }


        /// <summary>
        /// Updates this instance to match the target baby.
        /// </summary>
        protected virtual void LateUpdate()
        {
            // Cancels any rotation inherited from the baby so the quad stays flat under it.
            this.Transform.rotation = Quaternion.identity;

            var bounds = this.Baby.Mux.Animator.Bounds;
            // x follows the animator bounds rather than the baby transform; z keeps the shadow's
            // own depth.
            this.Transform.position = new Vector3(bounds.center.x, this.Baby.FloorY + this.FloorOffset, this.Transform.position.z);

            var height = this.Baby.Transform.position.y - this.Baby.FloorY;
            // A height of 0 to 3 above the floor maps t from 0 to 1; anything higher is clamped to
            // 1.
            var t = Mathf.InverseLerp(0.0f, 3.0f, height);
            if (this.Baby.State == WorldBaby.WorldBabyState.Carrying)
            {
                // A carried baby always gets at least the half-height shadow.
                t = Mathf.Max(t, 0.5f);
            }

            var width = bounds.size.x * this.WidthScale;
            // Example: t 0.5 gives a factor of 0.63, while t 0 shrinks the shadow to 0.01 of its
            // full size.
            var factor = Mathf.Lerp(0.01f, 1.25f, t);
            this.Transform.localScale = factor * new Vector3(width, this.InitialScale.y, this.InitialScale.z);

            // Fades as the baby rises: t 0 gives alpha 0.25, t 0.5 gives 0.15 and t 1 gives 0.05.
            var opacity = Mathf.Lerp(0.05f, 0.25f, 1.0f - t);
            var color = this.Material.color;
            color.a = opacity;
            this.Material.color = color;
        }


        /// <summary>
        /// Gets or sets the initial scale.
        /// </summary>
        protected Vector3 InitialScale { get; set; }


        /// <summary>
        /// The offset from the floor position of the baby.
        /// </summary>
        [SerializeField]
        protected float m_FloorOffset = 0.0f;

        /// <summary>
        /// The associated baby character.
        /// </summary>
        [NonSerialized]
        protected WorldBaby m_Baby;

        /// <summary>
        /// The mesh renderer component.
        /// </summary>
        [NonSerialized]
        protected MeshRenderer m_Renderer;

        /// <summary>
        /// The transform component.
        /// </summary>
        [NonSerialized]
        protected Transform m_Transform;

        /// <summary>
        /// The scaling factor for the shadow along the x or width axis.
        /// </summary>
        [SerializeField]
        protected float m_WidthScale = 1.0f;
    }
}
