/*
 * Computes world bounds enclosing this object's position and all child renderers on first read,
 * then caches them, so later movement is not reflected.
 */
using System;
using UnityEngine;

namespace Babies.Swing
{
  public class SwingGraphic : MonoBehaviour
  {
    [System.NonSerialized]
    private Bounds m_Bounds;

    [System.NonSerialized]
    private Transform m_Transform;

    public Bounds Bounds
    {
      get
      {
        // A zero size marks the bounds as not yet computed; if the result is still zero, they are
        // computed again on every read.
        if (this.m_Bounds.size == Vector3.zero)
        {
          this.m_Bounds = new Bounds(this.Transform.position, Vector3.zero);
          foreach (Renderer childRenderer in this.GetComponentsInChildren<Renderer>())
            this.m_Bounds.Encapsulate(childRenderer.bounds);
        }
        return this.m_Bounds;
      }
    }

    public Transform Transform
    {
      get
      {
        this.m_Transform = this.m_Transform ?? this.GetComponent<Transform>();
        return this.m_Transform;
      }
    }
  }
}
