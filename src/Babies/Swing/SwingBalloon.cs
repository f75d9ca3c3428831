/*
 * Runs one balloon that floats up from the fence, plays a hit animation when touched or when a 2D
 * trigger contact reaches it high enough, and then respawns with the next colour. Start hooks a
 * stop callback onto the hit animator and calls Respawn. Respawn resets the position, cycles the
 * colour and starts UpdateAsync. UpdateAsync waits a random delay, switches to Idle and raises the
 * balloon until it is off screen, then respawns it. A touch or a trigger contact stops that
 * coroutine and switches to Hit, and the hit animation's completion triggers the next Respawn. The
 * State field decides which of these events have any effect.
 */
using BabyPuppet;
using MelvoRo;
using SagoTouch;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Babies.Swing
{
  public class SwingBalloon : MonoBehaviour, ISingleTouchObserver
  {
    /// <summary>
    /// Range in seconds for the random respawn delay, passed to Random.Range after Start, after a
    /// hit finishes and after an unhit flight ends.
    /// </summary>
    private const float MinDelay = 2f;
    private const float MaxDelay = 6f;

    [System.NonSerialized]
    protected UnityEngine.Camera m_Camera;

    [SerializeField]
    protected SwingBalloonColor[] m_Colors;

    [System.NonSerialized]
    protected MeshAnimatorMultiplexer m_Mux;

    [System.NonSerialized]
    protected SwingSceneController m_Scene;

    [System.NonSerialized]
    protected Transform m_Shape;

    [System.NonSerialized]
    protected SwingBalloonState m_State;

    [System.NonSerialized]
    protected Transform m_Transform;

    public UnityEngine.Camera Camera
    {
      get
      {
        this.m_Camera = this.m_Camera ?? CameraUtils.FindRootCamera(this.Transform);
        return this.m_Camera;
      }
    }

    /// <summary>
    /// Index into Colors. Respawn increments it before use, so with three colours the first flight
    /// uses index 1, then 2, then wraps to 0.
    /// </summary>
    public int Color { get; protected set; }

    public SwingBalloonColor[] Colors
    {
      get
      {
        return this.m_Colors;
      }
      protected set
      {
        this.m_Colors = value;
      }
    }

    public Bounds FenceBounds
    {
      get
      {
        return this.Scene.Fence.Bounds;
      }
    }

    public MeshAnimator HitAnimator
    {
      get
      {
        return this.Mux.GetAnimator("Hit");
      }
    }

    public MeshAnimator IdleAnimator
    {
      get
      {
        return this.Mux.GetAnimator("Idle");
      }
    }

    public MeshAnimatorMultiplexer Mux
    {
      get
      {
        this.m_Mux = this.m_Mux ?? this.GetComponentInChildren<MeshAnimatorMultiplexer>();
        return this.m_Mux;
      }
    }

    public SwingSceneController Scene
    {
      get
      {
        this.m_Scene = this.m_Scene ?? this.GetComponentInParent<SwingSceneController>();
        return this.m_Scene;
      }
    }

    public Transform Shape
    {
      get
      {
        this.m_Shape = this.m_Shape ?? this.Transform.Find("Shape");
        return this.m_Shape;
      }
    }

    public SwingBalloonState State
    {
      get
      {
        return this.m_State;
      }
      protected set
      {
        this.m_State = value;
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

    public Bounds WorldBounds
    {
      get
      {
        return this.Scene.Background.Bounds;
      }
    }

    private void OnDisable()
    {
      if (TouchDispatcher.Instance != null)
        TouchDispatcher.Instance.Remove(this);
    }

    private void OnEnable()
    {
      if (TouchDispatcher.Instance != null)
        TouchDispatcher.Instance.Add(this, 0, true);
    }

    private void OnHitAnimatorStop(MeshAnimator animator)
    {
      // Acts only when the animator stopped because it completed while the balloon is still in
      // Hit, so other stops do not respawn it.
      if (this.State != SwingBalloonState.Hit || !animator.IsComplete)
        return;
      this.Respawn(UnityEngine.Random.Range(MinDelay, MaxDelay));
    }

    private void OnTriggerEnter2D(UnityEngine.Collider2D collider)
    {
      // A trigger contact counts only while the balloon is Idle, its idle animator is visible and
      // its origin is above the top of the fence bounds, so contacts during the respawn wait or
      // low on the fence are ignored.
      if (this.State != SwingBalloonState.Idle || !this.IdleAnimator.IsVisible || !(this.Transform.position.y > this.FenceBounds.max.y))
        return;
      this.Mux.Play(this.HitAnimator);
      this.State = SwingBalloonState.Hit;
      // Ends UpdateAsync so the flight cannot call Respawn; from here the hit animator's
      // completion drives the respawn.
      this.StopAllCoroutines();
    }

    private void Respawn(float delay)
    {
      this.Mux.Play(null);
      // Respawn state makes both the touch and trigger handlers ignore the balloon until
      // UpdateAsync sets Idle after the delay.
      this.State = SwingBalloonState.Respawn;
      this.Shape.localPosition = Vector3.zero;
      Vector3 position = this.Transform.position;
      // Picks x within a quarter of the fence's half-width on either side of its centre. For
      // example, a fence centred at 0 and 8 wide (extents 4) gives x between -1 and 1.
      position.x = this.FenceBounds.center.x + Mathf.Lerp(this.FenceBounds.extents.x * -0.25f, this.FenceBounds.extents.x * 0.25f, UnityEngine.Random.value);
      position.y = this.FenceBounds.center.y;
      position.z = 0.56f;
      this.Transform.position = position;
      this.Color++;
      // Wraps past the last colour to 0, so a single-colour array stays at index 0.
      this.Color = this.Color >= this.Colors.Length ? 0 : this.Color;
      // Swaps both animation sources to the new colour's clips before the balloon is shown again.
      this.IdleAnimator.GetComponent<MeshAnimationSource>().Animation = this.Colors[this.Color].Idle;
      this.HitAnimator.GetComponent<MeshAnimationSource>().Animation = this.Colors[this.Color].Hit;
      // Clears any running flight so only one UpdateAsync moves the balloon.
      this.StopAllCoroutines();
      this.StartCoroutine(this.UpdateAsync(delay));
    }

    private void Start()
    {
      // The observer is added at runtime so that hit completion calls OnHitAnimatorStop.
      this.HitAnimator.gameObject.AddComponent<MeshAnimatorObserver>().StopDelegate = this.OnHitAnimatorStop;
      this.Respawn(UnityEngine.Random.Range(MinDelay, MaxDelay));
    }

    private IEnumerator UpdateAsync(float delay)
    {
      yield return new WaitForSeconds(delay);
      this.Mux.Play(this.IdleAnimator);
      this.State = SwingBalloonState.Idle;
      // Start and end keep the x chosen by Respawn; only y is interpolated, from the fence centre
      // upward.
      Vector3 startPosition = this.Transform.position;
      startPosition.y = this.FenceBounds.center.y;
      Vector3 endPosition = this.Transform.position;
      // The end lies one balloon height above the world top, so the balloon is fully off screen
      // before respawning.
      endPosition.y = this.WorldBounds.max.y + this.IdleAnimator.Bounds.size.y;
      // One random value sets both duration and sway. Speed 0 gives 20 s at frequency 1, and speed
      // 0.5 gives 15 s at 1.5, so faster rises also sway faster.
      float speed = UnityEngine.Random.value;
      float duration = Mathf.Lerp(20f, 10f, speed);
      float elapsed = 0.0f;
      float frequency = Mathf.Lerp(1f, 2f, speed);
      while (elapsed < duration)
      {
        elapsed += Time.deltaTime;
        float t = Mathf.Clamp(elapsed / duration, 0.0f, 1f);
        // The Shape child sways with a tilt of up to 15 degrees and a side offset of up to 0.5, a
        // quarter cycle apart, while the root moves linearly.
        this.Shape.localEulerAngles = Vector3.back * Mathf.Cos(elapsed * frequency) * 15f;
        this.Shape.localPosition = Vector3.right * Mathf.Sin(elapsed * frequency) * 0.5f;
        this.Transform.position = Vector3.Lerp(startPosition, endPosition, t);
        yield return null;
      }
      // Reaching the top without a hit also respawns the balloon.
      this.Respawn(UnityEngine.Random.Range(MinDelay, MaxDelay));
    }

    public bool OnTouchBegan(SagoTouch.Touch touch)
    {
      // Hits only while Idle and visible, when the touch point mapped into world space lies inside
      // this object's Collider2D. It returns true only when it switches to Hit.
      if (this.State != SwingBalloonState.Idle || !this.IdleAnimator.IsVisible || !this.GetComponent<Collider2D>().OverlapPoint(CameraUtils.TouchToWorldPoint(touch, this.Transform, this.Camera)))
        return false;
      this.Mux.Play(this.HitAnimator);
      this.State = SwingBalloonState.Hit;
      this.StopAllCoroutines();
      return true;
    }

    /// <summary>
    /// No handling; only OnTouchBegan acts on touches.
    /// </summary>
    public void OnTouchMoved(SagoTouch.Touch touch)
    {
    }

    public void OnTouchEnded(SagoTouch.Touch touch)
    {
    }

    public void OnTouchCancelled(SagoTouch.Touch touch)
    {
    }
  }
}
