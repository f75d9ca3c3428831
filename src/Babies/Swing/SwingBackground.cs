/*
 * A SwingGraphic subtype that declares no members of its own.
 */
namespace Babies.Swing
{
  using UnityEngine;


public class SwingBackground : SwingGraphic
{
}
}
