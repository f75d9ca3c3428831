/*
 * Runs the swing activity: every frame it steps the swing and rope physics, pulls the puppet's
 * body parts against the swing's motion, counts down an idle timeout and a trigger cooldown, and
 * sets mood, panic and gaze from how the swing moves. Swing and trigger events arrive through the
 * observer methods. Each event is mapped to a face behaviour whose name is the SwingEvent's
 * ToString text. Most decisions check which face is playing. SwingTrigger writes
 * TimeSinceLastTrigger and reads AllowTriggerEnter, so the cooldown is shared state between the
 * triggers and this controller.
 */
using BabyPuppet;
using SagoEasing;
using SagoTouch;
using UnityEngine;

namespace Babies.Swing {
    using Activity;
    
    public class SwingSceneController : ActivitySceneController, IPuppetObserver {
    #region Serializable members
        [Header("Triggers")]
        [Range(0.0f, 2.0f)]
        [SerializeField] public float TimeToWaitBetweenTriggers;
    #endregion
        
    #region Unserialized members
        [System.NonSerialized] protected SwingBackground m_Background;
        [System.NonSerialized] protected SwingFence m_Fence;
        [System.NonSerialized] protected Transform m_LookTarget;
        [System.NonSerialized] protected SagoPhysics m_Ropes;
        [System.NonSerialized] protected Swing m_Swing;
        [System.NonSerialized] protected SwingTimeout m_Timeout;
    #endregion
    #region Properties
        public SwingBackground Background {
            get {
                m_Background = m_Background ?? GetComponentInChildren<SwingBackground>();
                return m_Background;
            }
        }
        public SwingFence Fence {
            get {
                m_Fence = m_Fence ?? GetComponentInChildren<SwingFence>();
                return m_Fence;
            }
        }
        /// <summary>
        /// Created on first access as an empty object named LookTarget under the swing's parent, at
        /// world y = 1. UpdateLookTarget runs once it exists, so the nested LookTarget reads inside
        /// that call find the field already set and do not recurse.
        /// </summary>
        public Transform LookTarget {
            get {
                if (m_LookTarget == null) {
                    m_LookTarget = new GameObject().GetComponent<Transform>();
                    m_LookTarget.name = "LookTarget";
                    m_LookTarget.parent = Swing.Transform.parent;
                    m_LookTarget.position = Vector3.up;
                    
                    UpdateLookTarget();
                }
                return m_LookTarget;
            }
        }
        public SagoPhysics Ropes {
            get {
                m_Ropes = m_Ropes ?? GetComponentInChildren<SagoPhysics>();
                return m_Ropes;
            }
        }
        public Swing Swing {
            get {
                m_Swing = m_Swing ?? GetComponentInChildren<Swing>();
                return m_Swing;
            }
        }
        
        /// <summary>
        /// Cooldown gate read by triggers that are not always allowed. With
        /// TimeToWaitBetweenTriggers 0.5, a swing hit is accepted only once more than 0.5 s of
        /// frame time has built up since the last reset.
        /// </summary>
        public bool AllowTriggerEnter {
            get {
                return TimeSinceLastTrigger > TimeToWaitBetweenTriggers;
            }
        }
        public bool AllowTriggerTouchBegan {
            get {
                return true;
            }
        }
        /// <summary>
        /// Holds a Time.realtimeSinceStartup timestamp taken in OnSwingTriggerEnter, not a
        /// duration. UpdateDistraction subtracts it from the current real time.
        /// </summary>
        public float TimeSinceDistractionBegan {
            get;
            protected set;
        }
        public float TimeSinceLastTrigger {
            get;
            set;
        }
    #endregion
        
    #region Monobehaviours
        private void Start() {
            // Timeout fires after 5 s without interaction. After firing, Elapsed restarts at
            // -Duration, so the next one needs 6 s.
            m_Timeout.Delay = 5.0f;
            m_Timeout.Duration = 1.0f;
            m_Timeout.Elapsed = 0.0f;
            
            Puppet.Mood = MoodKey.High;
        }
        /// <summary>
        /// Physics runs before the body-part pull so UpdateParts reads this frame's swing Velocity.
        /// The rope links are rendered after the ropes step.
        /// </summary>
        private void Update() {
            Swing.UpdatePhysics();
            Ropes.UpdatePhysics();
            Ropes.UpdateLinkRendering();
            
            UpdateParts();
            UpdateTimeout();
            UpdateTriggers();
            UpdateMood();
            UpdateLookTarget();
            UpdateDistraction();
        }
        
        private void UpdateDistraction() {
            // Ends the trigger-entered distraction once the swing is being touched and more than
            // 1.5 s of real time has passed. The puppet then looks back at the swing.
            if (IsCurrentFaceBehaviour(SwingEvent.OnTriggerEnter) && Swing.Touch != null && Time.realtimeSinceStartup - TimeSinceDistractionBegan > 1.5f) {
                Puppet.Target = LookTarget;
                SetFaceBehaviour(SwingEvent.OnSwingTouchBegan);
            }
        }
        private void UpdateLookTarget() {
            var targetPosition = LookTarget.position;
            // Keeps the target's height and depth and tracks half the swing's x. A swing at x = 2
            // puts the gaze at x = 1.
            targetPosition.x = Swing.Transform.position.x * 0.5f;
            LookTarget.position = targetPosition;
        }
        private void UpdateMood() {
            // Only applies while the swing-touch face is playing. At zero potential energy the
            // mood is 4 and panic is 0. At full energy the mood is 0 and panic is 1, with the
            // value rounded to the nearest mood index.
            if (IsCurrentFaceBehaviour(SwingEvent.OnSwingTouchBegan)) {
                var swingValue = Quartic.EaseOut(4.0f, 0.0f, Swing.PotentialEnergyNormalized);
                Puppet.PanicLevel = Quartic.EaseOut(0.0f, 1.0f, Swing.PotentialEnergyNormalized);
                Puppet.SetMood(Mathf.RoundToInt(swingValue));
            }
        }
        private void UpdateParts() {
            var swingVelocity = Swing.Velocity;
            var pullForce = 3.0f * Puppet.PullController.Strength;
            var pullDistanceLimit = Puppet.PullController.DistanceLimit;
            
            foreach (var part in Puppet.BodyParts) {
                // Offsets each part opposite the swing's velocity so the parts trail behind its
                // motion.
                var point = part.EndPoint - swingVelocity;
                var difference = point - part.RestingEndPoint;
                
                // When the trailing point strays further than the pull controller's limit from the
                // resting end point, it is moved forward along the swing direction by the excess.
                if (difference.magnitude > pullDistanceLimit) {
                    point += (swingVelocity.normalized * (difference.magnitude - pullDistanceLimit));
                }
                // Base force is three times the pull strength. The torso gets 70% of it, legs 25%,
                // and every other part the full amount.
                if (part is Torso) {
                    Puppet.PullTorsoController.PullTowardPoint(point, pullForce * 0.7f);
                } else if (part is Leg) {
                    Puppet.PullBodyPartController.PullPartTowardPoint(part, point, pullForce * 0.25f);
                } else {
                    Puppet.PullBodyPartController.PullPartTowardPoint(part, point, pullForce);
                }
            }
        }
        private void UpdateTimeout() {
            // Dragging, motion or the trigger-touch face holds Elapsed at or below zero. This
            // resets a running count but keeps the negative post-timeout delay.
            if (Swing.IsDraggingOrMoving || IsCurrentFaceBehaviour(SwingEvent.OnTriggerTouchBegan)) {
                m_Timeout.Elapsed = Mathf.Min(m_Timeout.Elapsed, 0.0f);
            } else {
                m_Timeout.Elapsed += Time.deltaTime;
            }
            if (m_Timeout.Elapsed >= m_Timeout.Delay) {
                OnSwingTimeout();
                m_Timeout.Elapsed = m_Timeout.Duration * -1.0f;
            }
        }
        private void UpdateTriggers() {
            TimeSinceLastTrigger += Time.deltaTime;
        }
    #endregion
        
    #region IPuppetObserver
        /// <summary>
        /// Touching the swing points the gaze at the look target and switches to the swing-touch
        /// face, which enables mood updates.
        /// </summary>
        public void OnSwingTouchBegan() {
            Puppet.Target = LookTarget;
            SetFaceBehaviour(SwingEvent.OnSwingTouchBegan);
        }
        public void OnSwingDragEnded() {
            SwingSoundController.Instance.Swish();
            SetFaceBehaviour(SwingEvent.OnSwingDragEnded);
        }
        public void OnSwingTapEnded() {
            SetFaceBehaviour(SwingEvent.OnSwingTapEnded);
        }
        public void OnSwingSlow() {
            // Slow and stop reactions only happen after a drag, not after a tap.
            if (Swing.WasDragged) {
                SetFaceBehaviour(SwingEvent.OnSwingSlow);
            }
        }
        public void OnSwingStop() {
            // The stop face is suppressed while the trigger-touch reaction is playing so it is not
            // cut short.
            if (Swing.WasDragged && !IsCurrentFaceBehaviour(SwingEvent.OnTriggerTouchBegan)) {
                Puppet.Target = null;
                SetFaceBehaviour(SwingEvent.OnSwingStop);
            }
        }
        public void OnSwingTimeout() {
            // Mood is raised only on entering the timeout face. Repeated timeouts replay the face
            // (retrigger) without touching the mood again.
            if (!IsCurrentFaceBehaviour(SwingEvent.OnSwingTimeout)) {
                Puppet.Mood = MoodKey.VeryHigh;
            }
            Puppet.Target = null;
            SetFaceBehaviour(SwingEvent.OnSwingTimeout, true);
        }
        public void OnSwingTriggerEnter(SwingTrigger trigger) {
            // The gaze always moves to the trigger. The face and mood change are skipped while the
            // drag-ended face is playing.
            Puppet.Target = trigger.Transform;
            if (!IsCurrentFaceBehaviour(SwingEvent.OnSwingDragEnded)) {
                Puppet.SetMood(4);
                SetFaceBehaviour(SwingEvent.OnTriggerEnter);
                
                TimeSinceDistractionBegan = Time.realtimeSinceStartup;
            }
        }
        public void OnSwingTriggerTouchBegan(SwingTrigger trigger) {
            var isTouchingSwing = Swing.Touch != null;
            var isSwingMovingSlowly = Swing.Motion == SwingMotion.Slow || Swing.Motion == SwingMotion.Stop;
            
            // The trigger-touch face only starts when nobody is holding the swing and it is slow
            // or stopped. The gaze moves to the trigger either way.
            if (!isTouchingSwing && isSwingMovingSlowly) {
                SetFaceBehaviour(SwingEvent.OnTriggerTouchBegan, true);
            }
            Puppet.Target = trigger.Transform;
        }
        
        public override void OnBodyBehaviourComplete(BodyBehaviour behaviour) {
            // meant to be an empty override
        }
        public override void OnFaceBehaviourComplete(FaceBehaviour behaviour) {
            // Returning to Idle after the trigger-touch face ends clears the state that holds the
            // timeout at zero and blocks OnSwingStop.
            if (IsCurrentFaceBehaviour(SwingEvent.OnTriggerTouchBegan)) {
                Puppet.SetFaceBehaviour("Idle");
            }
        }
        public override void OnPokePuppet(Puppet puppet) {
            // meant to be an empty override
        }
    #endregion
        
    #region Helpers
        private string GetFaceBehaviourName(SwingEvent swingEvent) {
            return swingEvent.ToString();
        }
        private void SetFaceBehaviour(SwingEvent swingEvent) {
            SetFaceBehaviour(swingEvent, false);
        }
        /// <summary>
        /// Without retrigger, asking for the face already playing does nothing, so per-frame or
        /// repeated calls do not restart it.
        /// </summary>
        private void SetFaceBehaviour(SwingEvent swingEvent, bool retrigger) {
            if (retrigger || !IsCurrentFaceBehaviour(swingEvent)) {
                Puppet.SetFaceBehaviour(GetFaceBehaviourName(swingEvent));
            }
        }
        private bool IsCurrentFaceBehaviour(SwingEvent swingEvent) {
            // The comparison is by name, so face behaviour assets must be named exactly like the
            // SwingEvent members.
            return Puppet.FaceBehaviour.name == GetFaceBehaviourName(swingEvent);
        }
    #endregion
    }
}
