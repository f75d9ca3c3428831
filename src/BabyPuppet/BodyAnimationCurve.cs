/*
 * Turns a normalized time into a motion amount for one body part by sampling an AnimationCurve and
 * rescaling it into the MinKeyAmount..MaxKeyAmount range. Update caches the lowest and highest key
 * values, and serialization runs it before saving. Evaluate reads only that cache, so changes to
 * the keys take effect after the next Update or serialize.
 */
using System;
using UnityEngine;

namespace BabyPuppet
{
    [Serializable]
    public class BodyAnimationCurve : ISerializationCallbackReceiver
    {
        #region Inspector

        [SerializeField]
        public BodyPartKey PartKey;

        [SerializeField]
        public BodyPartMotionKey MotionKey;

        [Curve]
        [SerializeField]
        public AnimationCurve Curve;

        [SerializeField]
        [Range(-1f, 1f)]
        public float MinKeyAmount;

        [SerializeField]
        [Range(-1f, 1f)]
        public float MaxKeyAmount;

        [SerializeField]
        [HideInInspector]
        private float m_MinKeyValue;

        [SerializeField]
        [HideInInspector]
        private float m_MaxKeyValue;

        #endregion

        #region Constructor

        /// <summary>
        /// The single default key leaves both cached values equal. ValueRange is then zero, and
        /// Evaluate returns the midpoint of the amounts, which is 0.5 with these defaults.
        /// </summary>
        public BodyAnimationCurve(BodyPartKey part, BodyPartMotionKey motion)
            : base()
        {
            this.PartKey = part;
            this.MotionKey = motion;
            this.Curve = new AnimationCurve();
            this.Curve.AddKey(new Keyframe());
            this.MinKeyAmount = 0f;
            this.MaxKeyAmount = 1f;
        }

        #endregion

        #region Public API

        /// <summary>
        /// t runs from 0 to 1 across the key times. Example: keys valued 2..6, amounts -1..1 and a
        /// curve value of 5 give a normalized 0.75 and an output of -1 + 0.75*2 = 0.5. A flat curve
        /// returns the midpoint of the two amounts.
        /// </summary>
        public float Evaluate(float t)
        {
            if (ValueRange == 0f)
            {
                return 0.5f * (this.MinKeyAmount + this.MaxKeyAmount);
            }

            float curveValue = this.Curve.Evaluate(this.LocalTime(t));
            float normalizedValue = (curveValue - this.m_MinKeyValue) / this.ValueRange;
            float output = this.MinKeyAmount + normalizedValue * (this.MaxKeyAmount - this.MinKeyAmount);
            return output;
        }

        /// <summary>
        /// Starts from +infinity and -infinity so that the first key sets both values. With no keys
        /// they stay infinite, and ValueRange treats that as zero.
        /// </summary>
        public void Update()
        {
            // Update the range of key values
            this.m_MinKeyValue = Mathf.Infinity;
            this.m_MaxKeyValue = Mathf.NegativeInfinity;
            foreach (Keyframe key in this.Curve.keys)
            {
                this.m_MinKeyValue = Mathf.Min(this.m_MinKeyValue, key.value);
                this.m_MaxKeyValue = Mathf.Max(this.m_MaxKeyValue, key.value);
            }
        }

        private float AmountRange
        {
            get
            {
                return this.MaxKeyAmount - this.MinKeyAmount;
            }
        }

        private float ValueRange
        {
            get
            {
                return float.IsInfinity(this.m_MaxKeyValue - this.m_MinKeyValue) ? 0f : this.m_MaxKeyValue - this.m_MinKeyValue;
            }
        }

        #endregion

        #region ISerializationCallbackReceiver

        public void OnBeforeSerialize()
        {
            this.Update();
        }

        public void OnAfterDeserialize()
        {
        }

        /// <summary>
        /// Maps t linearly onto the span from the first key time to the last. It needs at least one
        /// key, because it indexes keys[0].
        /// </summary>
        private float LocalTime(float t)
        {
            float minTime = this.Curve.keys[0].time;
            float maxTime = this.Curve.keys[this.Curve.keys.Length - 1].time;
            return minTime + t * (maxTime - minTime);
        }

        #endregion
    }
}
