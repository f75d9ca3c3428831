/*
 * Animates a marker's uniform scale toward 0 or 1 with per-frame easing, then multiplies it by a
 * sine pulse. Show and Hide only flip the target, and Show also restarts the pulse phase.
 */
namespace Babies.PuppetWorld
{
  using UnityEngine;

public class BabySocketHint : MonoBehaviour
{
  private Transform
    m_Transform;

  public float
    ShowDistance
  {
    get
    {
      return 4.0f;
    }
  }

  public float
    HideDistance
  {
    get
    {
      // The 0.2 gap above ShowDistance is the hysteresis band that BabySocket relies on.
      return ShowDistance+0.2f;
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

  private float
    BaseScale { get; set; }

  private float
    BaseScaleTarget { get; set; }

  private float
    Pulse { get; set; }

  private float
    Scale
  {
    get
    {
      return Transform.localScale.x;
    }

    set
    {
      Transform.localScale=value*Vector3.one;
    }
  }

  private float
    Timestamp { get; set; }

  public void
    Hide()
  {
    // Exact float comparison works because the target is only ever assigned 0 or 1.
    if (BaseScaleTarget==1.0f)
    {
      BaseScaleTarget=0.0f;
    }
  }

  public void
    Show()
  {
    if (BaseScaleTarget==0.0f)
    {
      BaseScaleTarget=1.0f;
      Timestamp=Time.time;
    }
  }

  private void
    OnEnable()
  {
    Hide();

    // Start hidden so we can animate it back in.
    BaseScale=0.0f;
    Scale=0.0f;
  }

  private void
    Update()
  {
    UpdateBaseScale();
    UpdatePulse();
    UpdateScale();
  }

  private void
    UpdateBaseScale()
  {
    var
      response=0.2f;

    // Each frame closes 20% of the remaining gap, so the rate depends on frame rate. From 0 toward
    // 1 the values run 0.2, 0.36, 0.488 and so on.
    BaseScale+=response*(BaseScaleTarget-BaseScale);
  }

  private void
    UpdatePulse()
  {
    var
      amplitude=0.2f;

    var
      frequency=1.5f;

    // The pulse swings ±0.2 at 1.5 cycles per second, about 0.67 s per cycle. It starts at zero
    // when Show last set the target.
    Pulse=amplitude*Mathf.Sin(2.0f*frequency*Mathf.PI*(Time.time-Timestamp));
  }

  private void
    UpdateScale()
  {
    // When fully shown, the scale oscillates between 0.8 and 1.2.
    Scale=BaseScale*(1.0f+Pulse);
  }
}
}
