/*
 * Simulates an object hung from AttachmentPoint on a bungee. It is driven by calls to
 * UpdatePhysics. When untouched, each call adds gravity, a spring pull past RestingDistance and
 * damping, then moves by the velocity. When a touch holds it, the object trails the touch point,
 * clamped inside the viewport. Touch callbacks grab and release a single touch and report tap or
 * drag to the scene. After release, the peak velocity over about one second sets Motion, and the
 * Motion setter notifies the scene.
 */
namespace Babies.Swing
{
  using System;
  using System.Collections.Generic;

  using SagoTouch;

  using UnityEngine;

  using Utils;

  using Touch = SagoTouch.Touch;

public class Swing : MonoBehaviour, ITouchAreaObserver
{
  /// <summary>
  /// The fraction of velocity removed per step, applied after the spring pull.
  /// </summary>
  [SerializeField]
  [Range(0,0.1f)]
  public float
    BungeeDamping;

  [SerializeField]
  [Range(0,0.05f)]
  public float
    BungeeStrength;

  [Range(0, 0.1f)]
  public float
    Gravity;

  [SerializeField]
  [Range(1,5)]
  public float
    RestingDistance;

  [SerializeField]
  public Transform
    AttachmentPoint;

  protected Camera
    m_Camera;

  protected Transform
    m_CameraTransform;

  protected RollingValue<Vector2>
    m_History;

  protected SwingSceneController
    m_Scene;

  protected SwingMotion
    m_Motion;

  protected Transform
    m_Transform;

  public Camera
    Camera
  {
    get
    {
      // The main camera is looked up once and then kept.
      m_Camera=m_Camera ?? Camera.main;
      return m_Camera;
    }
  }

  public Transform
    CameraTransform
  {
    get
    {
      m_CameraTransform=m_CameraTransform ?? Camera.GetComponent<Transform>();
      return m_CameraTransform;
    }
  }

  public RollingValue<Vector2>
    History
  {
    get
    {
      var
        duration=1.0f;
      // The window is sized once, on first access, from the target frame rate. At 60 fps it holds
      // 60 velocities.
      var
        frames=Mathf.CeilToInt(duration*Application.targetFrameRate);
      m_History=m_History ?? new RollingValue<Vector2>(frames);
      return m_History;
    }
  }

  public Vector2
    GrabOffset { get; private set; }

  public bool
    IsDragging
  {
    get
    {
      return Touch!=null;
    }
  }

  public bool
    IsDraggingOrMoving
  {
    get
    {
      return IsDragging || IsMoving;
    }
  }

  public bool
    IsMoving
  {
    get
    {
      return Motion!=SwingMotion.Stop;
    }
  }

  public bool
    IsStopped
  {
    get
    {
      return Motion==SwingMotion.Stop;
    }
  }

  public SwingSceneController
    Scene
  {
    get
    {
      m_Scene=m_Scene ?? GetComponentInParent<SwingSceneController>();
      return m_Scene;
    }
  }

  public SwingMotion
    Motion
  {
    get
    {
      return m_Motion;
    }

    protected set
    {
      var
        precedent=m_Motion;
      var
        successor=value;
      m_Motion=value;

      // Notifications fire only when the new value ranks above the old one in the SwingMotion
      // order. Setting the same value each frame therefore never repeats a callback.
      if (precedent<successor)
      {
        switch (m_Motion)
        {
            case SwingMotion.Slow:
                Scene.OnSwingSlow();
                break;

            case SwingMotion.Stop:
                Scene.OnSwingStop();
                break;
        }
      }
    }
  }

  public float
    PotentialEnergy
  {
    get
    {
      // A zero world height gives 1 unit of play for flinging the object up and downward.
      var
        lower=AttachmentPoint.position.y-RestingDistance-1.0f;
      var
        height=Transform.position.y-lower;
      var
        gravity=Gravity*height;

      // A slack bungee, within RestingDistance, stores no energy.
      var
        distance=Mathf.Max(0,
          (AttachmentPoint.position-Transform.position).magnitude
          -RestingDistance);
      // With BungeeStrength 0.04 and a stretch of 2, the stored energy is 0.5 × 0.04 × 4 = 0.08.
      var
        bungee=0.5f*BungeeStrength*distance*distance;

      return gravity+bungee;
    }
  }

  public float
    PotentialEnergyNormalized
  {
    get
    {
      // Energy of 0.75 or more maps to 1.
      return Mathf.Clamp01(1.333f*PotentialEnergy);
    }
  }

  public Vector2
    SmoothedVelocity { get; protected set; }

  public float
    TotalEnergy
  {
    get
    {
      // Unit mass is assumed, and the velocity is a per-step displacement.
      var
        kinetic=0.5f*Velocity.sqrMagnitude;
      return PotentialEnergy+kinetic;
    }
  }

  public Touch
    Touch { get; private set; }

  public Transform
    Transform
  {
    get
    {
      if (!m_Transform)
      {
        m_Transform=GetComponent<Transform>();
      }

      return m_Transform;
    }
  }

  public Vector2
    Velocity { get; private set; }

  public bool
    WasDragged { get; protected set; }

  public bool
    WasDraggedOrTapped
  {
    get
    {
      return WasDragged || WasTapped;
    }
  }

  public bool
    WasTapped { get; protected set; }

  private void
    Start()
  {
    // Motion starts as Unknown, so the first classification is compared against Unknown.
    Motion=SwingMotion.Unknown;
    Velocity=Vector2.zero;
  }

  public void
    OnTouchDown(TouchArea touchArea, Touch touch)
  {
    Grab(touch);
  }

  public void
    OnTouchEnter(TouchArea touchArea, Touch touch)
  {
    Grab(touch);
  }

  public void
    OnTouchExit(TouchArea touchArea, Touch touch)
  {
  }

  public void
    OnTouchUp(TouchArea touchArea, Touch touch)
  {
    Release(touch);
  }

  public void
    OnTouchCancelled(TouchArea touchArea, Touch touch)
  {
    Release(touch);
  }

  private void
    Grab(Touch touch)
  {
    // Ignore if we're already grabbed.
    if (Touch==null)
    {
      Touch=touch;
      // The offset keeps the object from jumping so that its centre sits under the finger.
      GrabOffset=(Vector2)(Transform.position-Camera.ScreenToWorldPoint(touch.Position));
      WasDragged=false;
      WasTapped=false;
      Scene.OnSwingTouchBegan();
    }
  }

  private void
    Release(Touch touch)
  {
    // A release from a touch that is not the holder is ignored.
    if (Touch==touch)
    {
      if (touch.IsTap)
      {
        WasTapped=true;
        Scene.OnSwingTapEnded();
      }
      else
      {
        WasDragged=true;
        Scene.OnSwingDragEnded();
      }

      Touch=null;
    }
  }

  public void
    UpdatePhysics()
  {
    // No physics while grabbed.
    if (Touch==null)
    {
      ApplyGravity();
      ApplyBungee();
      ApplyVelocity();
    }
    else
    {
      // Bounds the drag position.
      //   A viewport is normalized to [0,1].
      var
        screen=new Bounds();
      // The viewport corners are projected at the object's depth from the camera, so the bounds
      // lie in the object's own plane.
      screen.SetMinMax(
        Camera.ViewportToWorldPoint(new Vector3(0, 0, Transform.position.z-CameraTransform.position.z)),
        Camera.ViewportToWorldPoint(new Vector3(1, 1, Transform.position.z-CameraTransform.position.z)));

      var
        padding=1.0f;
      var
        grabPosition=Camera.ScreenToWorldPoint(Touch.Position);
      // Clamping keeps the target one unit inside every screen edge.
      grabPosition.x=Mathf.Clamp(grabPosition.x, screen.min.x+padding, screen.max.x-padding);
      grabPosition.y=Mathf.Clamp(grabPosition.y, screen.min.y+padding, screen.max.y-padding);
      grabPosition.z=Transform.position.z;

      var
        lag=  0.25f; // Slow it down a bit for a delay feeling, as if the elastic band (that doesn't exist) were a bit rigid.
      var
        previousPosition=Transform.position;

      // Each call covers a quarter of the distance to the touch point, measured without the
      // offset. From 4 units away it moves 1 unit.
      Transform.position=Vector3.MoveTowards(Transform.position,
                                             grabPosition+(Vector3)GrabOffset,
                                             Vector3.Distance(Transform.position, grabPosition)*lag);

      // Recording the per-step displacement lets the drag speed carry into free motion on release.
      Velocity=(Vector2)(Transform.position-previousPosition);

      // Forgiving grabbing.
      GrabOffset=GrabOffset*0.95f;
    }

    if (Touch!=null)
    {
      // While the object is held, the window is emptied, so classification waits for a full window
      // after release.
      History.Clear();
      Motion=SwingMotion.Unknown;
    }
    else
    {
      History.Add(Velocity);

      if (History.Values.Count==History.Size)
      {
        var
          peak=GetMaxVelocity(History.Values);
        // Thresholds apply to the peak speed: above 0.2 is Fast, above 0.01 is Slow, otherwise
        // Stop. A peak of 0.05 gives Slow.
        if (peak.magnitude>0.2f)
        {
          Motion=SwingMotion.Fast;
        }
        else if (peak.magnitude>0.01f)
        {
          Motion=SwingMotion.Slow;
        }
        else
        {
          Motion=SwingMotion.Stop;
        }
      }
    }
  }

  private void
    ApplyGravity()
  {
    Velocity-=Gravity*Vector2.up;
  }

  private void
    ApplyBungee()
  {
    Vector2
      displacement=AttachmentPoint.position-Transform.position;
    var
      distance=Mathf.Max(0, displacement.magnitude-RestingDistance);
    // The pull toward the attachment point grows linearly with stretch and is zero while the
    // bungee is slack.
    Velocity+=BungeeStrength*distance*displacement.normalized;

    // Clamp01 keeps the factor in [0,1]. A damping of 0.05 keeps 95% of the velocity.
    Velocity*=Mathf.Clamp01(1.0f-BungeeDamping);
  }

  private void
    ApplyVelocity()
  {
    // Velocity is a per-call displacement that is not scaled by frame time, so motion speed
    // follows the call rate.
    Transform.position+=(Vector3)Velocity;
  }

  private Vector2
    GetAverageVelocity(List<Vector2> values)
  {
    Vector2
      average=Vector2.zero;

    for (int
      i=0;
      i<values.Count;
      ++i)
    {
      average+=values[i];
    }

    average/=values.Count;

    return average;
  }

  private Vector2
    GetMaxVelocity(List<Vector2> values)
  {
    Vector2
      max=Vector2.zero;

    for (int
      i=0;
      i<values.Count;
      ++i)
    {
      var
        velocity=values[i];
      // The first largest vector wins, and an empty list yields zero.
      if (velocity.magnitude>max.magnitude)
      {
        max=velocity;
      }
    }

    return max;
  }
}
}
