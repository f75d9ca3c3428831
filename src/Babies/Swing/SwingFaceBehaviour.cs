/*
 * Shifts the face's follow target by panic level. Below 0.5 it nods vertically at 2 Hz with a
 * strength that rises then falls. From 0.5 upward it shakes horizontally at 3 Hz with growing
 * strength. Panic 0.25 gives a full-strength nod of amplitude 1.5.
 */
using BabyPuppet;
using UnityEngine;

namespace Babies.Swing
{
  public class SwingFaceBehaviour : FollowFaceBehaviour
  {
    protected override Vector2 TargetPointOffset
    {
      get
      {
        float panicLevel = this.Puppet.PanicLevel;
        return panicLevel < 0.5f ? this.CalculateYesOffset(2f * panicLevel) : this.CalculateNoOffset(2f * panicLevel - 1f);
      }
    }

    private Vector2 CalculateYesOffset(float t)
    {
      float amplitude = 1.5f;
      float frequency = 2f;
      float strength = t < 0.5f ? SagoEasing.Sine.EaseInOut(0.0f, 1f, 2f * t) : SagoEasing.Sine.EaseInOut(1f, 0.0f, 2f * t - 1f);
      return strength * amplitude * Mathf.Sin(frequency * 2f * 3.141593f * Time.time) * Vector2.up;
    }

    private Vector2 CalculateNoOffset(float t)
    {
      float amplitude = 3.5f;
      float frequency = 3f;
      float strength = SagoEasing.Sine.EaseIn(0.0f, 1f, t);
      return strength * amplitude * Mathf.Sin(frequency * 2f * 3.141593f * Time.time) * Vector2.right;
    }
  }
}
