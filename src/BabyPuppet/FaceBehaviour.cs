/*
 * Chooses the face expression from the puppet's mood on each update, sometimes swapping in a
 * special expression, and applies a mood change on activation. Expressions and special collections
 * hold one slot per MoodKey, indexed by the enum's integer value. When IsMoody is off, the first
 * filled expression slot and the first collection are used whatever the mood. Specials come from a
 * fractional accumulator that each activation advances by SpecialFrequency. When an expression
 * finishes playing in, observers are told the behaviour is complete.
 */
using System;
using System.Collections.Generic;
using TalveLio;
using UnityEngine;

namespace BabyPuppet
{
    public class FaceBehaviour : PuppetBehaviour, IFaceAnimatorObserver
    {
        #region Inspector

        [HideInInspector]
        [SerializeField]
        [Header("Mood")]
        public MoodChangeMode MoodMode;

        [HideInInspector]
        [SerializeField]
        public float MoodChangeProbability;

        [HideInInspector]
        [SerializeField]
        public MoodChange MoodChange;

        [SerializeField]
        [HideInInspector]
        public MoodKey MoodValue;

        [HideInInspector]
        [SerializeField]
        [Header("Expressions")]
        public bool IsMoody;

        [SerializeField]
        [HideInInspector]
        private List<FaceExpression> m_Expressions;

        [SerializeField]
        [HideInInspector]
        private float m_SpecialFrequency;

        [HideInInspector]
        [SerializeField]
        private List<FaceExpression> m_SpecialExpressions;

        [HideInInspector]
        [SerializeField]
        private List<FaceExpressionCollection> m_SpecialExpressionCollections;

        #endregion

        #region Helper Variables

        private float m_SpecialTimeElapsed;

        #endregion

        #region Public Properties

        public List<FaceExpression> Expressions
        {
            get
            {
                if (m_Expressions == null)
                {
                    m_Expressions = new List<FaceExpression>();
                }
                // Pads with nulls so that every MoodKey cast to int has a slot. Indexing relies on
                // the enum values running from 0 to N-1.
                while (m_Expressions.Count < Enum.GetNames(typeof(MoodKey)).Length)
                {
                    m_Expressions.Add(null);
                }
                return m_Expressions;
            }
        }

        public bool IsSpecial
        {
            get
            {
                // With a frequency of 0.3, successive activations give 0.3, 0.6, 0.9, 0.2, 0.5,
                // 0.8, 0.1. Only the wrapped 0.2 and 0.1 fall below 0.3, so about three
                // activations in ten are special. A frequency of 1 makes every activation special,
                // and 0 makes none.
                return SpecialTimeElapsed < this.SpecialFrequency;
            }
        }

        public float SpecialFrequency
        {
            get
            {
                return m_SpecialFrequency;
            }
            set
            {
                m_SpecialFrequency = Mathf.Clamp01(value);
            }
        }

        public List<FaceExpressionCollection> SpecialExpressionCollections
        {
            get
            {
                if (m_SpecialExpressionCollections == null)
                {
                    m_SpecialExpressionCollections = new List<FaceExpressionCollection>();
                }
                while (m_SpecialExpressionCollections.Count < Enum.GetNames(typeof(MoodKey)).Length)
                {
                    // Pads with new collections rather than nulls, because callers read .Values
                    // straight from the slot.
                    m_SpecialExpressionCollections.Add(new FaceExpressionCollection());
                }
                return m_SpecialExpressionCollections;
            }
        }

        #endregion

        #region Overrides / Event Handlers

        public override void OnActivate()
        {
            base.OnActivate();
            // The accumulator advances on activation, so IsSpecial keeps one value until the next
            // activation.
            this.SpecialTimeElapsed += this.SpecialFrequency;
            ApplyMoodChange();
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            // The index advances only after a special activation, so each special run moves on to
            // the next expression in the list.
            if (IsSpecial)
            {
                this.SpecialIndex++;
            }
        }

        public override void ApplyUpdate()
        {
            ApplyFaceExpression();
            this.FaceAnimator.ApplyUpdate();
        }

        #endregion

        #region Public API

        public FaceExpression GetExpression(MoodKey key)
        {
            // Non-moody behaviours ignore the key and use the first filled slot in enum order.
            return IsMoody ? Expressions[((int)key)] : GetFirstExpression();
        }

        public void SetExpression(MoodKey key, FaceExpression value)
        {
            Expressions[((int)key)] = value;
        }

        public List<FaceExpression> GetSpecialExpressions(MoodKey key)
        {
            // Non-moody behaviours always read the collection in slot 0.
            return IsMoody ? SpecialExpressionCollections[((int)key)].Values : SpecialExpressionCollections[0].Values;
        }

        public FaceExpression GetSpecialExpression(MoodKey key, int index)
        {
            FaceExpression output = null;
            List<FaceExpression> special = GetSpecialExpressions(key);
            if (special.Count > 0)
            {
                // The index wraps, so with 3 specials an index of 4 picks element 1. An empty list
                // returns null, and the caller then keeps the regular expression.
                output = special[index % special.Count];
            }
            return output;
        }

        public void SetSpecialExpression(MoodKey key, int index, FaceExpression value)
        {
            List<FaceExpression> special = GetSpecialExpressions(key);
            while (special.Count <= index) special.Add(null);
            special[index] = value;
        }

        #endregion

        #region Properties

        protected FaceAnimator FaceAnimator { get { return this.Puppet.FaceAnimator; } }

        protected MoodKey Mood { get { return this.Puppet.Mood; } }

        protected int SpecialIndex { get; set; }

        protected float SpecialTimeElapsed
        {
            get
            {
                return m_SpecialTimeElapsed;
            }
            set
            {
                m_SpecialTimeElapsed = value % 1f;
            }
        }

        #endregion

        #region IFaceAnimatorObserver

        public override void OnFaceExpressionDidFinishIn(FaceExpression expression)
        {
            NotifyBehaviourComplete();

            // Control returns to the controller's first behaviour only when the finished
            // expression has SkipOut set and this is still the puppet's active face behaviour.
            // Otherwise the behaviour only notifies observers.
            if (expression.SkipOut && this.Puppet.FaceBehaviour == this)
            {
                this.Puppet.FaceBehaviourController.EnableFirstBehaviour();
            }
        }

        #endregion

        #region Mood Change

        protected void ApplyMoodChange()
        {
            // Absolute mode sets the mood outright. Any other mode applies MoodChange only when
            // the probability roll passes.
            if (this.MoodMode == MoodChangeMode.Absolute)
            {
                this.Puppet.Mood = MoodValue;
            }
            else if (CheckMoodProbability())
            {
                this.Puppet.ApplyMoodChange(this.MoodChange);
            }
        }

        #endregion

        #region FaceAnimator

        protected void ApplyFaceExpression()
        {
            FaceExpression expression = GetExpressionToApply();

            // Assigns only when the chosen expression differs from the animator's current one. A
            // null choice leaves the current expression in place.
            if (expression && this.FaceAnimator.Expression != expression)
            {
                this.FaceAnimator.Expression = expression;
            }
        }

        protected FaceExpression GetExpressionToApply()
        {
            FaceExpression output = GetExpression(this.Mood);
            if (IsSpecial)
            {
                // Falls back to the mood expression when the special slot is empty.
                output = GetSpecialExpression(this.Mood, this.SpecialIndex) ?? output;
            }
            return output;
        }

        #endregion

        #region Behaviour Events

        protected void NotifyBehaviourComplete()
        {
            foreach (IPuppetObserver observer in this.Puppet.Observers.ToArray())
            {
                observer.OnFaceBehaviourComplete(this);
            }
        }

        #endregion

        #region Tracking

        protected override Vector2 ClampedTargetPoint(Vector2 value)
        {
            Vector2 faceOrigin = this.Face.Position;

            Vector2 delta = base.ClampedTargetPoint(value) - faceOrigin;

            // ClampRotation shrinks the offset from the face: 0.25 keeps 75% of it, and 1 or more
            // pins the target to the face. With no expression the offset is left unchanged.
            float d = this.Puppet.FaceExpression ? Mathf.Clamp01(1f - this.Puppet.FaceExpression.ClampRotation) : 1f;

            return faceOrigin + d * delta;
        }

        #endregion

        #region Helper Classes

        protected FaceExpression GetFirstExpression()
        {
            FaceExpression output = null;
            foreach (MoodKey key in Enum.GetValues(typeof(MoodKey)))
            {
                // Stops at the first non-null slot. If every slot is empty, the loop ends holding
                // the last slot's null.
                output = Expressions[((int)key)];
                if (output)
                {
                    break;
                }
            }
            return output;
        }

        protected bool CheckMoodProbability()
        {
            // A probability of zero or less never passes, and 1 always passes, since Random.value
            // lies in [0,1].
            return this.MoodChangeProbability > 0f && UnityEngine.Random.value <= this.MoodChangeProbability;
        }

        #endregion
    }
}
