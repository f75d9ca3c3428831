using TalveLio;
using UnityEngine;

namespace BabyPuppet
{
    /// <summary>
    /// A PuppetBehaviour wraps a PuppetMotion with additional logic that determines the factors of each puppet's personality.
    /// </summary>
    public class PuppetBehaviour : BaseController, IFaceAnimatorObserver
    {
        #region Overrides

        /// <summary>
        /// Called when the puppet activates the behaviour.
        /// </summary>
        public virtual void OnActivate()
        {
            this.TimeEnabled = Time.time;
            // Registers for face expression callbacks only while the behaviour is active.
            // OnDeactivate removes the observer.
            this.Puppet.FaceAnimator.AddObserver(this);
        }

        /// <summary>
        /// Called when the puppet deactivates the behaviour.
        /// </summary>
        public virtual void OnDeactivate()
        {
            this.Puppet.FaceAnimator.RemoveObserver(this);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The time this behaviour was enabled.
        /// </summary>
        public float TimeEnabled { get; private set; }

        /// <summary>
        /// The time since this behaviour was enabled.
        /// </summary>
        public float TimeSinceEnabled
        {
            get
            {
                // An inactive object reports 0 rather than time since a stale enable.
                return this.gameObject.activeSelf ? Time.time - this.TimeEnabled : 0f;
            }
        }

        #endregion

        #region Protected Properties

        protected Transform Target { get { return this.Puppet.Target; } }

        protected Vector2 TargetPoint
        {
            get
            {
                // With no target, the offset is applied around the face position.
                return this.TargetPointOffset + (this.Target ? this.ClampedTargetPoint(this.Target.position) : this.Puppet.Face.Position);
            }
        }

        protected virtual Vector2 TargetPointOffset
        {
            get { return Vector2.zero; }
        }

        #endregion

        #region IFaceAnimatorObserver

        public virtual void OnFaceExpressionWillPlayOut(FaceExpression expression)
        {
        }

        public virtual void OnFaceExpressionWillPlayIn(FaceExpression expression)
        {
        }

        public virtual void OnFaceExpressionDidFinishIn(FaceExpression expression)
        {
        }

        #endregion

        #region Calculations

        /// <summary>
        /// Keeps the point within TargetDistanceLimit of the torso end point, along the same
        /// direction. For example, with a limit of 2, a point 5 units away is moved to 2 units
        /// away.
        /// </summary>
        protected virtual Vector2 ClampedTargetPoint(Vector2 value)
        {
            Vector2 o = this.Torso.EndPoint;
            Vector2 delta = value - o;
            float r = this.Puppet.TargetDistanceLimit;
            if (delta.sqrMagnitude > r * r)
            {
                value = o + r * delta.normalized;
            }
            return value;
        }

        #endregion
    }
}
