/*
 * A SwingGraphic with no added behaviour; it supplies Bounds unchanged.
 */
using UnityEngine;

namespace Babies.Swing
{
  public class SwingFence : SwingGraphic
  {
  }
}
