/*
 * Tracks a spot where one baby can be attached and hides or reveals a child hint marker.
 * CanAttachBaby accepts a baby only when the socket is empty, the baby is close enough and it is
 * moving slowly enough. OnAttachBaby and OnRemoveBaby set and clear the occupant. UpdateHint is
 * given the grabbed babies and the camera rect, and uses them to decide whether the hint is shown.
 */
namespace Babies.PuppetWorld
{
  using System.Collections.Generic;

  using UnityEngine;

public class BabySocket : MonoBehaviour
{
  [SerializeField]
  [Range(0, 2)]
  public float
    SnapRadius;

  [Range(0, 1)]
  [SerializeField]
  public float
    SnapSpeedLimit;

  private BabySocketHint
    m_Hint;

  private Transform
    m_Transform;

  public Baby
    Baby { get; private set; }

  public Transform
    Transform
  {
    get
    {
      m_Transform = m_Transform ?? GetComponent<Transform>();
      return m_Transform;
    }
  }

  private BabySocketHint
    Hint
  {
    get
    {
      m_Hint = m_Hint ?? GetComponentInChildren<BabySocketHint>();
      return m_Hint;
    }
  }

  public bool
    CanAttachBaby(Baby baby)
  {
    if (Baby)
    {
      return false;
    }

    // The Vector2 cast drops z, so only the x and y gap counts toward the radius.
    if (((Vector2)(baby.Transform.position - this.Transform.position)).magnitude>SnapRadius)
    {
      return false;
    }

    // Speed is compared strictly: with SnapSpeedLimit 0.5, a speed of exactly 0.5 still attaches,
    // and 0.6 does not.
    if (baby.Velocity.magnitude>SnapSpeedLimit)
    {
      return false;
    }

    return true;
  }

  public void
    OnAttachBaby(Baby baby)
  {
    Baby=baby;
  }

  public void
    OnRemoveBaby(Baby baby)
  {
    // Only the current occupant frees the socket, so removing some other baby leaves it occupied.
    if (Baby==baby)
    {
      Baby=null;
    }
  }

  /// <summary>
  /// The nearest grabbed baby decides; with no grabbed babies the distance stays infinite and the
  /// hint hides.
  /// </summary>
  public void
    UpdateHint(HashSet<Baby> grabbedBabies, Rect cameraRect)
  {
    var
      distance=float.PositiveInfinity;
    foreach (Baby baby in grabbedBabies)
    {
      var
        offset=(Vector2)(baby.Transform.position-this.Transform.position);
      distance=Mathf.Min(distance, offset.magnitude);
    }

    // Showing below ShowDistance and hiding above HideDistance leaves a band where nothing
    // changes. With distances 4.0 and 4.2, a baby at 4.1 keeps the hint as it was.
    if (   (distance<Hint.ShowDistance)
        && cameraRect.Contains(this.Transform.position)
       )
    {
      Hint.Show();
    }
    else
    if (   (distance>Hint.HideDistance)
        || !cameraRect.Contains(this.Transform.position)
       )
    {
      Hint.Hide();
    }
  }
}
}
