using System;

using UnityEngine;


namespace Babies.World
{
    /// <summary>
    /// Manages the visuals of a dynamic flower as it bloms and wilts.
    /// </summary>
    public class Flower : MonoBehaviour
    {
        /// <summary>
        /// An enumeration of possible flower states.
        /// </summary>
        public enum FlowerState
        {
            //Undefined
            Unknown,

            //An object is hitting and bouncing it wants to be active
            Activating,

            //An object is hitting and waiting for object to let go
            Active,

            //An object has hit and gone away, but still has life left, waiting for a new hit or exit.
            Deactivating,

            //Nothing is hitting and all transition has been complete.
            Inactive,
        }


        /// <summary>
        /// Gets the object containing our visuals.
        /// </summary>
        public virtual Transform Visuals
        {
            get { return this.m_Visuals; }
        }


        /// <summary>
        /// Gets or sets the current state of this instance.
        /// </summary>
        public virtual FlowerState State
        {
            get
            {
                return this.m_State;
            }

            protected set
            {
                var oldValue = this.m_State;
                var newValue = value;
                if (oldValue != newValue)
                {
                    // OnStateWillChange runs before the new state, start time and start scale are
                    // stored.
                    this.OnStateWillChange(oldValue, newValue);
                    this.m_State = value;
                    // Start time and scale are captured before OnStateDidChange runs. Deactivating
                    // therefore shrinks from whatever scale the flower had at the change, while
                    // the Activating reset to 0.01 happens after the capture.
                    this.StateStartTime = Time.time;
                    this.StateStartScale = Scale;
                    this.OnStateDidChange(oldValue, newValue);
                }
            }
        }

        /// <summary>
        /// Gets the time this state has been active for.
        /// </summary>
        public virtual float StateTime
        {
            get { return Time.time - this.StateStartTime; }
        }

        /// <summary>
        /// Gets the scale when the current state was started.
        /// </summary>
        public virtual Vector3 StateStartScale { get; protected set; }

        /// <summary>
        /// Gets the time the current state was started.
        /// </summary>
        public virtual float StateStartTime { get; protected set; }


        /// <summary>
        /// Gets the transform associated with this instance.
        /// </summary>
        public virtual Transform Transform
        {
            get
            {
                this.m_Transform = this.m_Transform ?? this.GetComponent<Transform>();
                return this.m_Transform;
            }
        }


        /// <summary>
        /// Toggles the flower.
        /// </summary>
        public virtual void Toggle()
        {
            // An uninitialized flower toggles to Deactivating, the same as Start does.
            if (this.State == FlowerState.Unknown)
            {
                this.State = FlowerState.Deactivating;
            }
            else if (this.State == FlowerState.Active || this.State == FlowerState.Activating)
            {
                // A flower still bouncing open can be toggled closed midway; the shrink starts
                // from its current scale.
                this.State = FlowerState.Deactivating;
            }
            else if (this.State == FlowerState.Inactive || this.State == FlowerState.Deactivating)
            {
                this.State = FlowerState.Activating;
            }
        }

        /// <summary>
        /// Forces the flower into the inactive state.
        /// </summary>
        public virtual void Deactivate()
        {
            // Deactivating and Inactive are left alone, so repeated calls never restart the shrink
            // timer.
            if (this.State == FlowerState.Unknown || this.State == FlowerState.Activating || this.State == FlowerState.Active)
            {
                this.State = FlowerState.Deactivating;
            }
        }

        /// <summary>
        /// Forces the flower into the active state.
        /// </summary>
        public virtual void Activate()
        {
            // Activating and Active are left alone, so repeated calls never restart the bounce.
            if (this.State == FlowerState.Unknown || this.State == FlowerState.Deactivating || this.State == FlowerState.Inactive)
            {
                this.State = FlowerState.Activating;
            }
        }


        /// <summary>
        /// Use this when first initializing due to Component "Reset" function (optional abstract method).
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Use this for initialization.
        /// </summary>
        protected virtual void Start()
        {
            if (this.State == FlowerState.Unknown)
            {
                // A new flower first shrinks its visuals to 0.01 over 0.15 s and then hides them.
                this.State = FlowerState.Deactivating;
            }
        }

        /// <summary>
        /// Updates this instance every frame interval.
        /// </summary>
        protected virtual void Update()
        {
            switch (this.State)
            {
                case FlowerState.Unknown:
                    break;

                case FlowerState.Activating:
                    if (this.UpdateBounceScale())
                    {
                        // Active needs no per-frame work; the scale stays where the bounce
                        // settled.
                        this.State = FlowerState.Active;
                    }

                    break;

                case FlowerState.Active:
                    break;

                case FlowerState.Deactivating:
                    if (this.UpdateScaleDown())
                    {
                        this.State = FlowerState.Inactive;
                    }

                    break;

                case FlowerState.Inactive:
                    break;
            }
        }


        /// <summary>
        /// Gets or sets the scale of the visuals.
        /// </summary>
        protected Vector3 Scale
        {
            get
            {
                return this.Visuals.localScale;
            }

            set
            {
                this.Visuals.localScale = value;
            }
        }

        /// <summary>
        /// Gets or sets the velocity of the scale.
        /// </summary>
        protected Vector3 ScaleVelocity { get; set; }

        /// <summary>
        /// Gets or sets the scale to which we're lerping to.
        /// </summary>
        protected Vector3 TargetScale { get; set; }


        /// <summary>
        /// Handles behavior for when the state value has changed.
        /// </summary>
        /// <param name="oldState">the old value.</param>
        /// <param name="newState">the new value.</param>
        protected void OnStateDidChange(FlowerState oldState, FlowerState newState)
        {
            switch (newState)
            {
                case FlowerState.Unknown:
                    break;

                case FlowerState.Activating:
                    // The bounce always starts from almost zero with no velocity, even when it
                    // interrupts a shrink.
                    this.Scale = new Vector3(0.01f, 0.01f, 0.01f);
                    this.ScaleVelocity = Vector3.zero;
                    this.TargetScale = Vector3.one;

                    // Visuals are shown before the first bounce frame and hidden again only on
                    // reaching Inactive.
                    this.Visuals.gameObject.SetActive(true);
                    break;

                case FlowerState.Active:
                    break;

                case FlowerState.Deactivating:
                    // Shrinks toward 0.01 rather than zero; the visuals are hidden at the end.
                    this.TargetScale = new Vector3(0.01f, 0.01f, 0.01f);
                    break;

                case FlowerState.Inactive:
                    this.Visuals.gameObject.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Handles behavior for when the specified value is about to change.
        /// </summary>
        /// <param name="oldState">the old value.</param>
        /// <param name="newState">the new value.</param>
        protected void OnStateWillChange(FlowerState oldState, FlowerState newState)
        {
        }

        /// <summary>
        /// Handles when the flower is in the scale down state each frame.
        /// </summary>
        /// <returns>boolean value indicating whether it's complete once isComplete is true.</returns>
        protected bool UpdateScaleDown()
        {
            // The shrink always takes 0.15 s: at 0.075 s the scale is halfway between its start
            // value and 0.01.
            var t = Mathf.Clamp01(this.StateTime / 0.15f);
            this.Scale = Vector3.Lerp(this.StateStartScale, this.TargetScale, t);
            return t >= 1.0f;
        }

        /// <summary>
        /// Handles when in the bounce scale state each frame interval.
        /// </summary>
        /// <returns>boolean value indicating whether the update has reached a stopping point.</returns>
        protected bool UpdateBounceScale()
        {
            var distance = this.TargetScale - this.Scale;
            // A damped spring. The pull is added once per frame, while the damping and the step
            // use deltaTime; at 60 fps the damping keeps about 86% of the velocity each frame.
            this.ScaleVelocity += distance * 4.5f;
            this.ScaleVelocity *= 1.0f - 8.5f * Time.deltaTime;
            this.Scale += this.ScaleVelocity * Time.deltaTime;
            // For a uniform scale, a sqrMagnitude under 0.01 means each axis is within about 0.058
            // of the target, and a velocity sqrMagnitude under 0.1 means each axis is under about
            // 0.18.
            return distance.sqrMagnitude < 0.01f && this.ScaleVelocity.sqrMagnitude < 0.1f;
        }


        /// <summary>
        /// The reference GameObject that contains the visuals of the flower.
        /// </summary>
        [SerializeField]
        protected Transform m_Visuals;

        /// <summary>
        /// The state of this instance.
        /// </summary>
        [NonSerialized]
        protected FlowerState m_State;

        /// <summary>
        /// The transform component.
        /// </summary>
        [NonSerialized]
        protected Transform m_Transform;
    }
}
