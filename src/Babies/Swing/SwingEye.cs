/*
 * Shows one eye that rises from 0.6 units below its placed position, blinks, points its pupil at
 * the swing and sinks again after 5 s without contact. Appear and Disappear move it through
 * Hidden, Appearing, Visible and Disappearing by stopping all of its coroutines and starting
 * AppearAsync or DisappearAsync. AppearAsync starts the blink and follow loops, and any later
 * Appear or Disappear ends them. Timestamp is shared: SwingEyes and OnTriggerStay2D refresh it to
 * keep the eye visible.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Babies.Swing
{
  public class SwingEye : MonoBehaviour
  {
    [System.NonSerialized]
    protected Transform m_Pupil;

    [System.NonSerialized]
    protected SwingSceneController m_Scene;

    [System.NonSerialized]
    protected SwingEyeState m_State;

    [System.NonSerialized]
    protected Transform m_Transform;

    [System.NonSerialized]
    protected Transform m_Shape;

    /// <summary>
    /// Both positions are captured in Start from where the eye was placed.
    /// </summary>
    public Vector3 LocalPositionWhenVisible { get; protected set; }

    public Vector3 LocalPositionWhenHidden { get; protected set; }

    public Transform Pupil
    {
      get
      {
        this.m_Pupil = this.m_Pupil ?? this.Transform.Find("Pupil");
        return this.m_Pupil;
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

    public SwingEyeState State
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

    public float Timestamp { get; set; }

    public Transform Transform
    {
      get
      {
        this.m_Transform = this.m_Transform ?? this.GetComponent<Transform>();
        return this.m_Transform;
      }
    }

    public void Appear(bool animated)
    {
      // Skips when already visible, or when an animated call arrives during Appearing. An
      // unanimated call during Appearing restarts the appear and snaps into place.
      if (this.State == SwingEyeState.Visible || animated && this.State == SwingEyeState.Appearing)
        return;
      // Also ends BlinkAsync and FollowAsync, since they run on this same component.
      this.StopAllCoroutines();
      this.StartCoroutine(this.AppearAsync(animated));
    }

    public void Disappear(bool animated)
    {
      if (this.State == SwingEyeState.Hidden || animated && this.State == SwingEyeState.Disappearing)
        return;
      this.StopAllCoroutines();
      this.StartCoroutine(this.DisappearAsync(animated));
    }

    private void OnTriggerStay2D(UnityEngine.Collider2D collider)
    {
      // Lingering in a trigger raises a hidden eye or refreshes a visible eye's timer. Appearing
      // and Disappearing eyes ignore it.
      if (this.State == SwingEyeState.Hidden)
        this.Appear(true);
      else
      {
        if (this.State != SwingEyeState.Visible)
          return;
        this.Timestamp = Time.realtimeSinceStartup;
      }
    }

    private void Start()
    {
      this.LocalPositionWhenVisible = this.Transform.localPosition;
      this.LocalPositionWhenHidden = this.LocalPositionWhenVisible + Vector3.down * 0.6f;
      // With animated false, DisappearAsync has no yield, so the eye is Hidden as soon as this
      // call returns.
      this.Disappear(false);
    }

    private IEnumerator AppearAsync(bool animated)
    {
      Vector3 initialPosition = this.LocalPositionWhenHidden;
      Vector3 targetPosition = this.LocalPositionWhenVisible;
      // Resets scales that a blink cut off mid-close by StopAllCoroutines could have left
      // flattened.
      this.Pupil.localScale = Vector3.one;
      this.Shape.localScale = Vector3.one;
      this.Transform.localScale = Vector3.one;
      this.State = SwingEyeState.Appearing;
      SwingSoundController.Instance.EyeAppear();
      if (animated)
      {
        float duration = 0.3f;
        float elapsed = 0.0f;
        float t = 0.0f;
        while (elapsed < duration)
        {
          elapsed += Time.deltaTime;
          t = Mathf.Clamp(elapsed / duration, 0.0f, 1f);
          this.Transform.localPosition = SagoEasing.Elastic.EaseOut(initialPosition, targetPosition, t, 1.5f, 0.7f);
          yield return null;
        }
      }
      this.State = SwingEyeState.Visible;
      this.Transform.localPosition = targetPosition;
      this.StartCoroutine(this.BlinkAsync());
      this.StartCoroutine(this.FollowAsync());
      this.Timestamp = Time.realtimeSinceStartup;
      // Waits in real time until 5 s pass with no Timestamp refresh. A refresh 3 s in pushes the
      // disappearance to 8 s.
      while (Time.realtimeSinceStartup - this.Timestamp < 5.0f)
        yield return null;
      this.Disappear(true);
    }

    private IEnumerator DisappearAsync(bool animated)
    {
      // Undoes any half-finished blink before hiding.
      this.Transform.localScale = Vector3.one;
      this.State = SwingEyeState.Disappearing;
      Vector3 initialPosition = this.LocalPositionWhenVisible;
      Vector3 targetPosition = this.LocalPositionWhenHidden;
      Vector3 initialPupilPosition = this.Pupil.localPosition;
      // Recentres the pupil over 0.1 s first, then sinks the eye over 0.3 s.
      Vector3 targetPupilPosition = new Vector3(0.0f, 0.0f, this.Pupil.localPosition.z);
      if (animated)
      {
        float duration = 0.1f;
        float elapsed = 0.0f;
        float t = 0.0f;
        while (elapsed < duration)
        {
          elapsed += Time.deltaTime;
          t = Mathf.Clamp(elapsed / duration, 0.0f, 1f);
          this.Pupil.localPosition = SagoEasing.Cubic.EaseOut(initialPupilPosition, targetPupilPosition, t);
          yield return null;
        }
      }
      this.Pupil.localPosition = targetPupilPosition;
      if (animated)
      {
        float duration = 0.3f;
        float elapsed = 0.0f;
        float t = 0.0f;
        while (elapsed < duration)
        {
          elapsed += Time.deltaTime;
          t = Mathf.Clamp(elapsed / duration, 0.0f, 1f);
          this.Transform.localPosition = SagoEasing.Elastic.EaseIn(initialPosition, targetPosition, t, 1.5f, 0.7f);
          yield return null;
        }
      }
      SwingSoundController.Instance.EyeDisappear();
      this.Transform.localPosition = targetPosition;
      // Hidden is set last, so Appear can only restart the eye once it has fully sunk.
      this.State = SwingEyeState.Hidden;
    }

    /// <summary>
    /// Each blink squashes y from 1 to 0 in 0.08 s, opens again in 0.08 s, then waits 0.5–2 s. It
    /// repeats until the coroutines are stopped.
    /// </summary>
    private IEnumerator BlinkAsync()
    {
      Transform eyeTransform = this.Transform;
      float duration = 0.08f;
      float elapsed = 0.0f;
      float t = 0.0f;
      while (true)
      {
        elapsed = 0.0f;
        t = 0.0f;
        while (elapsed < duration)
        {
          elapsed += Time.deltaTime;
          t = Mathf.Clamp(elapsed / duration, 0.0f, 1f);
          eyeTransform.localScale = SagoEasing.Cubic.EaseOut(Vector3.one, new Vector3(1f, 0.0f, 1f), t);
          yield return null;
        }
        elapsed = 0.0f;
        t = 0.0f;
        while (elapsed < duration)
        {
          elapsed += Time.deltaTime;
          t = Mathf.Clamp(elapsed / duration, 0.0f, 1f);
          eyeTransform.localScale = SagoEasing.Cubic.EaseIn(new Vector3(1f, 0.0f, 1f), Vector3.one, t);
          yield return null;
        }
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 2f));
      }
    }

    private IEnumerator FollowAsync()
    {
      Transform eyeTransform = this.Transform;
      Transform pupilTransform = this.Pupil;
      Transform swingTransform = this.Scene.Swing.Transform;
      while (true)
      {
        // Takes the unit direction to the swing, scaled to at most 0.05 in x and 0.1 in y. A swing
        // straight to the right gives a pupil offset of (0.05, 0).
        Vector2 offset = (swingTransform.position - eyeTransform.position).normalized;
        offset.x *= 0.05f;
        offset.y *= 0.1f;
        Vector3 localPosition = Vector3.zero;
        localPosition.x = offset.x;
        localPosition.y = offset.y;
        localPosition.z = pupilTransform.localPosition.z;
        pupilTransform.localPosition = localPosition;
        yield return null;
      }
    }
  }
}
