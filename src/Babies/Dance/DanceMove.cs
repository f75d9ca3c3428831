/*
 * Holds a looping list of poses for one dance move. Each Step advances to the next pose and counts
 * the step. The move reports itself complete once the count reaches DurationInSteps, and
 * ResetIndex rewinds both.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Babies.Dance
{
public class DanceMove : MonoBehaviour
{
    #region Properties
    
    /// <summary>
    /// The Range attribute limits the Inspector value to 1 through 16.
    /// </summary>
    [SerializeField][Range(1f, 16f)] public int DurationInSteps;
    
    [SerializeField] public List<Pose> Poses;
    
    public Pose CurrentPose {
        get {
            if(!HasPoses) return null;
            return Poses[CurrentIndex];
        }
    }
    
    public bool IsComplete {
        get { return StepCount >= DurationInSteps; }
    }
    
    private int CurrentIndex { get; set; }
    
    private bool HasPoses {
        get { return Poses.Count > 0; }
    }
    
    private int StepCount { get; set; }
    
    #endregion
    
    #region Public Methods
    
    public void ResetIndex()
    {
        // Points at the last pose, so the next Step wraps to pose 0. With 3 poses, index 2 steps
        // to 0.
        CurrentIndex = LastIndex;
        StepCount = 0;
    }
    
    public void Step()
    {
        // With no poses nothing changes, so the step count stays and a positive duration never
        // completes.
        if(HasPoses) {
            CurrentIndex = NextIndex;
            StepCount += 1;
        }
    }
    
    #endregion
    
    #region Internal Methods
    
    private int NextIndex {
        get { return (CurrentIndex + 1) % Poses.Count; }
    }
    
    private int LastIndex {
        get { return Poses.Count - 1; }
    }

    #endregion

}
}
