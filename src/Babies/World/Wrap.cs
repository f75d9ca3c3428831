/*
 * Gives an object in a horizontally wrapping world two positions: a logical Position and a
 * DisplayPosition where it is drawn. The two are offset by whole world widths. While enabled, the
 * object registers with the scene's WrapController, which sets DisplayPosition to the copy nearest
 * the camera. Setting Position moves the object while keeping that offset, and Awake seeds both
 * positions from the transform.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Babies.World
{
    public class Wrap : MonoBehaviour
    {
        [SerializeField]
        protected bool m_UseZ;

        [System.NonSerialized]
        Vector3 m_DisplayPosition;

        [System.NonSerialized]
        WorldSceneController m_Scene;

        [System.NonSerialized]
        Vector3 m_Position;

        [System.NonSerialized]
        Transform m_Transform;

        //
        // Accessor
        //
        public Vector3 DisplayPosition
        {
            get { return m_DisplayPosition; }
            set
            {
                if (m_DisplayPosition != value)
                {
                    m_DisplayPosition = value;
                    Transform.position = m_DisplayPosition;
                }
            }
        }

        public WorldSceneController Scene
        {
            // The parent lookup is cached, but a null result is searched for again on the next
            // access.
            get { m_Scene = m_Scene ?? GetComponentInParent<WorldSceneController>(); return m_Scene; }
        }
        public Vector3 Position
        {
            get { return m_Position; }
            set
            {
                // For example, with Position x 2 and DisplayPosition x 22, setting Position x 3
                // moves the transform to x 23.
                if (m_Position != value)
                {
                    // preserve the display position's offset from position
                    m_DisplayPosition = value + (m_DisplayPosition - m_Position);

                    m_Position = value;
                    Transform.position = m_DisplayPosition;
                }
            }
        }

        public bool UseZ { get { return m_UseZ; } }


        public Transform Transform
        {
            get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; }
        }

        //
        // Core
        //
        public virtual void RefreshPosition()
        {
            // Drops any wrap offset: both positions take the transform's current position.
            m_DisplayPosition = Transform.position;
            m_Position = Transform.position;
        }


        //
        // MonoBehaviour
        //
        protected virtual void Awake()
        {
            RefreshPosition();
        }

        protected virtual void OnEnable()
        {
            if (Scene && Scene.WrapController)
            {
                Scene.WrapController.Add(this);
            }
        }

        protected virtual void OnDisable()
        {
            if (Scene && Scene.WrapController)
            {
                Scene.WrapController.Remove(this);
            }
        }
    }
}
