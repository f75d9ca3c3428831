/*
 * Asset that describes a body animation as a list of per-part curves, plus a duration, a loop flag
 * and a blend flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BabyPuppet
{
    public class BodyAnimation : ScriptableObject
    {
        #region Inspector

        [SerializeField]
        public bool AlwaysBlend;

        [SerializeField]
        public bool IsLoop;

        [SerializeField]
        [Range(0f, 10f)]
        public float Duration;

        [SerializeField]
        public List<BodyAnimationCurve> Curves;

        #endregion

        #region Public API

        public void AddCurve(BodyAnimationCurve curve)
        {
            // The list can arrive null from serialization, so it is created on first add.
            // Duplicates are not checked. RemoveCurve quietly ignores a null list or a curve that
            // isn't in it.
            if (this.Curves == null)
            {
                this.Curves = new List<BodyAnimationCurve>();
            }
            this.Curves.Add(curve);
        }

        public void RemoveCurve(BodyAnimationCurve curve)
        {
            if (this.Curves != null && this.Curves.Contains(curve))
            {
                this.Curves.Remove(curve);
            }
        }

        #endregion
    }
}
