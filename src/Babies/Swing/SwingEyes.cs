/*
 * Coordinates the child eyes as a group. Every trigger entry refreshes all eye timers. Only when
 * every eye is hidden are they all shown, and TimeoutAsync hides them all 5 s after they are fully
 * visible and no further entries arrive.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Babies.Swing
{
  public class SwingEyes : MonoBehaviour
  {
    [System.NonSerialized]
    protected SwingEye[] m_Eyes;

    public SwingEye[] Eyes
    {
      get
      {
        this.m_Eyes = this.m_Eyes ?? this.GetComponentsInChildren<SwingEye>();
        return this.m_Eyes;
      }
    }

    public float Timestamp { get; protected set; }

    private void OnTriggerEnter2D(UnityEngine.Collider2D collider)
    {
      this.Timestamp = Time.realtimeSinceStartup;
      foreach (SwingEye eye in this.Eyes)
        eye.Timestamp = this.Timestamp;
      if (!this.IsStateOfAllEyes(SwingEyeState.Hidden))
        return;
      foreach (SwingEye eye in this.Eyes)
        eye.Appear(true);
      this.StopAllCoroutines();
      this.StartCoroutine(this.TimeoutAsync());
    }

    private bool IsStateOfAllEyes(SwingEyeState state)
    {
      foreach (SwingEye eye in this.Eyes)
      {
        if (eye.State != state)
          return false;
      }
      return true;
    }

    private IEnumerator TimeoutAsync()
    {
      // Holds the timer at now until every eye is Visible, so the 5 s count starts after the
      // slowest eye finishes appearing.
      while (!this.IsStateOfAllEyes(SwingEyeState.Visible))
      {
        this.Timestamp = Time.realtimeSinceStartup;
        yield return null;
      }
      while (Time.realtimeSinceStartup - this.Timestamp < 5.0f)
        yield return null;
      foreach (SwingEye eye in this.Eyes)
        eye.Disappear(true);
    }
  }
}
