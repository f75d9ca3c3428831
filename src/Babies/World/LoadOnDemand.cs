using System;
using System.Collections;

using UnityEngine;

using TalveLio;


namespace Babies.World
{
    /// <summary>
    /// Loads a specified visual resource when visible and unloads when not visible.
    /// </summary>
    [RequireComponent(typeof(MeshRenderer))]
    public class LoadOnDemand : MonoBehaviour
    {
        #region Public Interface


        /// <summary>
        /// Gets the sibling that is disabled while the resource is loaded and instantiated.
        /// </summary>
        public virtual GameObject Placeholder
        {
            get
            {
                return this.m_Placeholder;
            }
        }


        /// <summary>
        /// Gets the mesh renderer component.
        /// </summary>
        public virtual MeshRenderer Renderer
        {
            get
            {
                // The visibility callbacks below come from this MeshRenderer, which is why the
                // component requires one.
                this.m_Renderer = this.m_Renderer ?? this.GetComponent<MeshRenderer>();
                return this.m_Renderer;
            }
        }


        /// <summary>
        /// Gets the resource prefab path relative to the Resources folder to instantiate when visible.
        /// </summary>
        public virtual ResourceReference ResourcePrefab
        {
            get
            {
                return this.m_ResourcePrefab;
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
        /// Resets this instance to default state.
        /// </summary>
        public virtual void Reset()
        {
        }


        #endregion


        #region Extended by Subclasses


        /// <summary>
        /// Handles when the renderer component enters a visible state.
        /// </summary>
        protected virtual void OnBecameVisible()
        {
            // At most one load runs at a time; becoming visible again while loading does nothing.
            if (!this.IsLoading)
            {
                this.IsLoading = true;
                this.StartCoroutine(this.LoadAsync());
            }
        }

        /// <summary>
        /// Handles when the renderer component enters a non-visible state.
        /// </summary>
        protected virtual void OnBecameInvisible()
        {
            // While a load is running, the unload is left to the end of LoadAsync, which checks
            // visibility again.
            if (!this.IsLoading)
            {
                this.Unload();
            }
        }


        #endregion


        #region Private Interface


        /// <summary>
        /// Gets or sets a value indicating whether this instance is loading.
        /// </summary>
        protected bool IsLoading { get; set; }

        /// <summary>
        /// Gets or sets the loaded resource prefab GameObject.
        /// </summary>
        protected GameObject LoadedResourcePrefab { get; set; }

        /// <summary>
        /// Gets or sets the prefab that has been instantiated.
        /// </summary>
        protected GameObject InstantiatedPrefab { get; set; }


        /// <summary>
        /// Asynchronously loads the specified image resource.
        /// </summary>
        /// <returns>
        /// Iterator that SHOULD execute asynchronously.
        /// </returns>
        protected IEnumerator LoadAsync()
        {
            // Attempts to load the resource prefab.
            if (this.LoadedResourcePrefab == null)
            {
                // Loaded only when no prefab is held from an earlier load.
                var req = Resources.LoadAsync(this.ResourcePrefab.ResourcePath, typeof(GameObject));
                yield return req;
                // A missing or non-GameObject resource leaves the prefab null, so nothing is
                // instantiated and the placeholder stays on.
                if (req.asset)
                {
                    this.LoadedResourcePrefab = req.asset as GameObject;
                }
            }

            // Attempts to instantiate the prefab and turn off the visual marker.
            if (this.Renderer.isVisible)
            {
                if (this.LoadedResourcePrefab)
                {
                    if (this.Placeholder)
                    {
                        this.Placeholder.SetActive(false);
                    }

                    // Only one instance exists at a time.
                    if (this.InstantiatedPrefab == null)
                    {
                        // Placed at the parent's position and rotation, not this object's, and
                        // then parented to it.
                        this.InstantiatedPrefab = Instantiate(this.LoadedResourcePrefab, this.Transform.parent.position, this.Transform.parent.rotation);
                        this.InstantiatedPrefab.transform.parent = this.Transform.parent; // So it might be affected by a parent backdrop's animation.
                    }
                }
            }
            else
            {
                // The renderer left the view while the load was waiting, and OnBecameInvisible
                // skipped its unload then, so it happens here. Renderer.isVisible counts any
                // camera, including the editor scene view.
                this.Unload();
            }

            // Out of context.
            this.IsLoading = false;
        }

        /// <summary>
        /// Turns on the visual marker and destroys the prefab instance when not visible.
        /// </summary>
        protected void Unload()
        {
            if (this.InstantiatedPrefab)
            {
                // Destroy takes effect at the end of the frame; the reference is cleared now so
                // the next load instantiates a fresh copy.
                GameObject.Destroy(this.InstantiatedPrefab);
                this.InstantiatedPrefab = null;
            }

            if (this.Placeholder)
            {
                this.Placeholder.SetActive(true);
            }

            // Dropping the prefab reference means the next visibility loads it from Resources
            // again.
            this.LoadedResourcePrefab = null;
        }


        #endregion


        /// <summary>
        /// The sibling that is disabled while the resource is loaded and instantiated.
        /// </summary>
        [SerializeField, Tooltip("A sibling that will be disabled when the resource is loaded and instantiated")]
        protected GameObject m_Placeholder;


        /// <summary>
        /// The resource prefab path relative to the Resources folder to instantiate when visible.
        /// </summary>
        [SerializeField, ResourceReferenceType(typeof(GameObject))]
        protected ResourceReference m_ResourcePrefab;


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
    }
}
