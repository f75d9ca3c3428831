/*
 * Moves a draggable bath object with per-frame physics and reports its changes to the
 * IBathItemObserver found among its parents. A touch grabs it and each frame pulls it toward that
 * finger; once released it falls, and below the tub surface it is slowed and lifted. Velocity is a
 * displacement per frame, applied once in ApplyVelocity, where surface crossings go to the Tub and
 * the observer. Update's order matters: drag replaces the velocity before gravity and foam adjust
 * it.
 */
using SagoTouch;
using UnityEngine;
using Touch = SagoTouch.Touch;

namespace Babies.Bath
{
  ////////////////////////////////////////////////////////////////////////////////////////////////

  public class BathItem : MonoBehaviour, ITouchAreaObserver
  {
    [Header("Motion")]
    [SerializeField][Range(0f, 1f)] public float DragResponse;
    [SerializeField][Range(0f, 0.01f)] public float Gravity;
    [SerializeField][Range(0f, 0.05f)] public float Buoyancy;
    [SerializeField][Range(0f, 0.2f)] public float Resistance;

    [Header("Bubbles")]
    [SerializeField] public bool IsBubbleEnabled = false;
    [SerializeField][Range(0.1f, 1f)] public float BubbleSpacing;
    [SerializeField][Range(0.5f, 2f)] public float BubbleScale;
    [SerializeField][Range(0f, 1f)] public float BubbleVelocityTransfer;

    public Vector2 Bottom => BottomMarker.Position;
    public Bounds Bounds => TouchArea.Bounds;
    public Camera Camera => TouchArea.Camera;

    public Bounds CameraBounds
    {
      get
      {
        // Worked out from the camera's viewport on first use and kept afterward.
        if (m_CameraBounds.size == Vector3.zero)
        {
          Vector2 min = Camera.ViewportToWorldPoint(Vector2.zero);
          Vector2 max = Camera.ViewportToWorldPoint(Vector2.one);
          m_CameraBounds.SetMinMax(min, max);
        }

        return m_CameraBounds;
      }
    }

    public bool IsGrabbed => Touch != null;

    /// <summary>
    /// Only the pivot's x is tested, so an item partly off screen can still count as inside.
    /// </summary>
    public bool IsWithinCameraWidth => Position.x > CameraBounds.min.x && Position.x < CameraBounds.max.x;

    public Vector2 Position
    {
      get => Transform.position;
      // Keeps the transform's current z while moving in 2D.
      set => Transform.position = (Vector3)value + Transform.position.z * Vector3.forward;
    }

    public TouchArea TouchArea
    {
      get
      {
        if (!m_TouchArea)
        {
          m_TouchArea = GetComponent<TouchArea>();
        }
        return m_TouchArea;
      }
    }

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

    public Vector2 Velocity { get; set; } = Vector2.zero;

    ////////////////////////////////////////////////////////////////////////////////////////////////

    protected BathItemBottomMarker BottomMarker
    {
      get
      {
        if (!m_BottomMarker)
        {
          m_BottomMarker = GetComponentInChildren<BathItemBottomMarker>();
        }
        return m_BottomMarker;
      }
    }

    protected float DistanceMovedSinceBubble { get; set; } = 0f;

    protected bool IsBelowSurface => Tub.IsBelowSurface(Bottom);
    protected bool IsBelowCameraBottom => Bounds.max.y < CameraBounds.min.y;

    protected Vector2 GrabPoint => Transform.TransformPoint(LocalGrabPoint);
    protected Vector2 LocalGrabPoint { get; set; }

    protected IBathItemObserver Observer
    {
      get
      {
        m_Observer ??= GetComponentInParent<IBathItemObserver>();
        return m_Observer;
      }
    }

    protected Touch Touch { get; set; }

    protected Tub Tub
    {
      get
      {
        if (!m_Tub)
        {
          m_Tub = FindObjectOfType<Tub>();
        }
        return m_Tub;
      }
    }

    protected virtual void Update()
    {
      UpdateDrag();
      ApplyGravity();
      ApplyFoamForces();
      ApplyVelocity();
      UpdateCreateBubbles();
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    public void OnTouchDown(TouchArea touchArea, Touch touch)
    {
      Grab(touch);
    }

    /// <summary>
    /// Entering also grabs, so sliding a finger onto the item picks it up.
    /// </summary>
    public void OnTouchEnter(TouchArea touchArea, Touch touch)
    {
      Grab(touch);
    }

    public void OnTouchExit(TouchArea touchArea, Touch touch)
    {
    }

    public void OnTouchUp(TouchArea touchArea, Touch touch)
    {
      Release(touch);
    }

    public void OnTouchCancelled(TouchArea touchArea, Touch touch)
    {
      Release(touch);
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    protected virtual void Grab(Touch touch)
    {
      // Only the first touch grabs; later touches are ignored until release.
      if (!IsGrabbed)
      {
        // Stored in local space so the same spot on the item stays under the finger even as the
        // item moves or rotates.
        LocalGrabPoint = Transform.InverseTransformPoint(WorldPointForTouch(touch));
        Touch = touch;
        Observer.OnGrabItem(this);
      }
    }

    protected virtual void Release(Touch touch)
    {
      // Only the touch that grabbed the item can release it.
      if (IsGrabbed && (Touch == touch))
      {
        Touch = null;
        Observer.OnReleaseItem(this);
      }
    }

    protected void UpdateDrag()
    {
      if (IsGrabbed)
      {
        Vector2 touchToGrabDiff = WorldPointForTouch(Touch) - GrabPoint;
        // Velocity is replaced, not added to: with DragResponse 0.5 and the finger 2 units from
        // the grab point, the item moves 1 unit this frame, closing half the gap.
        Velocity = DragResponse * touchToGrabDiff;
        Observer.OnDragItem(this);
      }
    }

    protected void ApplyFoamForces()
    {
      if (IsBelowSurface)
      {
        // Example: Resistance 0.1 turns a speed of 0.2 into 0.18 each frame under the surface.
        Velocity *= Mathf.Clamp01(1f - Resistance); // Slow down.

        if (IsWithinCameraWidth)
        {
          Vector2 bottom = Bottom;
          // Lift grows with the bottom marker's depth: Buoyancy 0.02 at depth 0.5 adds 0.01 upward
          // per frame. Items outside the camera width get no lift and sink.
          float depth = Tub.SurfaceAt(bottom.x) - bottom.y;
          Velocity += Buoyancy * depth * Vector2.up;
        }
      }
    }

    protected void ApplyGravity()
    {
      if (!IsGrabbed)
      {
        Velocity -= Gravity * Vector2.up;
      }
    }

    protected void ApplyVelocity()
    {
      // Sampling before and after the move makes enter and exit fire only on the frame the bottom
      // marker crosses the surface.
      bool wasBelowSurface = IsBelowSurface;

      Position += Velocity;

      bool isBelowSurface = IsBelowSurface;

      if (!wasBelowSurface && isBelowSurface)
      {
        Tub.OnItemEnter(this);
        Observer.OnItemEnterTub(this, Tub);
      }
      else if (wasBelowSurface && !isBelowSurface)
      {
        Tub.OnItemExit(this);
        Observer.OnItemExitTub(this, Tub);
      }

      // Discarded once its top is below the screen and its center lies past either side.
      if (IsBelowCameraBottom && !IsWithinCameraWidth)
      {
        Observer.OnDiscardItem(this);
      }
    }

    protected virtual void UpdateCreateBubbles()
    {
      if (IsBubbleEnabled && IsGrabbed)
      {
        DistanceMovedSinceBubble += Velocity.magnitude;

        // The counter resets only when a bubble is actually created, so a refused bubble is
        // retried next frame.
        if (DistanceMovedSinceBubble > BubbleSpacing)
        {
          CreateBubble();
        }
      }
    }

    protected void CreateBubble()
    {
      TubBubble bubble = Tub.BubbleController.CreateBubble(BubbleSpawnPoint(), BubbleVelocityTransfer * Velocity);
      if (bubble)
      {
        bubble.TargetScale *= BubbleScale;
        DistanceMovedSinceBubble = 0f;
      }
    }

    protected virtual Vector2 BubbleSpawnPoint()
    {
      return Position;
    }

    protected Vector2 WorldPointForTouch(Touch touch)
    {
      return TouchArea.Camera.ScreenToWorldPoint(touch.Position);
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private BathItemBottomMarker m_BottomMarker;
    private Bounds m_CameraBounds;
    private IBathItemObserver m_Observer;
    private TouchArea m_TouchArea;
    private Transform m_Transform;
    private Tub m_Tub;
  }
}
