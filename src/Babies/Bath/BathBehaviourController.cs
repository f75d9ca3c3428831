/*
 * Turns bath events into puppet reactions. Each public handler picks a look target, a mood and a
 * body behaviour, then asks for a face behaviour named after a BathEvent value, so the current
 * face behaviour's name acts as the reaction state. Grab, tub and poke events are ignored while
 * that state is OnWash or the current expression is younger than MinExpressionDuration; scrub and
 * rinse always get through. Update ends a wash and fires boredom pokes.
 */
using BabyPuppet;
using UnityEngine;

namespace Babies.Bath
{ 
  public class BathBehaviourController : MonoBehaviour
  {
    [SerializeField][Range(0, 3)] public float MinExpressionDuration;

    [Range(0, 3)][SerializeField] public float WinceDuration;
    [Range(0, 10)][SerializeField] public float TimeUntilBored;

    public void OnGrabItem(BathItem item)
    {
      if (!CanChangeFaceBehaviour)
      {
        return;
      }

      Puppet.Target = item.Transform;
      SetFaceBehaviour(BathEvent.OnGrabItem, true);

      if (item is BathToy)
      {
        Puppet.SetRandomMood(MoodKey.High, MoodKey.VeryHigh);
        Puppet.SetBodyBehaviour<ReachBodyBehaviour>();
      }
      else
      {
        Puppet.SetRandomMood(MoodKey.VeryLow, MoodKey.Neutral);
        Puppet.SetBodyBehaviour<AvoidBodyBehaviour>();
      }
    }

    /// <summary>
    /// Only acts when the puppet has no target, so dragging an item after a poke or discard cleared
    /// the target counts as a fresh grab.
    /// </summary>
    public void OnDragItem(BathItem item)
    {
      if (Puppet.Target == null)
      {
        OnGrabItem(item);
      }
    }

    public void OnDiscardItem(BathItem item)
    {
      if (Puppet.Target == item.Transform)
      {
        Puppet.Target = null;
      }
    }

    public void OnItemEnterTub(BathItem item)
    {
      if (!CanChangeFaceBehaviour)
      {
        return;
      }

      if (item is BathToy)
      {
        // A toy within the arms' span thrills the puppet; a toy out of reach flips its mood and
        // sends it idle.
        if (ItemIsWithinReach(item))
        {
          Puppet.Mood = MoodKey.VeryHigh;
        }
        else
        {
          Puppet.FlipMood();
          Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
        }
      }
      else
      {
        if (ItemIsWithinReach(item))
        {
          Puppet.SetRandomMood(MoodKey.VeryLow, MoodKey.Low);
        }
        else
        {
          Puppet.Mood = item.IsWithinCameraWidth ? MoodKey.Low : MoodKey.Neutral;
        }
      }

      Puppet.Target = item.Transform;
      SetFaceBehaviour(BathEvent.OnSplashItem);
    }

    public void OnItemExitTub(BathItem item)
    {
      if (!CanChangeFaceBehaviour)
      {
        return;
      }

      // Only an item that caused the current splash reaction is treated as grabbed again when it
      // leaves the water.
      if (!IsCurrentFaceBehaviour(BathEvent.OnSplashItem))
      {
        return;
      }

      OnGrabItem(item);
    }

    public void OnScrub(BathItem item)
    {
      // Each scrub restarts the wash clock, so UpdateWash ends the wash only once WinceDuration
      // passes with no scrub or rinse.
      WashTime = Time.time;
      Puppet.Target = item.Transform;
      Puppet.SetBodyBehaviour<AvoidBodyBehaviour>();
      SetFaceBehaviour(BathEvent.OnWash);
    }

    public void OnRinse(BathItem item)
    {
      OnScrub(item);
      // Rinse runs once per hose particle hit, so panic climbs by 0.03 for every hit.
      Puppet.PanicLevel += 0.03f;
    }

    public void OnPoke()
    {
      if (!CanChangeFaceBehaviour)
      {
        return;
      }

      Puppet.Target = null;
      Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
      SetFaceBehaviour(BathEvent.OnPoke, true);
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    public enum BathEvent
    {
      OnGrabItem,
      OnSplashItem,
      OnWash,
      OnWashEnd,
      OnPoke
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private Puppet m_Puppet;

    private Puppet Puppet
    {
      get
      {
        m_Puppet = m_Puppet ?? GetComponentInChildren<Puppet>();
        return m_Puppet;
      }
    }

    private float WashTime { get; set; } = 0f;
    private float WashTimeElapsed => IsCurrentFaceBehaviour(BathEvent.OnWash) ? Time.time - WashTime : 0f;

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private void Update()
    {
      UpdateWash();
      UpdateBored();
    }

    private void UpdateWash()
    {
      // WashTimeElapsed is zero outside OnWash; with WinceDuration 1 and the last scrub at time 5,
      // the switch to OnWashEnd happens on the first frame after time 6.
      if (WashTimeElapsed > WinceDuration)
      {
        Puppet.PanicLevel = 0f;
        SetFaceBehaviour(BathEvent.OnWashEnd);
      }
    }

    private void UpdateBored()
    {
      if (IsBored)
      {
        OnPoke();
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private void SetFaceBehaviour(BathEvent bathEvent)
    {
      SetFaceBehaviour(bathEvent, false);
    }

    private void SetFaceBehaviour(BathEvent bathEvent, bool retrigger)
    { 
      // Without retrigger a request for the behaviour already running is skipped, so repeated
      // events don't restart it.
      if ((retrigger || !IsCurrentFaceBehaviour(bathEvent)))
      {
        Puppet.SetFaceBehaviour(BehaviourName(bathEvent));
      }
    }

    private bool CanChangeFaceBehaviour
    {
      get
      {
        return CanChangeFaceExpression && !IsCurrentFaceBehaviour(BathEvent.OnWash);
      }
    }

    private bool IsCurrentFaceBehaviour(BathEvent bathEvent)
    {
      // Face behaviour objects must be named exactly as the BathEvent values for this match to
      // succeed.
      return Puppet.FaceBehaviour.name == BehaviourName(bathEvent);
    }

    private bool CanChangeFaceExpression
    {
      get
      {
        return Puppet.FaceExpression.TimeSinceEnabled >= MinExpressionDuration;
      }
    }

    private string BehaviourName(BathEvent bathEvent)
    {
      return bathEvent.ToString();
    }

    private bool ItemIsWithinReach(BathItem item)
    {
      Bounds bounds = item.Bounds;

      // Reach means the item's horizontal bounds overlap the span between the two arm end points;
      // with arms ending at x -1 and 1, an item spanning 1.2 to 1.8 is out of reach.
      if (bounds.max.x < Puppet.BodyPartsByKey[BodyPartKey.ArmLeft].EndPoint.x)
      {
        return false;
      }

      if (bounds.min.x > Puppet.BodyPartsByKey[BodyPartKey.ArmRight].EndPoint.x)
      {
        return false;
      }

      return true;
    }

    private bool IsBored
    {
      get
      {
        // Both the face behaviour and the expression must have run at least TimeUntilBored seconds
        // before the puppet counts as bored.
        if (Puppet.FaceBehaviour.TimeSinceEnabled < TimeUntilBored)
        {
          return false;
        }

        if (Puppet.FaceExpression.TimeSinceEnabled < TimeUntilBored)
        {
          return false;
        }

        return true;
      }
    }
  }
}
