namespace Babies.Swing
{
  using UnityEngine;

  using UI;

public class SwingBackground : SwingGraphic
{
}
}
