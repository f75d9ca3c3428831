/*
 * Keeps the current expression on screen for at least MinExpressionDuration seconds before
 * choosing another one. Every update it advances the face animator and looks toward the target
 * while one is set.
 */
using UnityEngine;

using BabyPuppet;

namespace Babies.Dance
{
public class DanceFaceBehaviour : FaceBehaviour
{
    [Range(0f, 1f)][SerializeField] public float MinExpressionDuration;

    public override void ApplyUpdate()
    {
        FaceExpression expression = Puppet.FaceExpression;
        // Having no expression counts as expired, so the first one is applied at once.
        if(!expression || expression.TimeSinceEnabled > MinExpressionDuration) {
            ApplyFaceExpression();
        }
        FaceAnimator.ApplyUpdate();
        if(Target != null) {
            Puppet.LookController.LookAt(TargetPoint);
        }
    }

}
}
