/*
 * Moves a transform horizontally so that a wrapped scroll value is applied relative to the
 * camera's centre x. Setting Scroll wraps the value over Width, then repositions only if the value
 * changed. The camera's world rect is computed from its viewport corners on first use and kept
 * afterwards.
 */
namespace Babies.PuppetWorld
{
  using TalveLio;

  using UnityEngine;

public class BaseScroll : MonoBehaviour
{
  [SerializeField]
  public Camera
    Camera;

  private Rect
    m_CameraRect;

  private float
    m_Scroll;

  private Transform
    m_Transform;

  public Rect
    CameraRect
  {
    get
    {
      // A zero-size rect marks the value as not yet computed. After the first computation, camera
      // movement is no longer picked up.
      m_CameraRect=m_CameraRect.size.sqrMagnitude>0.0f?m_CameraRect:CalculateCameraRect();
      return m_CameraRect;
    }
  }

  public float
    Scroll
  {
    get
    {
      return m_Scroll;
    }

    set
    {
      value=ClampedScroll(value, Width);

      // An unchanged value skips ApplyScroll, so a subclass that needs its first placement calls
      // ApplyScroll itself.
      if (m_Scroll!=value)
      {
        m_Scroll=value;
        ApplyScroll();
      }
    }
  }

  public Transform
    Transform
  {
    get
    {
      m_Transform = m_Transform ?? GetComponent<Transform>();
      return m_Transform;
    }
  }

  public virtual float
    Width { get; set; }

  public static float
    ClampedScroll(float value, float width)
  {
    return MathUtil.WrappedPeriodic(value, width, -0.5f*width);
  }

  protected virtual void
    ApplyScroll()
  {
    var
      position=Transform.position;
    // The scroll is an offset from the camera centre, so a scroll of 0 puts the transform's origin
    // at the centre.
    position.x=CameraRect.center.x+Scroll;
    Transform.position=position;
  }

  protected float
    ScreenPointToScroll(Vector2 screenPoint)
  {
    var
      worldPoint=(Vector2)Camera.ScreenToWorldPoint(screenPoint);
    return WorldPointToScroll(worldPoint);
  }

  protected float
    WorldPointToScroll(Vector2 worldPoint)
  {
    var
      localPoint=(Vector2)Transform.InverseTransformPoint(worldPoint);
    // The x value is negated so that applying the result brings the point to the camera centre.
    // With an unscaled transform, a point 3 units right of the origin gives a scroll of −3, which
    // moves it to the centre.
    return ClampedScroll(-localPoint.x, Width);
  }

  private Rect
    CalculateCameraRect()
  {
    Vector2
      min=(Vector2)Camera.ViewportToWorldPoint(Vector2.zero),
      max=(Vector2)Camera.ViewportToWorldPoint(Vector2.one);

    return new Rect()
           {
             min=min,
             max=max
           };
  }
}
}
