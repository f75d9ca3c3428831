/*
 * Attribute that carries an AnimationCurve, built on Unity's PropertyAttribute.
 */
using UnityEngine;

namespace BabyPuppet
{
    public class CurveAttribute : PropertyAttribute
    {
    	public AnimationCurve Curve;

    	public CurveAttribute() { }
    }
}
