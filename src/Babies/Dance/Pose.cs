/*
 * Defines a pose asset with seven body parameters and a look offset. Whenever it is enabled, it
 * overwrites each parameter's invert flag, motion kind and body part, so values stored in the
 * asset for these three fields are replaced. BodyParameters builds a new list on every access,
 * always in the same order.
 */
using UnityEngine;
using System.Collections.Generic;

using BabyPuppet;

namespace Babies.Dance
{
public class Pose : ScriptableObject
{
    // Body
    [Header("Body")]
    [SerializeField] public PoseBodyParameter Head;
    [SerializeField] public PoseBodyParameter Stretch;
    [SerializeField] public PoseBodyParameter Torso;
    [SerializeField] public PoseBodyParameter ArmLeft;
    [SerializeField] public PoseBodyParameter ArmRight;
    [SerializeField] public PoseBodyParameter LegLeft;
    [SerializeField] public PoseBodyParameter LegRight;

    // Look
    [Header("Look")]
    [SerializeField] public PoseLookOffset LookOffset;
    
    /// <summary>
    /// Both Stretch and Torso drive the torso part, one by stretching and the other by swivelling.
    /// </summary>
    public List<PoseBodyParameter> BodyParameters {
        get {
            return new List<PoseBodyParameter> 
            { 
                Head, Stretch, Torso, 
                ArmLeft, ArmRight, LegLeft, LegRight 
            };
        }
    }

    private void OnEnable()
    { 
        // Only Head and Torso have inverted swivel. Stretch is the only parameter using the
        // stretch motion, and the limbs swivel without inversion.
        Head.Invert      = true;
        Head.MotionKey   = BodyPartMotionKey.Swivel;
        Head.PartKey     = BodyPartKey.Head;

        Stretch.Invert   = false;
        Stretch.MotionKey = BodyPartMotionKey.Stretch;
        Stretch.PartKey  = BodyPartKey.Torso;

        Torso.Invert     = true;
        Torso.MotionKey  = BodyPartMotionKey.Swivel;
        Torso.PartKey    = BodyPartKey.Torso;

        ArmLeft.Invert   = false;
        ArmLeft.MotionKey = BodyPartMotionKey.Swivel;
        ArmLeft.PartKey  = BodyPartKey.ArmLeft;

        ArmRight.Invert  = false;
        ArmRight.MotionKey = BodyPartMotionKey.Swivel;
        ArmRight.PartKey = BodyPartKey.ArmRight;

        LegLeft.Invert   = false;
        LegLeft.MotionKey = BodyPartMotionKey.Swivel;
        LegLeft.PartKey  = BodyPartKey.LegLeft;

        LegRight.Invert  = false;
        LegRight.MotionKey = BodyPartMotionKey.Swivel;
        LegRight.PartKey = BodyPartKey.LegRight;
    }
}
}
