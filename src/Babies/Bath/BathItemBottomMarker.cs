/*
 * Gives the world position of a child marker that BathItem uses as its bottom point for surface
 * tests, caching the Transform after first lookup.
 */
using UnityEngine;

namespace Babies.Bath
{
  ////////////////////////////////////////////////////////////////////////////////////////////////

  public class BathItemBottomMarker : MonoBehaviour
  {
    public Vector2 Position => Transform.position;
    public Transform Transform
    {
      get
      {
        if (!m_Transform)
        {
          m_Transform = GetComponent<Transform>();
        }
        return m_Transform;
      }
    }

    private Transform m_Transform;
  }
}
