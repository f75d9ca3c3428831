/*
 * A bath item that returns to where it started when discarded and spawns bubbles at random points
 * inside its bounds rather than at its pivot.
 */
using SagoTouch;
using UnityEngine;

namespace Babies.Bath
{
  ////////////////////////////////////////////////////////////////////////////////////////////////

  public class BathSponge : BathItem
  {
    public void Reappear()
    {
      Position = StartPosition;
      Velocity = Vector2.zero;
    }

    private Vector2 StartPosition { get; set; }

    private void Start()
    { 
      StartPosition = Position;
    }

    protected override Vector2 BubbleSpawnPoint()
    {
      Bounds bounds = Bounds;
      Vector2 point = bounds.min;
      point.x += Random.value * bounds.size.x;
      point.y += Random.value * bounds.size.y;

      return point;
    }
  }
}
