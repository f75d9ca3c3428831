/*
 * A draggable milk bottle that moves through a small state machine: falling under physics, dragged
 * by a touch, held by a tentacle, moving to the baby's mouth, and being drunk. The touch callbacks
 * and the per-frame Update pick the next state. Each change of the State property first runs
 * OnStateWillChange for the state being left, then OnStateDidChange for the one entered. Those two
 * handlers reparent the bottle, switch physics on or off, move it between depth groups and notify
 * the PuppetMaster and the tentacle. After the per-state step, every frame also checks visibility
 * and updates the milk surface and sloshing. The milk surface and sloshing rely on the sizes and
 * offsets that Start records.
 */
using System;
using System.Linq;
using Activity = Babies.Activity;
using BabyPuppet;
using SagoTouch;
using TalveLio;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Babies.Drink
{
    public class Bottle : MonoBehaviour, ISingleTouchObserver, IDepthGroupElement
    {
        /// <summary>
        /// Unknown is the value before Start; Start moves it to Dynamic unless Attach has already
        /// run. Unknown is also the stop Attach passes through to re-enter AttachedToTentacle.
        /// </summary>
        public enum BottleState
        {
            Unknown,
            AttachedToTentacle,
            Dynamic,
            PrepareToDrink,
            Drinking,
            Dragging,
        }


        /// <summary>
        /// Multiplies the squared speed that SetMilkDisturbance adds each frame; at 1 the term
        /// passes through unchanged.
        /// </summary>
        protected const float DisturbanceVelocityScale = 1;


        #region Public Inspector Properties

        /// <summary>
        /// When left empty, the TouchCollider property falls back to the first Collider2D found in
        /// the children.
        /// </summary>
        [SerializeField] protected Collider2D  m_TouchCollider;
        [SerializeField] protected int         m_TouchPriority;

        [SerializeField] protected Transform   m_Nipple;
        /// <summary>
        /// Layers that the two surface linecasts in SetMilkSurfaceLine can hit.
        /// </summary>
        [SerializeField] protected LayerMask   m_MilkMask;
        /// <summary>
        /// When left empty, MilkCollider falls back to PhysicsCollider; its bounds height sizes
        /// MaxWidth and the surface offset.
        /// </summary>
        [SerializeField] protected Collider2D  m_MilkCollider;

        [SerializeField] protected Transform   m_BottleTransform;

        [SerializeField] protected Collider2D  m_PhysicsCollider;

        [SerializeField] protected MeshRenderer m_StencilRenderer;

        /// <summary>
        /// Fraction of milk left; IsEmpty is true at 0 and drinking lowers it toward 0.
        /// </summary>
        [SerializeField, Range(0f, 1f)]      protected float m_FillPercent;

        /// <summary>
        /// MilkLevelMin and MilkLevelMax are fractions of the milk collider height that give the
        /// surface height relative to the bottle's position, for an empty and a full bottle; Reset
        /// sets them to -0.42 and -0.35.
        /// </summary>
        [SerializeField, Range(-0.5f, 0.5f)] protected float m_MilkLevelMin;
        [SerializeField, Range(-0.5f, 0.5f)] protected float m_MilkLevelMax;

        #endregion


        #region Component Accessors

        [NonSerialized] protected Transform m_Transform;
        public virtual Transform Transform
        {
            get
            {
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }

        [NonSerialized] protected MeshRenderer m_MeshRenderer;
        public virtual MeshRenderer MeshRenderer
        {
            get
            {
                m_MeshRenderer = m_MeshRenderer ?? GetComponentInChildren<MeshRenderer>();
                return m_MeshRenderer;
            }
        }

        [NonSerialized] protected Rigidbody2D m_Rigidbody;
        public virtual Rigidbody2D Rigidbody
        {
            get
            {
                m_Rigidbody = m_Rigidbody ?? GetComponent<Rigidbody2D>();
                return m_Rigidbody;
            }
        }

        [NonSerialized] protected Milk m_Milk;
        protected Milk Milk
        {
            get
            {
                m_Milk = m_Milk ?? Transform.GetComponentInChildren<Milk>();
                return m_Milk;
            }
        }

        [NonSerialized] protected MilkParticles m_MilkParticles;
        protected MilkParticles MilkParticles
        {
            get
            {
                m_MilkParticles = m_MilkParticles ?? GetComponentInChildren<MilkParticles>();
                return m_MilkParticles;
            }
        }

        #endregion


        #region Public Runtime Properties

        public virtual Transform BottleTransform { get { return m_BottleTransform; } }

        public virtual BabyPuppet.MoodKey Appeal { get; protected set; }

        /// <summary>
        /// Changes go through the State property so that the change handlers run.
        /// </summary>
        [NonSerialized] protected BottleState   m_State = BottleState.Unknown;
        public virtual BottleState State
        {
            get
            {
                return m_State;
            }
            // A value equal to the current state does nothing. The old state is still stored while
            // OnStateWillChange runs. StateStartTime and StateFlag are reset before
            // OnStateDidChange runs, so each new state starts its timer and flag fresh.
            protected set
            {
                var oldState = m_State;
                var newState = value;

                if (oldState != newState)
                {
                    OnStateWillChange(oldState, newState);
                    m_State = value;
                    StateStartTime = Time.time;
                    StateFlag = false;
                    OnStateDidChange(oldState, newState);
                }
            }
        }


        public virtual float StateStartTime { get; protected set; }
        /// <summary>
        /// Seconds since the last state change; Dynamic waits on it before asking a tentacle for
        /// pickup, and Drinking compares it to the drinking time.
        /// </summary>
        public virtual float StateTime { get { return Time.time - StateStartTime; } }

        public virtual float FloorY { get { return Scene.FloorY; } }

        public virtual bool IsEmpty { get { return FillPercent <= 0; } }
        /// <summary>
        /// Set in Start from whether the nipple, milk and stencil renderer exist; it gates handing
        /// the bottle over, tentacle pickup and all milk updates.
        /// </summary>
        public virtual bool IsDrinkable { get; set; }

        public virtual float BottleRotation
        {
            get
            {
                // Euler z angle in degrees, in the 0 to 360 range Unity returns; the Update checks
                // compare it to target angles by plain difference.
                return BottleTransform.eulerAngles.z;
            }
            protected set
            {
                var eulerAngles = BottleTransform.eulerAngles;
                eulerAngles.z = value;
                BottleTransform.eulerAngles = eulerAngles;
            }
        }

        public virtual Tentacle Tentacle { get; protected set; }

        public virtual float MilkLevelMin { get { return m_MilkLevelMin; } }
        public virtual float MilkLevelMax { get { return m_MilkLevelMax; } }

        public virtual Transform Nipple { get { return m_Nipple; } }

        protected float LastVisible { get; set; }

        protected Vector3 LastPosition { get; set; }

        /// <summary>
        /// Stored in the Rigidbody even while it is kinematic, so the value set by dragging or
        /// smoothing is still there for the release checks and the milk code.
        /// </summary>
        protected Vector3 Velocity
        {
            get
            {
                return Rigidbody.velocity;
            }
            set
            {
                Rigidbody.velocity = value;
            }
        }

        #endregion
        #region Public Movement Properties

        public virtual Collider2D TouchCollider
        {
            get
            {
                m_TouchCollider = m_TouchCollider ?? GetComponentInChildren<Collider2D>();
                return m_TouchCollider;
            }
        }

        public virtual Collider2D MilkCollider
        {
            get
            {
                m_MilkCollider = m_MilkCollider ?? PhysicsCollider;
                return m_MilkCollider;
            }
        }

        /// <summary>
        /// Falls back to the first non-trigger Collider2D in the children; the result stays null if
        /// there is none.
        /// </summary>
        public virtual Collider2D PhysicsCollider
        {
            get
            {
                if (!m_PhysicsCollider)
                {
                    foreach (var collider in GetComponentsInChildren<Collider2D>())
                    {
                        if (!collider.isTrigger)
                        {
                            m_PhysicsCollider = collider;
                            break;
                        }
                    }
                }
                return m_PhysicsCollider;
            }
        }

        public virtual MeshRenderer StencilRenderer { get { return m_StencilRenderer; } }

        public virtual SagoTouch.Touch Touch { get; set; }

        public virtual Vector2 TouchOffset { get; protected set; }

        public virtual int TouchPriority { get { return m_TouchPriority; } }

        /// <summary>
        /// The setter ignores a change to the same state, so an attached bottle first drops to
        /// Unknown. That detour runs the attached exit, which reparents the bottle while the old
        /// tentacle is still set. The new tentacle is then stored, and re-entering the attached
        /// state parents the bottle to it and links it. With snap, the bottle jumps straight to the
        /// attach point instead of easing there.
        /// </summary>
        public void Attach(Tentacle tentacle, bool snap)
        {
            if (State == BottleState.AttachedToTentacle)
            {
                State = BottleState.Unknown;
            }

            Tentacle = tentacle;
            State = BottleState.AttachedToTentacle;

            if (snap)
            {
                UpdateTentaclePosition(false);
            }
        }

        /// <summary>
        /// Only acts on an attached bottle: it becomes Dragging if a touch still holds it and
        /// Dynamic otherwise.
        /// </summary>
        public void Detach()
        {
            if (State == BottleState.AttachedToTentacle)
            {
                if (Touch == null)
                {
                    State = BottleState.Dynamic;
                }
                else
                {
                    State = BottleState.Dragging;
                }
            }
        }

        public Vector3 TouchToWorldPoint(SagoTouch.Touch touch)
        {
            return CameraUtils.TouchToWorldPoint(touch, Transform, Scene.Camera);
        }

        /// <summary>
        /// Claims the touch only when none is held and the point lies inside TouchCollider;
        /// returning true reports the claim to the dispatcher. The grab point is kept in local
        /// space so that OnTouchMoved can keep that spot under the finger.
        /// </summary>
        public virtual bool OnTouchBegan(SagoTouch.Touch touch)
        {
            if (Touch == null)
            {
                var worldPoint = (Vector2)TouchToWorldPoint(touch);
                if (TouchCollider.OverlapPoint(worldPoint))
                {
                    Touch = touch;
                    TouchOffset = Transform.InverseTransformPoint(worldPoint);

                    DrinkSoundController.Instance.GrabBottle();

                    State = BottleState.Dragging;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each call moves the bottle a quarter of the gap between the finger and the grab point,
        /// and never below the floor. For example, a finger 1 unit right of the grab point moves
        /// the bottle 0.25 right. That step divided by the frame time becomes the velocity, clamped
        /// to ±10 per axis: 0.25 at 1/60 s gives 15, which is stored as 10. The velocity feeds the
        /// release checks and the milk sloshing.
        /// </summary>
        public virtual void OnTouchMoved(SagoTouch.Touch touch)
        {
            Scene.OnDragBottle(this);

            var position = TouchToWorldPoint(touch);

            var offsetPosition = Transform.TransformPoint(TouchOffset);
            // A quarter of the gap per call, rather than the whole gap, makes the bottle trail the
            // finger smoothly.
            var targetPosition = (position - offsetPosition) * 0.25f;
            var transformPosition = Transform.position + targetPosition;
            transformPosition.y = Mathf.Max(transformPosition.y, FloorY);
            Transform.position = transformPosition;

            BottleTransform.rotation = GetRotationTowardsPuppet();

            var velocity = targetPosition / Time.deltaTime;
            Velocity = new Vector3(Mathf.Clamp(velocity.x, -10f, 10f), Mathf.Clamp(velocity.y, -10f, 10f), 0f);
        }

        /// <summary>
        /// The checks run in order: first a hand-over to the baby, then a free tentacle in reach,
        /// then a physics drop. Only the touch that grabbed the bottle is handled.
        /// </summary>
        public virtual void OnTouchEnded(SagoTouch.Touch touch)
        {
            if (touch == Touch)
            {
                if (!PuppetMaster.IsDrinking && IsDrinkable)
                {
                    // Handing over needs a slow release, under 2 units/s (sqrMagnitude < 4), inside
                    // the give-bottle area.
                    if (Velocity.sqrMagnitude < 4f &&
                        PuppetMaster.GiveBottleCollider.OverlapPoint(Transform.position))
                    {
                        State = BottleState.PrepareToDrink;
                        return;
                    }
                }

                Tentacle candidate = null;
                // Takes the first tentacle that holds no bottle and whose attach point is within
                // 0.4 units, compared as a squared distance against 0.16.
                foreach (var tentacle in Tentacle.All)
                {
                    if (tentacle.IsHoldingBottle)
                    {
						continue;
					}

                    var sqrDistance = ((Vector2)Transform.position - (Vector2)tentacle.AttachPoint).sqrMagnitude;
                    if (sqrDistance < 0.4f * 0.4f)
                    {
                        candidate = tentacle;
                        break;
                    }
                }

                if (candidate)
                {
                    Tentacle = candidate;
                    State = BottleState.AttachedToTentacle;
                }
                else
                {
                    // A release faster than about 1.41 units/s (squared speed above 2) counts as a
                    // throw and plays its sound.
                    if (Velocity.sqrMagnitude > 2)
                    {
                        DrinkSoundController.Instance.ThrowAway();
                    }

                    State = BottleState.Dynamic;
                }
            }
        }

        /// <summary>
        /// A cancelled touch is treated exactly like a release.
        /// </summary>
        public virtual void OnTouchCancelled(SagoTouch.Touch touch)
        {
            OnTouchEnded(touch);
        }

        #endregion
        #region Lifecycle Events

        public virtual float FillPercent
        {
            get
            {
                return m_FillPercent;
            }
            protected set
            {
                m_FillPercent = value;
            }
        }

        [NonSerialized] protected float m_AngularVelocity;

        [NonSerialized] protected DepthGroup m_DepthGroup;
        public virtual DepthGroup DepthGroup
        {
            get
            {
                return m_DepthGroup;
            }
            set
            {
                m_DepthGroup = value;
            }
        }

        [NonSerialized] protected Transform m_DrinkTarget;
        /// <summary>
        /// Created on first use as a child of the PuppetMaster, rotated to the scene's drinking
        /// angle. That rotation is the drinking target angle, and TargetDrinkingPosition moves the
        /// object to the mouth. OnDestroy destroys it.
        /// </summary>
        public virtual Transform DrinkTarget
        {
            get
            {
                if (m_DrinkTarget == null)
                {
                    m_DrinkTarget             = new GameObject( "Drink Target" ).GetComponent<Transform>();
                    m_DrinkTarget.parent      = PuppetMaster.Transform;
                    m_DrinkTarget.eulerAngles = new Vector3(0f, 0f, Scene.DrinkingAngle);
                }
                return m_DrinkTarget;
            }
        }

		[NonSerialized] protected PuppetMaster m_PuppetMaster;

		public virtual DrinkSceneController Scene
        {
            get
            {
                return Activity.ActivitySceneController.Current as DrinkSceneController;
            }
        }

        /// <summary>
        /// Inspector defaults, applied when the component is added or reset in the editor.
        /// </summary>
        public virtual void Reset()
        {
            m_TouchPriority = 20;

            m_FillPercent   = 1f;
            m_MilkLevelMin  = -0.42f;
            m_MilkLevelMax  = -0.35f;
        }

        /// <summary>
        /// Draws a 150 by 72 pixel box centred above the top of the touch collider, listing state,
        /// appeal, tentacle name and disturbance level. The y value is flipped because GUI
        /// coordinates run down from the top of the screen.
        /// </summary>
        private void DebugOnGUI()
        {
            if (Scene == null || Scene.Camera == null)
            {
                return;
            }

            var camera = Scene.Camera;

            var bounds = TouchCollider.bounds;
            var cornerScreenPosition = camera.WorldToScreenPoint(new Vector3(bounds.center.x, bounds.max.y, bounds.center.z));
            var debugArea = new Rect(cornerScreenPosition.x - 75f, Screen.height - cornerScreenPosition.y - 72f, 2 * 75f, 72f);

            if ((debugArea.max.x >= 0 || debugArea.min.x <= Screen.width) &&
                (debugArea.max.y >= 0 || debugArea.min.y <= Screen.height))
            {
                GUILayout.BeginArea(debugArea, GUI.skin.box);
                    GUILayout.Label(string.Format("{0}\n{1}\n{2}\n{3}", State, Appeal, Tentacle ? Tentacle.name : "none", MilkDisturbanceLevel));
                GUILayout.EndArea();
            }
        }

        /// <summary>
        /// Registers for touches only in play mode, at the inspector priority; OnDisable removes
        /// the registration again.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (TouchDispatcher.Instance && Application.isPlaying)
            {
                TouchDispatcher.Instance.Add(this, TouchPriority, true);
            }
        }

        protected virtual void OnDisable()
        {
            if (TouchDispatcher.Instance)
            {
                TouchDispatcher.Instance.Remove(this);
            }
        }

        /// <summary>
        /// Must run before the milk methods do useful work, because it records the sizes and
        /// offsets they use. Those values are set only for drinkable bottles.
        /// </summary>
        protected virtual void Start()
        {
            if (BottleTransform == null)
            {
                Debug.LogWarning("No bottom transform set in " + name, this);
            }

            IsDrinkable = Nipple && Milk && StencilRenderer;
            if (IsDrinkable)
            {
                // The horizontal surface line is 1.1 times the milk collider's height, so it spans
                // past the milk on both sides.
                MaxWidth = MilkCollider.bounds.size.y * 1.1f;
                // Recorded once so that StabilizeMilk can hold the milk at this offset however the
                // bottle turns.
                MilkToBottleOffset = BottleTransform.position - Milk.Transform.position;
                // Overrides the inspector value: every drinkable bottle starts full.
                FillPercent = 1f;
            }

            // Attach may already have set a state before Start runs; only a bottle still in
            // Unknown falls back to physics.
            if (State == BottleState.Unknown)
            {
                State = BottleState.Dynamic;
            }

            LastVisible = Time.time;
            LastPosition = Transform.position;

            // Runs after Appeal and IsDrinkable are known, because it chooses the appeal and
            // materials from them.
            InitializeMaterials();
        }

        protected virtual void Update()
        {
            switch (State)
            {
                case BottleState.Unknown:
                    break;
                case BottleState.AttachedToTentacle:
                    // Until StateFlag is set, the bottle eases toward the attach point. Once it is
                    // within about 0.22 units (squared distance 0.05) and 0.5 degrees, it snaps
                    // there every frame and derives its velocity from that movement.
                    UpdateTentaclePosition(!StateFlag);
                    if (!StateFlag)
                    {
                        var sqrDistance = ((Vector2)Tentacle.AttachPoint - (Vector2)Transform.position).sqrMagnitude;
                        if (sqrDistance < 0.05f && Mathf.Abs(BottleRotation - Tentacle.AttachAngle) < 0.5f)
                        {
                            StateFlag = true;
                        }
                    }
                    else
                    {
                        UpdateKinematicVelocity();
                    }
                    break;
                case BottleState.Dynamic:
                    // Waits 2 seconds in physics and needs to be on screen before asking for a
                    // tentacle. StateFlag keeps it from asking again until the state changes.
                    if (!StateFlag && StateTime > 2f && MeshRenderer.isVisible && IsDrinkable)
                    {
                        StateFlag = FindTentacleToPickMeUp();
                    }
                    break;
                case BottleState.PrepareToDrink:
                    // The eased update runs first, which moves DrinkTarget to the mouth, so the
                    // arrival check below compares against this frame's target.
                    UpdateDrinkingPosition(true);
                    if (IsInTargetDrinkingPosition)
                    {
                        State = BottleState.Drinking;
                    }
                    break;
                case BottleState.Drinking:
                    UpdateDrinkingPosition(false);
                    
                    var appealData = PuppetMaster.DrinkAmounts[Appeal];
                    var drinkingTime = appealData.Time;
                    // The rate empties Amount over Time seconds. For example, an Amount of 0.5
                    // over 5 seconds gives 0.1 per second, so a full bottle is at 0.5 when it goes
                    // back to Dynamic.
                    var drinkRate = appealData.Amount / drinkingTime;
                    
                    if (!IsEmpty && StateTime < drinkingTime)
                    {
                        FillPercent = Mathf.Clamp01(FillPercent - drinkRate * Time.deltaTime);
                    }
                    else
                    {
                        // Leftovers under 2 percent are set to exactly 0 and the milk is hidden,
                        // so an almost-empty bottle reads as empty.
                        if (FillPercent < 0.02f)
                        {
                            FillPercent = 0f;
                            Milk.gameObject.SetActive(false);
                        }
                        State = BottleState.Dynamic;
                    }

                    UpdateKinematicVelocity();

                    break;
                case BottleState.Dragging:
                    break;
            }

            // These two calls run in every state, after the per-state step.
            UpdateVisibility();
            UpdateMilk();
        }

        /// <summary>
        /// Releases what the bottle holds: the milk material set, the tentacle link, the drink
        /// target object and its depth group. Die calls this directly before Destroy, and nulling
        /// MilkMaterialSet keeps a later call from returning the same set twice.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (Scene && MilkMaterialSet != null)
            {
                Scene.ReturnMilkMaterialSet(MilkMaterialSet);
                MilkMaterialSet = null;
            }

            if (Tentacle != null)
            {
                Tentacle.ClearBottle(this);
            }

            if (m_DrinkTarget != null)
            {
                Destroy(m_DrinkTarget.gameObject);
            }

            SetDepthGroup(null);
        }

        /// <summary>
        /// Per-state flag, cleared on every change. In AttachedToTentacle it means the bottle has
        /// reached the attach point; in Dynamic it means a tentacle has been asked to pick it up.
        /// </summary>
        bool StateFlag { get; set; }

        protected PuppetMaster PuppetMaster
        {
            get
            {
                m_PuppetMaster = m_PuppetMaster ?? Scene.PuppetMaster;
                return m_PuppetMaster;
            }
        }

        protected BabyPuppet.Puppet Puppet
        {
            get
            {
                return PuppetMaster.Puppet;
            }
        }

        /// <summary>
        /// Plays the floor hit sound only for impacts faster than 1 unit/s.
        /// </summary>
        void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.relativeVelocity.magnitude > 1)
            {
                DrinkSoundController.Instance.HitFloor();
            }
        }

        #endregion

        #region States and Behaviour

        /// <summary>
        /// Getting this value moves DrinkTarget to the mouth plus the puppet's custom offset, as a
        /// side effect. It then finds the nipple's offset in BottleTransform space and applies it,
        /// negated, through DrinkTarget's rotation. This places the bottle so that, once turned to
        /// the target angle, the nipple lands on the mouth. The z value is lowered by 0.05.
        /// </summary>
        Vector3 TargetDrinkingPosition
        {
            get
            {
                DrinkTarget.position = MouthTransform.position + (Vector3)PuppetMaster.CustomMouthOffset;
                var localOffset = BottleTransform.InverseTransformPoint(Nipple.position);
                var drinkingPosition = DrinkTarget.TransformPoint(-localOffset);
                drinkingPosition.z -= 0.05f;
                return drinkingPosition;
            }
        }

        float TargetDrinkingRotation
        {
            get
            {
                return DrinkTarget.eulerAngles.z;
            }
        }

        /// <summary>
        /// Arrival means the nipple is within about 0.22 units of the target (squared distance
        /// 0.05) and the bottle is within 5 degrees of the target angle.
        /// </summary>
        bool IsInTargetDrinkingPosition
        {
            get
            {
                return (((Vector2)DrinkTarget.position - (Vector2)Nipple.position).sqrMagnitude < 0.05f &&
                        Mathf.Abs(BottleRotation - TargetDrinkingRotation) < 5);
            }
        }

        protected void OnStateWillChange(BottleState oldState, BottleState newState)
        {
            switch (oldState)
            {
                // Collisions stay off in every state except Dynamic, which turns them back on.
                case BottleState.Unknown:
                    PhysicsCollider.enabled = false;
                    break;
                case BottleState.AttachedToTentacle:
                    // Leaving a tentacle moves the bottle up to the tentacle's parent; if there is
                    // no tentacle it moves to its own grandparent, or else to the scene root.
                    if (Tentacle && Tentacle.Transform)
                    {
                        Transform.parent = Tentacle.Transform.parent;
                    }
                    else if (Transform.parent && Transform.parent.parent)
                    {
                        Transform.parent = Transform.parent.parent;
                    }
                    else
                    {
                        Transform.parent = Scene.Transform;
                    }

                    // Only a player grab from the tentacle counts as picking up the bottle; other
                    // exits send no notice.
                    if (newState == BottleState.Dragging)
                    {
                        PuppetMaster.OnPickupBottle(this);
                    }
                    break;
                case BottleState.Dynamic:
                    // The bottle leaves physics control so that the drag, tentacle or mouth code
                    // can place it directly.
                    Rigidbody.isKinematic = true;
                    PhysicsCollider.enabled = false;

                    if (newState == BottleState.Dragging)
                    {
                        PuppetMaster.OnPickupBottle(this);
                    }
                    break;
                case BottleState.PrepareToDrink:
                case BottleState.Drinking:
                    // Pulling the bottle away counts as the player ending the drink; any other
                    // exit but the start of drinking is the baby finishing.
                    if (newState == BottleState.Dragging)
                    {
                        PuppetMaster.OnDrinkEndByPlayer(this);
                    }
                    else if (newState != BottleState.Drinking)
                    {
                        PuppetMaster.OnDrinkEndByBaby(this);
                    }
                    break;
                case BottleState.Dragging:
                    // A release that hands the bottle to the baby goes to PrepareToDrink and skips
                    // the drop notice. Every exit from Dragging clears the touch so that a new one
                    // can be claimed.
                    if (newState != BottleState.PrepareToDrink)
                    {
                        PuppetMaster.OnDropBottle(this);
                    }
                    Touch = null;
                    break;
            }
        }

        protected void OnStateDidChange(BottleState oldState, BottleState newState)
        {
            switch (newState)
            {
                case BottleState.Unknown:
                    break;
                case BottleState.AttachedToTentacle:
                    SetDepthGroup(null);
                    // Parenting to the tentacle's start transform makes the bottle follow the
                    // tentacle's motion; setting the link back lets the tentacle know which bottle
                    // it holds.
                    Transform.parent = Tentacle.StartTransform;
                    Tentacle.Bottle = this;
                    break;
                case BottleState.Dynamic:
                    // A dropped bottle joins the scene's dropped depth group and goes back to
                    // physics.
                    SetDepthGroup(Scene.DepthGroupDropped);
                    Rigidbody.isKinematic = false;
                    PhysicsCollider.enabled = true;
                    break;
                case BottleState.PrepareToDrink:
                    SetDepthGroup(null);

                    PuppetMaster.OnGiveBottle(this);
                    break;
                case BottleState.Drinking:
                    SetDepthGroup(null);

                    PuppetMaster.OnDrink(this);
                    break;
                case BottleState.Dragging:
                    SetDepthGroup(Scene.DepthGroupDragging);

                    // A bottle pulled off a tentacle makes that tentacle follow it. A tentacle
                    // that was only reaching for the bottle has its reach timer stopped instead.
                    if (oldState == BottleState.AttachedToTentacle && Tentacle)
                    {
                        Tentacle.StartFollowingBottle();
                    }
                    else if (Tentacle != null)
                    {
                        Tentacle.StopReachForBottleTimer();
                    }
                    break;
            }
        }

        /// <summary>
        /// The eased mode uses SmoothDamp with a 0.15 s smoothing time. Velocity doubles as
        /// SmoothDamp's state, so the speed carries over between frames and shows in the milk code.
        /// The rotation keeps its own state in m_AngularVelocity.
        /// </summary>
        void UpdatePosition(Vector3 targetPosition, float targetRotation, bool animated)
        {
            if (animated)
            {
                const float posTime = 0.15f;

                var velocity = Velocity;
                Transform.position = Vector3.SmoothDamp(Transform.position, targetPosition, ref velocity, posTime);
                Velocity = velocity;

                BottleRotation = Mathf.SmoothDampAngle(BottleRotation, targetRotation, ref m_AngularVelocity, posTime);
            }
            else
            {
                Transform.position = targetPosition;
                BottleRotation = targetRotation;
            }
        }

        void UpdateTentaclePosition(bool animated)
        {
            var targetPosition = Tentacle.AttachPoint;
            var targetRotation = Tentacle.AttachAngle;

            UpdatePosition(targetPosition, targetRotation, animated);
        }

        void UpdateDrinkingPosition(bool animated)
        {
            var targetPosition = TargetDrinkingPosition;
            var targetRotation = TargetDrinkingRotation;

            UpdatePosition(targetPosition, targetRotation, animated);
        }

        /// <summary>
        /// The horizontal offset from the puppet is clamped to -1..1 and mapped to 0..1. That value
        /// then blends between 330 and 390 degrees by the shortest path, which runs through 0. For
        /// example, an offset of -1 gives 330 (tilted -30), 0 gives upright and 1 gives 30.
        /// </summary>
        Quaternion GetRotationTowardsPuppet()
        {
            var rotationA = Quaternion.Euler(new Vector3(0f, 0f, 330f));
            var rotationB = Quaternion.Euler(new Vector3(0f, 0f, 390f));

            const float MinX = -1;
            const float MaxX = 1;

            float x = Mathf.Clamp(Transform.position.x - Puppet.Transform.position.x, MinX, MaxX);

            float magicX = (x + 1f) / 2f;

            return Quaternion.Slerp(rotationA, rotationB, magicX);
        }

        /// <summary>
        /// A kinematic body reports no motion of its own, so its velocity is taken from the
        /// distance moved since the last frame. LastPosition is updated in both cases, so switching
        /// to kinematic later does not produce a jump.
        /// </summary>
        void UpdateKinematicVelocity()
        {
            if (Rigidbody.isKinematic)
            {
                var velocity = Transform.position - LastPosition;
                Velocity = velocity / Time.deltaTime;
            }
            LastPosition = Transform.position;
        }

        void UpdateVisibility()
        {
            if (MeshRenderer.isVisible)
            {
                LastVisible = Time.time;
            }
            else
            {
                // After more than 2 seconds off screen, the first tentacle that holds this bottle
                // or none starts a new-bottle animation. The bottle is then destroyed, even if no
                // such tentacle exists.
                if (Time.time - LastVisible > 2f)
                {
                    // Check if there're any tentacles holding this bottle, if so, let that tentacle do a slow start
                    var replacementFound = false;
                    foreach (var tentacle in Tentacle.All)
                    {
                        if (tentacle.Bottle == this || tentacle.Bottle == null)
                        {
                            tentacle.StartNewBottleAnimation();
                            replacementFound = true;
                            break;
                        }
                    }

                    if (!replacementFound)
                    {
                        Debug.LogError("No replacement found for " + name, this);
                    }

                    Die();
                }
            }
        }

        public void Die()
        {
            OnDestroy();
            Destroy(gameObject);
        }

        #endregion

        #region Milk

        protected UnityEngine.Transform MouthTransform
        {
            get
            {
                return Puppet.Face.PartsByKey[FacePartKey.Mouth].Transform;
            }
        }

        /// <summary>
        /// Length of the horizontal line used to find the milk surface, set in Start.
        /// </summary>
        float MaxWidth { get; set; }

        Vector3 MilkToBottleOffset { get; set; }

        /// <summary>
        /// Sloshing amount passed to Milk. It decays each frame, grows with speed and is capped by
        /// the fill level.
        /// </summary>
        float MilkDisturbanceLevel { get; set; }

        /// <summary>
        /// Reserved from the scene in InitializeMaterials and handed back in OnDestroy.
        /// </summary>
        DrinkSceneController.MilkMaterialSet MilkMaterialSet { get; set; }

        /// <summary>
        /// Order matters: the surface line is set first, and the disturbance decays before this
        /// frame's motion is added and passed on.
        /// </summary>
        void UpdateMilk()
        {
            CheckIfShouldPlayParticles();
            SetMilkSurfaceLine();
            DecayDisturbanceLevel();
            SetMilkDisturbance();
            StabilizeMilk();
        }

        void CheckIfShouldPlayParticles()
        {
            if (State != BottleState.Drinking &&
                    !IsEmpty &&
                    State != BottleState.AttachedToTentacle &&
                    IsDrinkable)
            {
                // The threshold is 0.125 units per frame, expressed as a speed; at 1/60 s that is
                // 7.5 units/s. A spin faster than 2.5 also squirts while physics drives the
                // bottle. Particles and sound are triggered on every frame the condition holds.
                var velocityThreshold = 0.125f / Time.deltaTime;

                if (Velocity.sqrMagnitude > velocityThreshold * velocityThreshold ||
                        (!Rigidbody.isKinematic && Mathf.Abs(Rigidbody.angularVelocity) > 2.5f))
                {
                    MilkParticles.Play();
                    DrinkSoundController.Instance.Squirt();
                }
            }
        }

        void GetPenetrationLine(ref Vector2 start, ref Vector2 end)
        {
            var position        = Transform.position;
            var bounds          = MilkCollider.bounds;
            // The surface sits at a fraction of the milk collider height, blended from empty to
            // full. For example, with a height of 1 and a fill of 0.5, it is 0.385 units below the
            // bottle's position.
            var penetrationDist = Mathf.Lerp(MilkLevelMin, MilkLevelMax, FillPercent) * bounds.size.y;

            start = new Vector3(position.x - MaxWidth * 0.5f, position.y + penetrationDist);
            end   = new Vector3(start.x + MaxWidth,           start.y);

            SagoDebug.Debug.DrawCross(start, Color.red, 0.1f);
            SagoDebug.Debug.DrawCross(end,   Color.red, 0.1f);
        }

        void SetMilkSurfaceLine()
        {
            if (IsDrinkable)
            {
                var penetrationStart = new Vector2();
                var penetrationEnd   = new Vector2();
                GetPenetrationLine(ref penetrationStart, ref penetrationEnd);

                // Two casts along the same line, one from each end, give the entry point on each
                // side of the milk shape on the milk layer. These two points become the surface
                // line.
                var hit    = Physics2D.Linecast(penetrationStart, penetrationEnd, m_MilkMask.value);
                var oHit   = Physics2D.Linecast(penetrationEnd, penetrationStart, m_MilkMask.value);

                var top    = hit.point;
                var bottom = oHit.point;

                Milk.Surface = new Milk.SurfaceLine(top, bottom);
            }
        }

        void DecayDisturbanceLevel()
        {
            if (IsDrinkable)
            {
                // Keeps a fraction (1 - 0.9 × frame time) each frame, about 0.985 at 60 fps, so
                // the sloshing dies out over a few seconds.
                MilkDisturbanceLevel = Mathf.Clamp01(MilkDisturbanceLevel * (1f - 0.9f * Time.deltaTime));
            }
        }

        void SetMilkDisturbance()
        {
            if (IsDrinkable)
            {
                MilkDisturbanceLevel += ((Vector2) Velocity).sqrMagnitude * Time.deltaTime * DisturbanceVelocityScale;
                // The cap follows the fill level but never drops below 0.1, so a nearly empty
                // bottle can still slosh a little.
                MilkDisturbanceLevel  = Mathf.Clamp(MilkDisturbanceLevel, 0f, Mathf.Clamp(FillPercent, 0.1f, 1f));
                Milk.SetDisturbanceLevel(MilkDisturbanceLevel);
            }
        }

        void StabilizeMilk()
        {
            if (IsDrinkable)
            {
                // Keeps the milk upright and at its recorded offset from the bottle, however the
                // bottle turns.
                Milk.Transform.rotation = Quaternion.identity;
                Milk.Transform.position = BottleTransform.position - MilkToBottleOffset;
            }
        }

        bool FindTentacleToPickMeUp()
        {
            // Picks the first tentacle already linked to this bottle, or else one with no bottle.
            // Both sides of the link are set and the tentacle starts its reach timer.
            var freeTentacle = Tentacle.All.FirstOrDefault(t => t.Bottle == this || t.Bottle == null);
            if (freeTentacle)
            {
                Tentacle       = freeTentacle;
                Tentacle.Bottle = this;
                Tentacle.StartReachForBottleTimer();
                return true;
            }

            return false;
        }

        void InitializeMaterials()
        {
            if (IsDrinkable)
            {
                // Each drinkable bottle gets its own stencil and milk materials from the scene's
                // pool, and then takes the scene's next milk colour and that colour's appeal. A
                // bottle without milk gets the lowest appeal.
                MilkMaterialSet        = Scene.ReserveMilkMaterialSet();
                StencilRenderer.material = MilkMaterialSet.Stencil;
                Milk.Renderer.material   = MilkMaterialSet.Milk;

                var color = Scene.NextMilkColour;
                Milk.Renderer.material.color = color;
                MilkParticles.Color          = color;

                Appeal = Scene.CurrentMilkColorAppeal;
            }
            else
            {
                Appeal = BabyPuppet.MoodKey.VeryLow;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Null removes the bottle from its current group. A group it already belongs to is left
        /// and rejoined rather than skipped.
        /// </summary>
        protected void SetDepthGroup(DepthGroup depthGroup)
        {
            if (depthGroup == null)
            {
                if (DepthGroup)
                {
                    DepthGroup.RemoveElement(this);
                }
            }
            else
            {
                if (DepthGroup == depthGroup)
                {
                    depthGroup.RemoveElement(this);
                }
                depthGroup.AddElement(this);
            }
        }

        #endregion
    }
}
