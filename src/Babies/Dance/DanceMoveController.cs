/*
 * Turns item triggers into dancing. While the puppet's mood is below VeryHigh, each trigger warms
 * it up by half a mood level. After that, triggers step through the child dance moves, raising
 * pose intensity, and once intensity is full they also play the instrument. After 1.66 s with no
 * trigger, cooldown lowers the mood and then returns the puppet to rest. Face behaviours are
 * chosen by the names of the FaceState values.
 */
using UnityEngine;
using System.Collections.Generic;

using BabyPuppet;

namespace Babies.Dance
{
public class DanceMoveController : MonoBehaviour
{
    #region Public Types
    
    public enum FaceState
    {
        Warmup,
        Dance,
        Cooldown
    }
    
    #endregion
    
    private DanceItemInstrument m_Instrument;
    private float m_Mood;
    private List<DanceMove> m_Moves;
    private PoseAdapter m_PoseAdapter;
    private Puppet m_Puppet;
    private Transform m_Transform;
    
    #region Public Properties
    
    public DanceMove CurrentMove {
        get {
            if(!HasMoves) return null;
            return Moves[CurrentIndex];
        }
    }
    
    public Pose CurrentPose {
        get { return CurrentMove ? CurrentMove.CurrentPose : null; }
    }
    
    public Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<Transform>();
            return m_Transform;
        }
    }
    
    #endregion
    
    #region Public Methods
    
    public void OnTriggerItem(DanceItem item)
    {
        if(IsWarmedUp) {
            Step(item);
        }
        else {
            Warmup(item);
        }
        // Every trigger, even one that Step ignores, postpones the cooldown.
        TriggerTimestamp = Time.time;
    }
    
    #endregion
    
    #region Internal Properties
    
    private int CurrentIndex { get; set; }
    
    private float Mood {
        get { return m_Mood; }
        set { SetMood(value); }
    }
    
    private DanceItemInstrument Instrument {
        get {
            m_Instrument = m_Instrument ?? GetComponent<DanceItemInstrument>();
            return m_Instrument;
        } 
    }
    
    private bool IsResting { get; set; }
    
    private bool IsWarmedUp {
        get { return Puppet.Mood == MoodKey.VeryHigh; }
    }
    
    private float TriggerTimestamp { get; set; }
    
    private float TimeSinceTrigger {
        get { return Time.time - TriggerTimestamp; }
    }
    
    private float StepTimestamp { get; set; }
    
    private float TimeSinceStep {
        get { return Time.time - StepTimestamp; }
    }
    
    private bool HasMoves {
        get { return Moves.Count > 0; }
    }
    
    private List<DanceMove> Moves {
        get {
            m_Moves = m_Moves ?? new List<DanceMove>(GetComponentsInChildren<DanceMove>());
            return m_Moves;
        }
    }
    
    private PoseAdapter PoseAdapter {
        get {
            m_PoseAdapter = m_PoseAdapter ?? GetComponent<PoseAdapter>();
            return m_PoseAdapter;
        }
    }
    
    private Puppet Puppet {
        get { 
            // Searched from the root of this hierarchy, not only among children.
            m_Puppet = m_Puppet ?? Transform.root.GetComponentInChildren<Puppet>();
            return m_Puppet; 
        }
    }
    
    #endregion
    
    #region Internal Methods
    
    private void Start()
    {
        Mood = 0;
        Rest();
    }
    
    private void Update()
    {
        UpdateCooldown();
    }
    
    private void SetMood(float value)
    {
        // The fractional mood is kept, but the puppet gets the floor of it. Two warm-ups of 0.5
        // raise it one level, and 1.5 shows as level 1.
        m_Mood = Mathf.Clamp(value, 0, Puppet.MoodCount - 1);
        Puppet.SetMood(Mathf.FloorToInt(Mood));
    }

    #endregion

    #region Dance Movements
    
    private void Rest()
    {
        // Clears the pose and intensity, rewinds the instrument and shows the cooldown face.
        IsResting = true;
        Mood = 0;
        
        PoseAdapter.Intensity = 0;
        PoseAdapter.Clear();
        
        Instrument.Rest();
        SetFaceState(FaceState.Cooldown);
    }
    
    private void Step(DanceItem item)
    {
        float minStepTime = 0.1f;
        
        if(!HasMoves) return;
        // Triggers less than 0.1 s after the last step are ignored.
        if(TimeSinceStep < minStepTime) return;
        
        // Leaving rest picks a random move. A finished move hands over to the next one in order.
        // Both reset so the coming Step shows pose 0.
        if(IsResting) {
            CurrentIndex = RandomIndex;
            CurrentMove.ResetIndex();
            SetFaceState(FaceState.Dance);
        }
        else if(CurrentMove.IsComplete) {
            CurrentIndex = NextIndex;
            CurrentMove.ResetIndex();
            SetFaceState(FaceState.Dance);
        }
        
        // The check comes before this step's increase. Intensity grows by 0.08 per step and clamps
        // to exactly 1 on step 13, so the instrument first plays on step 14.
        if(PoseAdapter.Intensity == 1f) {
            Instrument.Step();
        }

        CurrentMove.Step();
        PoseAdapter.TargetPose = CurrentMove.CurrentPose;
        PoseAdapter.Intensity = NextIntensity;
        
        // The puppet watches the item while intensity builds, and the target is cleared once
        // intensity is full.
        Puppet.Target = (PoseAdapter.Intensity < 1f) ? item.Transform : null;
        
        StepTimestamp = Time.time;
        IsResting = false;
    }
    
    private float NextIntensity {
        get { return Mathf.Clamp01(PoseAdapter.Intensity + IntensityStep); }
    }
    
    private float IntensityStep {
        get { return 0.08f; }
    }
    
    #endregion
    
    #region Cooldown and Warmup
    
    private void Warmup(DanceItem item)
    {
        SetFaceState(FaceState.Warmup);
        Puppet.Target = item.Transform;
        Mood += WarmupMoodStep;
    }
    
    private float WarmupMoodStep {
        get { return 0.5f; }
    }
    
    private void UpdateCooldown()
    {
        // Cooldown resets the trigger timestamp, so with no input it runs once every 1.66 s.
        if(TimeSinceTrigger > CooldownTime) {
            Cooldown();
        }
    }
    
    private void Cooldown()
    {
        // The first idle period lowers the mood by half a level and switches to the cooldown face.
        // A later one rests, which sets the mood to 0, if the puppet's mood is above VeryLow.
        if(!CheckFaceState(FaceState.Cooldown)) {
            Mood -= WarmupMoodStep;
            SetFaceState(FaceState.Cooldown);
        }
        else if(Puppet.Mood > MoodKey.VeryLow) {
            Rest();
        }
        
        Puppet.Target = Puppet.Face.Transform;
        TriggerTimestamp = Time.time;
    }
    
    private float CooldownTime {
        get { return 1.66f; }
    }
    
    #endregion

    #region Face Expression Management
    
    private void SetFaceState(FaceState state)
    {
        // The FaceState names must match the puppet's face behaviour names, because CheckFaceState
        // compares against the behaviour object's name.
        Puppet.SetFaceBehaviour(state.ToString());
    }
    
    private bool CheckFaceState(FaceState state)
    {
        return Puppet.FaceBehaviour.name == state.ToString();
    }

    #endregion
    
    #region Move Index Management
    
    private int RandomIndex {
        get { return Random.Range(0, Moves.Count); }
    }

    private int NextIndex {
        get { return (CurrentIndex + 1) % Moves.Count; }
    }
    
    #endregion
}
}
