/*
 * Drives one baby character in a side-scrolling world. It turns touches into picking the baby up,
 * dragging it and crawling after the finger. It runs a small hand-rolled physics step for falling
 * and bouncing onto a per-baby floor line, and it picks which mesh animation to play. Behaviour is
 * a state machine: the State setter calls OnStateWillChange and OnStateDidChange, which start
 * transition animations, and OnMeshAnimatorStop chains each finished transition into its loop or
 * moves the state on. Update dispatches per state to crawling, pseudo-physics, sleeping and
 * wandering logic, while a static registry of enabled babies backs Hero selection and the position
 * is saved and restored by baby name through WorldState.
 */
using BabyPuppet;
using SagoDebug;
using MelvoRo;
using SagoTouch;
using TalveLio;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = SagoDebug.Debug;
using Touch = SagoTouch.Touch;

namespace Babies.World
{
    /// <summary>
    /// Registered in All while enabled and added to the TouchDispatcher at TouchPriority, so it
    /// gets begin, move, end and cancel callbacks for single touches.
    /// </summary>
    public class WorldBaby : MonoBehaviour, ISingleTouchObserver
    {
        #region Delegates
        /// <summary>
        /// Signatures for the static hero-change notifications; both receive the previous hero and
        /// the new one, either of which may be null.
        /// </summary>
        public delegate void OnHeroDidChangeDelegate(WorldBaby oldHero, WorldBaby newHero);
        public delegate void OnHeroWillChangeDelegate(WorldBaby oldHero, WorldBaby newHero);
        #endregion

        #region Enums
        /// <summary>
        /// Behaviour states switched on by Update, OnStateDidChange and OnMeshAnimatorStop; Walking
        /// and Carrying get no per-frame work in Update, carrying being driven from OnTouchMoved
        /// instead.
        /// </summary>
        public enum WorldBabyState
        {
            /// <summary>
            /// Value before Start runs, and a transient reset step used by OnSceneTransitionedOut.
            /// </summary>
            Unknown,
            Sitting,
            Happy,
            ShakeItOff,
            Sleeping,
            Crawling,
            CrawlingFast,
            Walking,
            Carrying,
            Dropped,
        }
        #endregion

        #region Members
        protected const string ANIM_SITTING = "Sitting";
        protected const string ANIM_HAPPY = "Happy";
        protected const string ANIM_DROP_SHAKE_OFF = "DropShakeOff";
        protected const string ANIM_STANDING = "Standing";
        /// <summary>
        /// Names containing {0} are directional: GetAnimatorName fills {0} with Left or Right, so
        /// Crawling{0} becomes CrawlingLeft or CrawlingRight.
        /// </summary>
        protected const string DIR_ANIM_CRAWLING = "Crawling{0}";
        protected const string DIR_ANIM_CRAWLING_FAST = "FastCrawling{0}";
        protected const string DIR_ANIM_CRAWLING_TO_SITTING = "Crawling{0}ToSitting";
        protected const string DIR_ANIM_CRAWLING_TO_PICKUP = "Crawling{0}ToPickup";
        protected const string DIR_ANIM_DROP = "Drop{0}";
        protected const string DIR_ANIM_DROP_HIT_FLOOR = "Drop{0}HitFloor";
        protected const string DIR_ANIM_PICKED_UP = "PickedUp{0}";
        protected const string DIR_ANIM_SITTING_TO_CRAWLING = "SittingToCrawling{0}";
        protected const string DIR_ANIM_SITTING_TO_PICKUP = "SittingToPickup{0}";
        protected const string DIR_ANIM_SLEEPING = "Sleep{0}";
        protected const string DIR_ANIM_SLEEPING_TO_CRAWLING = "SleepToCrawling{0}";
        protected const string DIR_ANIM_SITTING_TO_SLEEPING = "SittingToSleep{0}";
        protected const string DIR_ANIM_SLEEPING_TO_SITTING = "Sleep{0}ToSitting";
        protected const string DIR_ANIM_SLEEPING_TO_PICKUP = "SleepToPickup{0}";

        /// <summary>
        /// Current hero, chosen lazily by the Hero getter and cleared by Deregister when that baby
        /// is disabled.
        /// </summary>
        protected static WorldBaby s_Hero = null;
        /// <summary>
        /// Filled by OnEnable and emptied by OnDisable, so disabled babies drop out of hero choice,
        /// the crawl-around check and IsAnyDragging.
        /// </summary>
        protected static List<WorldBaby> s_All = new List<WorldBaby>();

        [SerializeField] protected BabyName m_BabyName;
        /// <summary>
        /// Scale for crawling; CrawlingSpeed divides it by 60, or by 20 when crawling fast, to get
        /// a per-frame step.
        /// </summary>
        [SerializeField] protected float m_CrawlingSpeed = 1.0f;
        [Tooltip("Each baby has its own Y value for its portion of the floor")]
        [SerializeField] protected float m_FloorY;
        /// <summary>
        /// Passed to the TouchDispatcher only in OnEnable, so a change takes effect on the next
        /// enable.
        /// </summary>
        [SerializeField] protected int m_TouchPriority;
        /// <summary>
        /// Optional anchor for carrying; when unset, CarryOffset falls back to the baby's own
        /// transform, and CarryDiaper does the same for the object below.
        /// </summary>
        [SerializeField] protected GameObject m_CarryOffset;
        [SerializeField] protected GameObject m_CarryDiaperObject;
        /// <summary>
        /// Horizontal offset from the baby's origin to the point used for sleep checks
        /// (SleepPosition), also drawn as a gizmo.
        /// </summary>
        [SerializeField] protected float m_SleepCenterOffset;
        /// <summary>
        /// Its sign picks the facing when falling asleep, through Face.
        /// </summary>
        [SerializeField] protected float m_SleepDirection = 1;

        [System.NonSerialized] protected Transform m_CarryDiaperTransform;
        [System.NonSerialized] protected Transform m_CarryOffsetTransform;
        /// <summary>
        /// Rate of change of the carry diaper's y scale: held at -12 while carrying and then
        /// decreased by 8 per second, so the diaper shrinks faster and faster after release.
        /// </summary>
        [System.NonSerialized] protected float m_DiaperScaleSpeed;
        [System.NonSerialized] protected MeshAnimatorMultiplexer m_Mux;
        /// <summary>
        /// Smoothing state for Mathf.SmoothDampAngle, shared by the carry tilt in OnTouchMoved and
        /// the level-out in UpdatePseudoPhysics.
        /// </summary>
        [System.NonSerialized] protected float m_RotationSpeed;
        [System.NonSerialized] protected WorldBabyState m_State;
        [System.NonSerialized] protected Wrap m_TargetMovementWrap;
        [System.NonSerialized] protected Transform m_Transform;
        /// <summary>
        /// Units per second for the physics and carry steps, but while crawling Update adds it to
        /// Position once per frame.
        /// </summary>
        [System.NonSerialized] protected Vector3 m_Velocity;
        [System.NonSerialized] protected Wrap m_Wrap;
        [System.NonSerialized] protected WrapController m_WrapController;
        #endregion

        #region Properties
        public static List<WorldBaby> All { get { return s_All; } }
        /// <summary>
        /// With no hero set and at least one baby registered, picks the baby whose name matches
        /// ActivityBabyChooser.ActiveBaby, else a random registered baby with a warning; returns
        /// null when All is empty.
        /// </summary>
        public static WorldBaby Hero
        {
            get
            {
                if (!s_Hero && All != null && All.Count > 0)
                {
                    WorldBaby activeBaby = All.FirstOrDefault(b => b.BabyName == Activity.ActivityBabyChooser.ActiveBaby);

                    if (activeBaby)
                    {
                        Hero = activeBaby;
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("Couldn't find active baby {0}, using random",
                            Activity.ActivityBabyChooser.ActiveBaby));

                        Hero = All[Random.Range(0, All.Count)];
                    }
                }
                return s_Hero;
            }
            set
            {
                // Assigning the current hero again does nothing. Otherwise the old hero, the new
                // hero and the static listeners get the will-change call in that order, s_Hero is
                // set, then the same three get the did-change call.
                if (s_Hero != value)
                {
                    WorldBaby oldHero = s_Hero;

                    if (oldHero)
                    {
                        oldHero.OnHeroWillChangeInternal(oldHero, value);
                    }
                    if (value)
                    {
                        value.OnHeroWillChangeInternal(oldHero, value);
                    }
                    if (OnHeroWillChange != null)
                    {
                        OnHeroWillChange(oldHero, value);
                    }

                    s_Hero = value;

                    if (oldHero)
                    {
                        oldHero.OnHeroDidChangeInternal(oldHero, value);
                    }
                    if (value)
                    {
                        value.OnHeroDidChangeInternal(oldHero, value);
                    }
                    if (OnHeroDidChange != null)
                    {
                        OnHeroDidChange(oldHero, value);
                    }
                }
            }
        }
        /// <summary>
        /// Static hooks invoked by the Hero setter before and after the hero is replaced.
        /// </summary>
        public static OnHeroWillChangeDelegate OnHeroWillChange { get; set; }
        public static OnHeroDidChangeDelegate OnHeroDidChange { get; set; }
        /// <summary>
        /// True while any registered baby holds a touch; OnTouchEnded uses it so a release does not
        /// take the hero role during another baby's drag.
        /// </summary>
        public static bool IsAnyDragging { get { return All.Any(b => b.IsDragging); } }
        public virtual BabyName BabyName
        {
            get { return m_BabyName; }
            protected set { m_BabyName = value; }
        }
        public virtual Transform CarryDiaper
        {
            get
            {
                if (!m_CarryDiaperTransform)
                {
                    // Resolved once and cached; falls back to the baby's own transform when no
                    // diaper object is assigned.
                    m_CarryDiaperTransform = m_CarryDiaperObject ? m_CarryDiaperObject.transform : Transform;
                }
                return m_CarryDiaperTransform;
            }
        }
        public virtual Transform CarryOffset
        {
            get
            {
                if (!m_CarryOffsetTransform)
                {
                    m_CarryOffsetTransform = m_CarryOffset ? m_CarryOffset.transform : Transform;
                }
                return m_CarryOffsetTransform;
            }
        }
        /// <summary>
        /// Per-frame step used by Update while crawling. Example: with m_CrawlingSpeed 1, a normal
        /// crawl moves 1/60 ≈ 0.0167 units a frame and a fast crawl 1/20 = 0.05, which is 1 and 3
        /// units a second at 60 frames a second.
        /// </summary>
        public virtual float CrawlingSpeed { get { return m_CrawlingSpeed * (State == WorldBabyState.CrawlingFast ? 1.0f / 20 : 1.0f / 60); } }
        /// <summary>
        /// Taken from whichever animator the multiplexer is playing now, so the touch hit area
        /// follows the pose on screen.
        /// </summary>
        public virtual Collider2D CurrentCollider { get { return Mux.Animator.GetComponent<Collider2D>(); } }
        public virtual float FloorY
        {
            get { return m_FloorY; }
            set { m_FloorY = value; }
        }
        /// <summary>
        /// Exact float comparisons; reachable because UpdatePseudoPhysics pins y to FloorY and
        /// snaps small velocities to exactly zero. When true, UpdatePseudoPhysics returns at once.
        /// </summary>
        public virtual bool IsAtRest
        {
            get
            {
                return (Vector2)Velocity == Vector2.zero &&
                    Position.y == FloorY && Transform.eulerAngles.z == 0;
            }
        }
        /// <summary>
        /// A baby counts as dragging from an accepted OnTouchBegan until OnTouchEnded or the
        /// Unknown state clears Touch.
        /// </summary>
        public virtual bool IsDragging { get { return Touch != null; } }
        /// <summary>
        /// Gates crawling movement, wandering and sleeping; a baby still falling or bouncing is not
        /// grounded.
        /// </summary>
        public virtual bool IsGrounded { get { return Position.y == FloorY && Velocity.y == 0; } }
        /// <summary>
        /// False when no SleepingArea is current.
        /// </summary>
        public virtual bool IsInSleepingArea { get { return SleepingArea.Current && SleepingArea.Current.InRange(SleepPosition); } }
        /// <summary>
        /// Sitting, Happy and ShakeItOff all count as sitting for taps, crawl starts and the
        /// crawl-around check.
        /// </summary>
        public virtual bool IsSittingState { get { return State == WorldBabyState.Sitting || State == WorldBabyState.Happy || State == WorldBabyState.ShakeItOff; } }
        public virtual MeshAnimatorMultiplexer Mux
        {
            get
            {
                m_Mux = m_Mux ?? GetComponentInChildren<MeshAnimatorMultiplexer>();
                return m_Mux;
            }
        }
        /// <summary>
        /// Setting also calls RefreshPosition on the Wrap component so it tracks every move made
        /// through this property.
        /// </summary>
        public virtual Vector3 Position
        {
            get { return Transform.position; }
            set
            {
                Transform.position = value;
                Wrap.RefreshPosition();
            }
        }
        public virtual float SleepCenterOffset { get { return m_SleepCenterOffset; } }
        public virtual float SleepDirection { get { return m_SleepDirection; } }
        /// <summary>
        /// Same-state assignments are ignored, so no animation restarts. Otherwise
        /// OnStateWillChange still sees the old value in m_State, and StateStartTime is reset
        /// before OnStateDidChange runs.
        /// </summary>
        public virtual WorldBabyState State
        {
            get { return m_State; }
            protected set
            {
                WorldBabyState oldState = m_State;
                WorldBabyState newState = value;
                if (oldState == newState)
                {
                    return;
                }
                OnStateWillChange(oldState, newState);
                m_State = value;
                StateStartTime = Time.time;
                OnStateDidChange(oldState, newState);
            }
        }
        public virtual float StateStartTime { get; protected set; }
        /// <summary>
        /// Seconds spent in the current state; UpdateSleeping waits for 0.5 of them.
        /// </summary>
        public virtual float StateTime { get { return Time.time - StateStartTime; } }
        public virtual Touch Touch { get; protected set; }
        public virtual int TouchPriority
        {
            get { return m_TouchPriority; }
            protected set { m_TouchPriority = value; }
        }
        public virtual Transform Transform
        {
            get
            {
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }
        public virtual Vector3 Velocity
        {
            get { return m_Velocity; }
            protected set
            {
                // z is forced to 0 so motion stays in the 2D plane.
                m_Velocity = new Vector3(value.x, value.y, 0);
            }
        }
        public virtual Wrap Wrap
        {
            get
            {
                m_Wrap = m_Wrap ?? GetComponent<Wrap>();
                return m_Wrap;
            }
        }
        public virtual WrapController WrapController
        {
            get
            {
                m_WrapController = m_WrapController ?? GetComponentInParent<WrapController>();
                return m_WrapController;
            }
        }
        protected string CurrentAnimBaseName { get; set; }
        protected int Facing { get; set; }
        protected float IdleWanderingTime { get; set; }
        /// <summary>
        /// Hidden while carried with the touch low near the floor and the diaper almost collapsed.
        /// Otherwise shown during a drop while the diaper scale is above 0.1, during PickedUp, from
        /// frame 3 of SittingToPickup or SleepToPickup, and from frame 1 of CrawlingToPickup. The
        /// CarryDiaperLength call here also rotates CarryDiaper toward the touch.
        /// </summary>
        protected bool IsCarryDiaperVisible
        {
            get
            {
                if (State == WorldBabyState.Carrying && Touch != null &&
                    CarryDiaperLength() <= 0.1f &&
                    WorldTouchPosition(Touch).y < FloorY + CarryDiaper.localPosition.y + 0.1f)
                {
                    return false;
                }
                MeshAnimator animator = Mux.Animator;

                return State == WorldBabyState.Dropped && CarryDiaper.localScale.y > 0.1f ||
                    IsDirAnimator(animator, DIR_ANIM_PICKED_UP) ||
                    animator.CurrentIndex >= 3 && IsDirAnimator(animator, DIR_ANIM_SITTING_TO_PICKUP) ||
                    animator.CurrentIndex >= 1 && IsDirAnimator(animator, DIR_ANIM_CRAWLING_TO_PICKUP) ||
                    animator.CurrentIndex >= 3 && IsDirAnimator(animator, DIR_ANIM_SLEEPING_TO_PICKUP);
            }
        }
        protected bool IsCurrentAnimDirectional { get; set; }
        protected bool IsDistantFromCamera { get; set; }
        protected bool IsFollowingTouch { get; set; }
        protected float LastSleepTime { get; set; }
        /// <summary>
        /// Shared by all babies: maps a base name to its Left and Right animator names, filled on
        /// first use by IsDirAnimator.
        /// </summary>
        protected static Dictionary<string, HashSet<string>> DirAnimNameCache = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// Created on first use as a sibling GameObject under the baby's parent, holding a Wrap;
        /// its x marks where crawling should stop.
        /// </summary>
        protected Wrap TargetMovementWrap
        {
            get
            {
                if (!m_TargetMovementWrap)
                {
                    GameObject go = new GameObject(string.Format("MoveTarget{0}", name));
                    go.transform.parent = Transform.parent;
                    m_TargetMovementWrap = go.AddComponent<Wrap>();
                }
                return m_TargetMovementWrap;
            }
        }
        /// <summary>
        /// Read from DisplayPosition.x but written by moving the transform and calling
        /// RefreshPosition.
        /// </summary>
        protected float TargetMovementX
        {
            get { return TargetMovementWrap.DisplayPosition.x; }
            set
            {
                Vector3 p = TargetMovementWrap.Position;
                p.x = value;
                TargetMovementWrap.Transform.position = p;
                TargetMovementWrap.RefreshPosition();
            }
        }
        protected SleepingArea.SleepingSpot SleepingSpot { get; set; }
        /// <summary>
        /// World x used for every sleep-area and sleeping-spot check.
        /// </summary>
        protected float SleepPosition { get { return Position.x + SleepCenterOffset; } }
        #endregion

        #region Methods
        /// <summary>
        /// Key under which SaveToWorldState and RestoreFromWorldState keep the position, one key
        /// per baby name.
        /// </summary>
        public static string MakeWorldStateKey(BabyName babyName)
        {
            return string.Format("WorldBaby-{0}", babyName);
        }

        /// <summary>
        /// Makes this baby the hero after delay seconds, through a coroutine on this component.
        /// </summary>
        public void BecomeHero(float delay)
        {
            StartCoroutine(BecomeHeroAsync(delay));
        }

        /// <summary>
        /// Finger drags always ask for a fast crawl.
        /// </summary>
        public void MovementTouchUpdate(Touch touch)
        {
            Vector3 worldPos = WorldTouchPosition(touch);
            MovementTouchUpdate(worldPos.x, true);
        }

        /// <summary>
        /// Targets within 0.25 of the current x are ignored. While sleeping, or in the first 6
        /// frames of waking, the target is stored but a sleeping baby is only woken to Sitting, and
        /// crawling needs a later call. Sitting states start crawling at the requested speed, and a
        /// slow crawl is upgraded when fast is true; a fast crawl is never slowed here. Example: at
        /// x 2, a target of 2.2 does nothing, while 3 from Sitting starts Crawling toward 3.
        /// </summary>
        public void MovementTouchUpdate(float worldX, bool fast)
        {
            if (Mathf.Abs(worldX - Position.x) > 0.25f)
            {
                TargetMovementX = worldX;

                MeshAnimator cur = Mux.Animator;

                if (State == WorldBabyState.Sleeping ||
                    cur.CurrentIndex < 6 && IsDirAnimator(cur, DIR_ANIM_SLEEPING_TO_SITTING))
                {
                    if (State == WorldBabyState.Sleeping)
                    {
                        State = WorldBabyState.Sitting;
                    }
                }
                else if (IsSittingState)
                {
                    State = fast ? WorldBabyState.CrawlingFast : WorldBabyState.Crawling;
                }
                else if (State == WorldBabyState.Crawling && fast)
                {
                    State = WorldBabyState.CrawlingFast;
                }
            }
        }

        public Vector3 WorldTouchPosition(Touch touch)
        {
            Vector2 p = touch.Position;
            return WorldTouchPosition(p);
        }

        /// <summary>
        /// Converts through CameraUtils with Camera.main, relative to this baby's transform.
        /// </summary>
        public Vector3 WorldTouchPosition(Vector2 touchScreenPosition)
        {
            return CameraUtils.ScreenToWorldPoint(touchScreenPosition, Transform, Camera.main);
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Takes a touch only when none is held and the touch lands on the current animation's
        /// collider; the baby then becomes hero, and the return value reports whether the touch was
        /// taken.
        /// </summary>
        public bool OnTouchBegan(Touch touch)
        {
            if (Touch == null)
            {
                Vector3 worldPos = WorldTouchPosition(touch);
                Collider2D collider = CurrentCollider;
                if (collider && collider.OverlapPoint(worldPos))
                {
                    Touch = touch;
                    Hero = this;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the held touch is handled. Before carrying or following begins, movement from the
        /// touch's start point picks the mode; once carrying, each move runs a spring-and-tilt step
        /// pulling the baby toward the finger.
        /// </summary>
        public void OnTouchMoved(Touch touch)
        {
            if (touch == Touch)
            {
                if (State != WorldBabyState.Carrying && !IsFollowingTouch)
                {
                    Vector2 worldPos = WorldTouchPosition(touch);
                    Vector2 delta = worldPos - (Vector2)WorldTouchPosition(touch.InitialPosition);
                    // Downward drags count as zero height, so they can lead to following but never
                    // to a pickup.
                    delta.y = Mathf.Max(delta.y, 0);
                    float deadRadius = 0.1f;
                    // Movement inside a 0.1 radius from the start point is ignored.
                    if (delta.sqrMagnitude > (deadRadius * deadRadius))
                    {
                        // 0.577 is tan 30°, so a drag steeper than 30° above horizontal picks the
                        // baby up. Example: delta (0.1, 0.2) gives 0.2 > 0.058, so Carrying; delta
                        // (0.3, 0.1) gives 0.1 < 0.173, so the baby follows the finger.
                        if (delta.y > 0.577f * Mathf.Abs(delta.x))
                        {
                            State = WorldBabyState.Carrying;
                        }
                        else
                        {
                            // FollowTouch sets IsFollowingTouch before its first yield, so later
                            // moves skip this block.
                            StartCoroutine(FollowTouch());
                        }
                    }
                    else if (!touch.IsTap && State == WorldBabyState.Crawling)
                    {
                        // A held touch that is no tap and stays inside the dead radius stops a
                        // slow crawl.
                        State = WorldBabyState.Sitting;
                    }
                }

                if (State == WorldBabyState.Carrying)
                {
                    // Spring target: the clamped touch relative to the carry anchor's world
                    // position.
                    Vector3 pos = ClampTouchPosition(touch);
                    Vector3 carryOffsetWorldPos = CarryOffset.position;
                    Vector3 posDelta = pos - carryOffsetWorldPos;

                    Vector2 delta = (Vector2)pos - (Vector2)Position;
                    // Angles are measured from straight up (Atan2 with x first), for both the
                    // touch direction and the anchor's local offset.
                    float desiredAngle = Mathf.Atan2(delta.x, delta.y) * Mathf.Rad2Deg;

                    Vector2 lp = CarryOffset.localPosition;
                    float curAngle = Mathf.Atan2(lp.x, lp.y) * Mathf.Rad2Deg;
                    float angleDelta = -MathUtil.WrappedAngle(desiredAngle - curAngle);
                    // Soften the angle when it gets above some amount
                    if (Mathf.Abs(angleDelta) > 20)
                    {
                        // Beyond 20° the excess is compressed so the result approaches but never
                        // reaches 40°. Example: 40° becomes 20 + 20 × (1 − 1/2) = 30°.
                        angleDelta = Mathf.Sign(angleDelta) * (20 + 20 * (1 - 1 / ((Mathf.Abs(angleDelta) - 20) * 0.05f + 1)));
                    }

                    // No tilt on the floor, full tilt from one unit above it, linear in between.
                    angleDelta *= Mathf.InverseLerp(FloorY, FloorY + 1, Position.y);

                    float angle = Mathf.SmoothDampAngle(Transform.eulerAngles.z, angleDelta,
                        ref m_RotationSpeed, 0.2f);
                    float basicVelocityModifier = 0.5f;
                    // Velocity gains half the anchor-to-touch offset on each move, acting as a
                    // spring.
                    Velocity = Velocity + posDelta * basicVelocityModifier;

                    float a = angle * Mathf.Deg2Rad;
                    // Gravity is applied along the tilted axis; the absolute cosine keeps the
                    // vertical part with gravity's own sign at any tilt.
                    Vector2 ceilingVelocity = WorldSceneController.Current.Gravity * Time.deltaTime *
                        new Vector2(Mathf.Sin(a), Mathf.Abs(Mathf.Cos(a)));
                    Velocity = Velocity + (Vector3)ceilingVelocity;
                    Debug.DrawRay(Position, ceilingVelocity, Color.green);
                    // Removes 5% of the velocity on each move.
                    Velocity = Velocity * 0.95f;
                    Vector3 p = Position + Velocity * Time.deltaTime;

                    // A carried baby is never pushed below its floor line.
                    p.y = Mathf.Max(p.y, FloorY);

                    Vector3 euler = Transform.eulerAngles;
                    euler.z = angle;
                    Transform.eulerAngles = euler;
                    Position = p;                    
                }
            }
        }

        /// <summary>
        /// Clears the touch first, so a carried baby becomes Dropped. A tap zeroes velocity;
        /// sitting states turn Happy, sleeping and slow crawling turn Sitting, and fast crawling
        /// keeps running. The baby takes the hero role unless another baby is still dragged, and a
        /// drop is reported to ActivityTrigger after the state change.
        /// </summary>
        public void OnTouchEnded(Touch touch)
        {
            Touch = null;
            bool isDrop;
            if (State == WorldBabyState.Carrying)
            {
                State = WorldBabyState.Dropped;
                isDrop = true;
            }
            else
            {
                isDrop = false;
            }
            if (touch.IsTap)
            {
                Velocity = Vector3.zero;
                if (IsSittingState)
                {
                    State = WorldBabyState.Happy;
                }
                else if (State == WorldBabyState.Sleeping)
                {
                    State = WorldBabyState.Sitting;
                }
                else if (State == WorldBabyState.Crawling)
                {
                    State = WorldBabyState.Sitting;
                }
            }
            if (!IsAnyDragging)
            {
                Hero = this;
            }
            if (isDrop)
            {
                ActivityTrigger.DropBabyCheck(touch, this);
            }
        }

        /// <summary>
        /// Cancellation is handled exactly like a release, drop reporting included.
        /// </summary>
        public void OnTouchCancelled(Touch touch)
        {
            OnTouchEnded(touch);
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor; these set the
        /// default floor, touch priority and crawl speed.
        /// </summary>
        public virtual void Reset()
        {
            m_FloorY = -2.6f;
            m_TouchPriority = 20;
            m_CrawlingSpeed = 1.0f;
        }

        /// <summary>
        /// Registers first so All and Hero include this baby, then restores the saved position,
        /// which refreshes the Wrap through Position.
        /// </summary>
        protected virtual void OnEnable()
        {
            Register(this);

            if (TouchDispatcher.Instance)
            {
                TouchDispatcher.Instance.Add(this, TouchPriority, true);
            }

            WrapController.OnHardWrap += OnHardWrap;
            
            RestoreFromWorldState();
        }

        /// <summary>
        /// Mirrors OnEnable; Deregister may clear the hero and fire the change notifications, and
        /// the position is saved last.
        /// </summary>
        protected virtual void OnDisable()
        {
            Deregister(this);

            if (TouchDispatcher.Instance)
            {
                TouchDispatcher.Instance.Remove(this);
            }

            WrapController.OnHardWrap -= OnHardWrap;

            SaveToWorldState();
        }

        /// <summary>
        /// Hooks an observer onto every animator under the multiplexer so animation stops reach
        /// OnMeshAnimatorStop. A baby still in Unknown starts Sitting, the carry diaper is snapped
        /// shut, and a debug panel is registered but left disabled.
        /// </summary>
        protected virtual void Start()
        {
            foreach (MeshAnimator child in Mux.Animators)
            {
                MeshAnimatorObserver observer = child.gameObject.AddComponent<MeshAnimatorObserver>();
                observer.JumpDelegate = OnMeshAnimatorJump;
                observer.PlayDelegate = OnMeshAnimatorPlay;
                observer.StopDelegate = OnMeshAnimatorStop;
            }

            if (State == WorldBabyState.Unknown)
            {
                State = WorldBabyState.Sitting;
            }

            UpdateCarryDiaper(false);

            WorldSceneController.Current.OnSceneTransitionedOut += OnSceneTransitionedOut;

            DevUI.DebugOnGUIClient childDebugOnGUIClient = DevUI.AddDebugOnGUI(string.Format("Baby {0}", name), this, DebugOnGUI);
            if (childDebugOnGUIClient != null)
            {
                childDebugOnGUIClient.IsEnabled = false;
            }
        }

        protected virtual void Update()
        {
            // More than 8 units horizontally from the camera counts as distant; distant babies
            // skip diaper animation and have looping animations stopped.
            IsDistantFromCamera = CameraController.Current && Mathf.Abs(CameraController.Current.Transform.position.x - Position.x) > 8;

            switch (State)
            {
                case WorldBabyState.Unknown:
                    break;
                case WorldBabyState.Sitting:
                    UpdatePseudoPhysics();
                    UpdateSleeping();
                    UpdateWandering();
                    break;
                case WorldBabyState.Happy:
                case WorldBabyState.ShakeItOff:
                case WorldBabyState.Sleeping:
                    UpdatePseudoPhysics();
                    break;
                case WorldBabyState.Crawling:
                case WorldBabyState.CrawlingFast:
                    // Off the floor a crawling baby falls under pseudo-physics instead.
                    if (IsGrounded)
                    {
                        // Shortest signed distance across the wrapping world, so the baby faces
                        // and crawls the short way round.
                        float pMovementX = GetWrappedDelta(Position.x, TargetMovementX);
                        Face(pMovementX);
                        MeshAnimator animator = Mux.Animator;
                        // Speed is set only while a crawl loop plays; during the sit-to-crawl
                        // transition Velocity is left as it is.
                        if (IsDirAnimator(animator, DIR_ANIM_CRAWLING) ||
                            IsDirAnimator(animator, DIR_ANIM_CRAWLING_FAST))
                        {
                            Velocity = new Vector3(CrawlingSpeed * Mathf.Sign(pMovementX), 0, 0);
                        }
                        Vector3 oldPos = Position;
                        // Added once per frame, which is why CrawlingSpeed is a per-frame step.
                        Position += Velocity;
                        // Arrival is being within 0.01 of the target or having crossed it this
                        // frame. Example: target 5, x going from 4.99 to 5.01 flips the sign, so
                        // the baby stops.
                        if (Mathf.Abs(Position.x - TargetMovementX) < 0.01f ||
                            Mathf.Sign(TargetMovementX - oldPos.x) != Mathf.Sign(TargetMovementX - Position.x))
                        {
                            bool isMoving = false;

                            // Only slow crawls steer around sitting babies; a fast crawl stops at
                            // its target.
                            if (State == WorldBabyState.Crawling)
                            {
                                // Manuever around the other baby
                                foreach (WorldBaby b in All)
                                {
                                    if (b != this && b.IsSittingState &&
                                        Mathf.Abs(b.Position.x - TargetMovementX) < 1.75f)
                                    {
                                        // The new target is 1.75 beyond the other baby in the
                                        // travel direction, and only the first such baby found is
                                        // used. Example: crawling right toward 5.5 with a sitting
                                        // baby at 6, the target becomes 7.75.
                                        TargetMovementX = b.Position.x +
                                            Mathf.Sign(TargetMovementX - oldPos.x) * 1.75f;

                                        isMoving = true;
                                        break;
                                    }
                                }
                            }
                            if (!isMoving)
                            {
                                // Velocity is cleared before Sitting so the sitting pseudo-physics
                                // starts from rest.
                                Velocity = Vector3.zero;
                                State = WorldBabyState.Sitting;
                            }
                        }
                        Debug.DrawRay(new Vector3(TargetMovementX, Transform.position.y, Transform.position.z), Vector3.down, Color.cyan);
                    }
                    else
                    {
                        UpdatePseudoPhysics();
                    }
                    break;
                case WorldBabyState.Walking:
                    break;
                case WorldBabyState.Carrying:
                    break;
                case WorldBabyState.Dropped:
                    // Dropped uses the shared physics; the floor-hit clip is chosen once the Drop
                    // clip plays and the baby moves down.
                    UpdatePseudoPhysics();
                    if (IsDirAnimator(Mux.Animator, DIR_ANIM_DROP))
                    {
                        if (Velocity.y < 0)
                        {
                            // Predicts next frame's y with gravity added, so the hit-floor clip
                            // can start just before contact.
                            float preTickY = Position.y + (Velocity.y + WorldSceneController.Current.Gravity * Time.deltaTime) * Time.deltaTime;
                            if (Position.y - FloorY < 0.1f || preTickY < FloorY)
                            {
                                // After this call the Drop clip is no longer current, so the check
                                // does not repeat.
                                PlayDirectional(DIR_ANIM_DROP_HIT_FLOOR);
                            }
                        }
                    }
                    break;
            }
            // Distant babies get the snapped-closed diaper instead of the animated one.
            UpdateCarryDiaper(!IsDistantFromCamera);

            // Only looping clips are paused when distant; one-shot clips are left running.
            if (Mux.Animator.IsLoop)
            {
                if (IsDistantFromCamera)
                {
                    Mux.Animator.Stop();
                }
                else
                {
                    Mux.Animator.Play();
                }
            }
        }

        /// <summary>
        /// Draws a vertical ray at the sleep point in the baby's local space.
        /// </summary>
        protected virtual void OnDrawGizmosSelected()
        {
            Gizmos.matrix = Transform.localToWorldMatrix;
            Gizmos.color = Color.blue;
            Gizmos.DrawRay(new Vector3(SleepCenterOffset, 0), Vector3.up);
        }
        #endregion

        #region Private/Protected
        protected static void Register(WorldBaby instance)
        {
            All.Add(instance);
        }

        /// <summary>
        /// Clearing the hero here fires the change notifications; the next Hero read picks a new
        /// one from the remaining babies.
        /// </summary>
        protected static void Deregister(WorldBaby instance)
        {
            All.Remove(instance);

            if (instance == s_Hero)
            {
                Hero = null;
            }
        }

        /// <summary>
        /// Negative facing gives Left, zero or positive gives Right. Example: Sleep{0}ToSitting
        /// with facing -1 becomes SleepLeftToSitting.
        /// </summary>
        protected static string GetAnimatorName(string animBaseName, int facing)
        {
            return string.Format(animBaseName, facing < 0 ? "Left" : "Right");
        }

        /// <summary>
        /// Passing through Unknown forces a real transition even when already Sitting: Unknown
        /// drops the touch and puts the baby on its floor with zero velocity, then Sitting plays
        /// the plain sitting clip.
        /// </summary>
        protected virtual void OnSceneTransitionedOut()
        {
            State = WorldBabyState.Unknown;
            State = WorldBabyState.Sitting;
        }

        /// <summary>
        /// Leaving Sleeping frees the claimed spot and stamps LastSleepTime, which UpdateSleeping
        /// uses for a 5 second cooldown.
        /// </summary>
        protected virtual void OnStateWillChange(WorldBabyState oldState, WorldBabyState newState)
        {
            switch (oldState)
            {
                case WorldBabyState.Sleeping:
                    if (SleepingSpot != null)
                    {
                        SleepingSpot.IsOccupied = false;
                        SleepingSpot = null;
                    }
                    LastSleepTime = Time.time;
                    break;
            }
        }

        /// <summary>
        /// Starts the entry clip for the new state, picking a transition from the old state;
        /// OnMeshAnimatorStop later moves from the transition to the loop.
        /// </summary>
        protected virtual void OnStateDidChange(WorldBabyState oldState, WorldBabyState newState)
        {
            switch (newState)
            {
                case WorldBabyState.Unknown:
                    Touch = null;
                    IsFollowingTouch = false;
                    Vector3 p = Position;
                    p.y = FloorY;
                    Position = p;
                    Velocity = Vector3.zero;
                    break;
                case WorldBabyState.Sitting:
                    if (oldState == WorldBabyState.Crawling || oldState == WorldBabyState.CrawlingFast)
                    {
                        PlayDirectional(DIR_ANIM_CRAWLING_TO_SITTING);
                    }
                    else if (oldState == WorldBabyState.Sleeping)
                    {
                        PlayDirectional(DIR_ANIM_SLEEPING_TO_SITTING);
                    }
                    else
                    {
                        Play(ANIM_SITTING);
                    }

                    // Offsets the 4 second wandering timer by up to 0.5 s per baby.
                    IdleWanderingTime = Random.Range(0, 0.5f);
                    break;
                case WorldBabyState.Happy:
                    Play(ANIM_HAPPY);
                    break;
                case WorldBabyState.ShakeItOff:
                    Play(ANIM_DROP_SHAKE_OFF);
                    break;
                case WorldBabyState.Sleeping:
                    if (SleepingSpot != null)
                    {
                        SleepingSpot.IsOccupied = true;
                    }
                    // Face runs before the clip is chosen so the directional name uses the
                    // SleepDirection side.
                    Face(SleepDirection);
                    if (oldState == WorldBabyState.Crawling || oldState == WorldBabyState.CrawlingFast)
                    {
                        // The sleep-to-crawl clip is played backwards to go from crawling into
                        // sleep.
                        PlayDirectional(DIR_ANIM_SLEEPING_TO_CRAWLING, 0, true);
                    }
                    else
                    {
                        PlayDirectional(DIR_ANIM_SITTING_TO_SLEEPING);
                    }
                    break;
                case WorldBabyState.Crawling:
                    if (oldState == WorldBabyState.CrawlingFast)
                    {
                        PlayDirectional(DIR_ANIM_CRAWLING);
                    }
                    else
                    {
                        PlayDirectional(DIR_ANIM_SITTING_TO_CRAWLING);
                    }
                    break;
                case WorldBabyState.CrawlingFast:
                    if (oldState == WorldBabyState.Crawling)
                    {
                        PlayDirectional(DIR_ANIM_CRAWLING_FAST);
                    }
                    else
                    {
                        PlayDirectional(DIR_ANIM_SITTING_TO_CRAWLING);
                    }
                    break;
                case WorldBabyState.Walking:
                    Play(ANIM_STANDING);
                    break;
                case WorldBabyState.Carrying:
                    if (oldState == WorldBabyState.Crawling || oldState == WorldBabyState.CrawlingFast)
                    {
                        PlayDirectional(DIR_ANIM_CRAWLING_TO_PICKUP);
                    }
                    else if (oldState == WorldBabyState.Sleeping)
                    {
                        PlayDirectional(DIR_ANIM_SLEEPING_TO_PICKUP);
                    }
                    else
                    {
                        PlayDirectional(DIR_ANIM_SITTING_TO_PICKUP);
                    }
                    break;
                case WorldBabyState.Dropped:
                    // Released near the floor and not rising fast, the pickup clip plays backwards
                    // from frame 6 and its reverse completion sets Sitting with no fall. Example:
                    // 0.5 above the floor with vertical speed 0 takes this path; 1.0 above plays
                    // Drop.
                    if (Mathf.Abs(Position.y - FloorY) < 0.75f && Velocity.y <= 0.25f)
                    {
                        PlayDirectional(DIR_ANIM_SITTING_TO_PICKUP, 6, true);
                    }
                    else
                    {
                        PlayDirectional(DIR_ANIM_DROP);
                    }
                    break;
            }
        }

        protected void OnMeshAnimatorPlay(MeshAnimator animator)
        {
        }

        protected void OnMeshAnimatorJump(MeshAnimator animator)
        {
        }

        /// <summary>
        /// Only completed clips move the chain on; interrupted ones are ignored. Several branches
        /// check State because it may have changed while the transition played.
        /// </summary>
        protected void OnMeshAnimatorStop(MeshAnimator animator)
        {
            if (!animator.IsComplete)
            {
                return;
            }

            if (IsDirAnimator(animator, DIR_ANIM_SITTING_TO_CRAWLING))
            {
                if (State == WorldBabyState.CrawlingFast)
                {
                    PlayDirectional(DIR_ANIM_CRAWLING_FAST);
                }
                else
                {
                    PlayDirectional(DIR_ANIM_CRAWLING);
                }
            }
            else if (IsDirAnimator(animator, DIR_ANIM_CRAWLING_TO_SITTING))
            {
                Play(ANIM_SITTING);
            }
            else if (IsDirAnimator(animator, DIR_ANIM_SLEEPING_TO_SITTING))
            {
                Play(ANIM_SITTING);
            }
            else if (IsDirAnimator(animator, DIR_ANIM_DROP_HIT_FLOOR))
            {
                if (State == WorldBabyState.Dropped)
                {
                    if (IsInSleepingArea)
                    {
                        State = WorldBabyState.Sitting;
                    }
                    else
                    {
                        State = WorldBabyState.ShakeItOff;
                    }
                }
            }
            else if (animator.name == ANIM_DROP_SHAKE_OFF)
            {
                if (State == WorldBabyState.ShakeItOff)
                {
                    State = WorldBabyState.Sitting;
                }
            }
            else if (IsDirAnimator(animator, DIR_ANIM_SITTING_TO_PICKUP))
            {
                // Played backwards only after a low drop, so a reverse completion means the baby
                // has settled.
                if (animator.Direction == MeshAnimatorDirection.Reverse)
                {
                    State = WorldBabyState.Sitting;
                }
                else
                {
                    PlayDirectional(DIR_ANIM_PICKED_UP);
                }
            }
            else if (IsDirAnimator(animator, DIR_ANIM_CRAWLING_TO_PICKUP))
            {
                PlayDirectional(DIR_ANIM_PICKED_UP);
            }
            else if (IsDirAnimator(animator, DIR_ANIM_SITTING_TO_SLEEPING))
            {
                // End of sit-to-sleep: loop sleeping, or sit if the baby was woken meanwhile.
                if (State == WorldBabyState.Sleeping)
                {
                    PlayDirectional(DIR_ANIM_SLEEPING);
                }
                else
                {
                    Play(ANIM_SITTING);
                }
            }
            else if (IsDirAnimator(animator, DIR_ANIM_SLEEPING_TO_CRAWLING))
            {
                // This clip runs both ways: backwards into sleep, forwards when waking into a
                // crawl.
                if (State == WorldBabyState.Sleeping)
                {
                    PlayDirectional(DIR_ANIM_SLEEPING);
                }
                else if (State == WorldBabyState.CrawlingFast)
                {
                    PlayDirectional(DIR_ANIM_CRAWLING_FAST);
                }
                else
                {
                    PlayDirectional(DIR_ANIM_CRAWLING);
                }
            }
            else if (IsDirAnimator(animator, DIR_ANIM_SLEEPING_TO_PICKUP))
            {
                PlayDirectional(DIR_ANIM_PICKED_UP);
            }
            else if (animator.name == ANIM_HAPPY)
            {
                if (State == WorldBabyState.Happy)
                {
                    State = WorldBabyState.Sitting;
                }
            }
        }

        /// <summary>
        /// Non-directional clips always reset facing to right, which mirrors the carry anchors if
        /// the baby faced left; IsCurrentAnimDirectional is cleared first, so Face replays nothing.
        /// </summary>
        protected virtual void Play(string animName, int frame = 0)
        {
            IsCurrentAnimDirectional = false;
            CurrentAnimBaseName = animName;
            Mux.Play(Mux.GetAnimator(CurrentAnimBaseName), frame);
            Face(1);
        }

        /// <summary>
        /// Looks up the clip for the current Facing and sets its play direction on every call
        /// before playing from frame.
        /// </summary>
        protected virtual void PlayDirectional(string animBaseName, int frame = 0, bool reverseAnimation = false)
        {
            IsCurrentAnimDirectional = true;
            CurrentAnimBaseName = animBaseName;
            MeshAnimator animator = GetAnimator(CurrentAnimBaseName);
            if (reverseAnimation)
            {
                animator.Reverse();
            }
            else
            {
                animator.Forward();
            }
            Mux.Play(animator, frame);
        }

        /// <summary>
        /// Matches either side's clip by name, so the result does not depend on the current facing.
        /// </summary>
        protected virtual bool IsDirAnimator(MeshAnimator animator, string animBaseName)
        {
            HashSet<string> names;
            if (!DirAnimNameCache.TryGetValue(animBaseName, out names))
            {
                names = new HashSet<string>();
                names.Add(GetAnimatorName(animBaseName, -1));
                names.Add(GetAnimatorName(animBaseName, 1));
                DirAnimNameCache.Add(animBaseName, names);
            }
            return names.Contains(animator.name);
        }

        /// <summary>
        /// Resolves the Left or Right clip for the current Facing.
        /// </summary>
        protected virtual MeshAnimator GetAnimator(string animBaseName)
        {
            return Mux.GetAnimator(GetAnimatorName(animBaseName));
        }

        protected virtual string GetAnimatorName(string animBaseName)
        {
            return GetAnimatorName(animBaseName, Facing);
        }

        /// <summary>
        /// Overridable hooks called from the Hero setter on the old and new hero; empty here.
        /// </summary>
        protected virtual void OnHeroWillChangeInternal(WorldBaby oldHero, WorldBaby newHero)
        {
        }

        protected virtual void OnHeroDidChangeInternal(WorldBaby oldHero, WorldBaby newHero)
        {
        }

        /// <summary>
        /// Overridable hook for WrapController.OnHardWrap, subscribed in OnEnable; empty here.
        /// </summary>
        protected virtual void OnHardWrap(int dx, int dy)
        {
        }

        /// <summary>
        /// One frame of simple physics on the floor line: level out rotation, lift a baby found
        /// below the floor, damp velocity, then slide or fall, and resolve landing with a bounce.
        /// </summary>
        protected virtual void UpdatePseudoPhysics()
        {
            if (IsAtRest)
            {
                return;
            }

            // Rotation
            Vector3 euler = Transform.eulerAngles;
            euler.z = Mathf.SmoothDampAngle(euler.z, 0, ref m_RotationSpeed, 0.2f);
            Transform.eulerAngles = euler;

            // Position
            Vector3 pos = Transform.position;
            if (pos.y < FloorY - 0.01f)
            {
                // Below the floor, the baby is launched upward on an arc that clears 0.5 above the
                // floor line.
                Velocity = GetThrowVelocity(pos, new Vector3(pos.x, FloorY, pos.z), 0.5f);
            }

            // Dampening (friction)
            Vector3 currentVelocity = Velocity;
            if (currentVelocity.y > 0)
            {
                float cloudDampening = 1;
                // Rising speed loses a deltaTime share of itself each frame, capped at 90%; about
                // 1.7% at 60 frames a second.
                currentVelocity.y *= 1 - Mathf.Clamp(cloudDampening * Time.deltaTime, 0, 0.9f);
            }
            float a = Mathf.Abs(currentVelocity.x);
            // Horizontal speed above 12.5 is braked by a factor ramping from 0 at 12.5 to 10 at
            // 25. Example: |vx| 18.75 gives 5, so at 1/60 s vx keeps about 92%.
            if (a > 12.5f)
            {
                float v = Mathf.InverseLerp(12.5f, 25, a);
                currentVelocity.x *= 1 - Mathf.Clamp(Mathf.Lerp(0, 10, v) * Time.deltaTime, 0, 0.9f);
            }

            // Collision
            Vector3 newVelocity;
            Vector3 postTickVelocity;
            Vector3 newPos;
            // Resting means within 0.01 of the floor with vertical speed under 0.1.
            if (Mathf.Abs(pos.y - FloorY) < 0.01 && Mathf.Abs(Velocity.y) < 0.1f)
            {
                // Just drag along the floor
                newVelocity = new Vector3(currentVelocity.x * 0.95f, 0, currentVelocity.z);
                // Slow sliding stops outright, which lets IsAtRest become true.
                if (Mathf.Abs(newVelocity.x) < 0.1f)
                {
                    newVelocity.x = 0;
                }
                postTickVelocity = newVelocity * Time.deltaTime;
                newPos = pos + postTickVelocity;
                newPos.y = FloorY;
            }
            else
            {
                // Falling
                float gravity = WorldSceneController.Current.Gravity;
                // Gravity is added as gravity/60 per call, a fixed per-frame amount, while
                // position still scales by deltaTime.
                newVelocity = currentVelocity + new Vector3(0, gravity / 60, 0);
                postTickVelocity = newVelocity * Time.deltaTime;
                newPos = pos + postTickVelocity;
            }
            Velocity = newVelocity;
            // On landing, this frame's step is scaled to the fraction that reaches the floor
            // exactly. Example: 0.1 above the floor with a step of -0.3 gives p = 1/3 and ends on
            // FloorY. The bounce keeps 20% of vertical speed, reversed, and 10% of horizontal,
            // snapping tiny values to 0.
            if (newPos.y <= FloorY && Velocity.y < 0)
            {
                float yDiff = FloorY - pos.y;
                float p = yDiff / postTickVelocity.y;
                newPos = pos + postTickVelocity * p;
                Vector3 bouncyVelocity = Velocity;
                bouncyVelocity.y *= -0.2f;
                if (Mathf.Abs(bouncyVelocity.y) < 0.01f)
                {
                    bouncyVelocity.y = 0;
                }
                bouncyVelocity.x *= 0.1f;
                if (Mathf.Abs(bouncyVelocity.x) < 0.01f)
                {
                    bouncyVelocity.x = 0;
                }
                Velocity = bouncyVelocity;
            }
            Position = newPos;
        }

        /// <summary>
        /// Zero or positive dir faces right. On a real change the carry anchors are mirrored in x,
        /// except on the first call while Facing is still 0, and a directional clip is replayed
        /// from the same frame for the new side.
        /// </summary>
        protected virtual void Face(float dir)
        {
            int facing = dir < 0 ? -1 : 1;
            if (facing != Facing)
            {
                if (Facing != 0)
                {
                    Flip(CarryDiaper);
                    Flip(CarryOffset);
                }

                Facing = facing;

                if (IsCurrentAnimDirectional) // resync
                {
                    int index = Mux.Animator.CurrentIndex;
                    PlayDirectional(CurrentAnimBaseName, index);
                }
            }
        }

        protected virtual void Flip(Transform t)
        {
            Vector3 lp = t.localPosition;
            lp.x *= -1;
            t.localPosition = lp;
        }

        /// <summary>
        /// Start velocity for a ballistic arc from current to target whose top is clearance above
        /// the higher point: rise h1, fall h2, and dx spread over the total time. Example: gravity
        /// 10, dx 0, target 0.3 higher, clearance 0.5: h1 0.8 gives y 4 and t1 0.4, h2 0.5 gives t2
        /// ≈ 0.32, x 0.
        /// </summary>
        protected virtual Vector3 GetThrowVelocity(Vector3 current, Vector3 target, float clearance)
        {
            float dx = target.x - current.x;
            float dy = target.y - current.y;

            float h1;
            float h2;
            if (dy > 0)
            {
                h1 = clearance + dy;
                h2 = clearance;
            }
            else
            {
                h1 = clearance;
                h2 = clearance - dy;
            }

            float gravity = Mathf.Abs(WorldSceneController.Current.Gravity);
            float y = Mathf.Sqrt(2 * gravity * h1);
            float t1 = y / gravity;
            float t2 = Mathf.Sqrt(2 * h2 / gravity);
            float t = t1 + t2;
            float x = dx / t;
            return new Vector3(x, y, 0);
        }
        #endregion

        #region InspectorMenu
        /// <summary>
        /// Inspector context menu action that copies the current y into m_FloorY.
        /// </summary>
        [ContextMenu("Set Floor Y From Current")]
        protected void MenuSetFloorY()
        {
            m_FloorY = Transform.position.y;
        }
        #endregion

        #region Carry Diaper
        /// <summary>
        /// With a touch, returns the clamped touch's distance from the diaper, capped at twice the
        /// anchor-to-diaper local distance, and rotates the diaper to point at it. Without one, it
        /// steps m_DiaperScaleSpeed and returns the next clamped scale without writing it back.
        /// </summary>
        protected float CarryDiaperLength()
        {
            Vector3 offset;
            float length;
            if (Touch != null)
            {
                offset = ClampTouchPosition(Touch);
                Vector2 delta = (Vector2)offset - (Vector2)CarryDiaper.position;
                float angle = Mathf.Atan2(-delta.x, delta.y) * Mathf.Rad2Deg;
                CarryDiaper.eulerAngles = new Vector3(0, 0, angle);
                float offsetMax = ((Vector2)CarryOffset.localPosition - (Vector2)CarryDiaper.localPosition).magnitude;
                length = Mathf.Min(delta.magnitude, offsetMax * 2);
            }
            else
            {
                Vector3 localS = CarryDiaper.localScale;
                m_DiaperScaleSpeed += -8 * Time.deltaTime;
                localS.y += m_DiaperScaleSpeed * Time.deltaTime;
                localS.y = Mathf.Clamp(localS.y, 0.05f, 3);
                length = localS.y;
            }
            return length;
        }

        /// <summary>
        /// Animated mode follows the touch while carrying and otherwise lets the diaper fall shut
        /// under a -8 acceleration, clamped to 0.05 to 3; the -12 held while carrying is the
        /// starting speed after release. Non-animated mode snaps the diaper to 0.05 and shows it
        /// only while carrying.
        /// </summary>
        protected void UpdateCarryDiaper(bool animated)
        {
            if (animated)
            {
                bool visible = IsCarryDiaperVisible;
                CarryDiaper.gameObject.SetActive(visible);
                Vector3 localS = CarryDiaper.localScale;
                if (Touch != null && State == WorldBabyState.Carrying)
                {
                    localS.y = CarryDiaperLength();
                    m_DiaperScaleSpeed = -12;
                }
                else
                {
                    m_DiaperScaleSpeed += -8 * Time.deltaTime;
                    localS.y += m_DiaperScaleSpeed * Time.deltaTime;
                    localS.y = Mathf.Clamp(localS.y, 0.05f, 3);
                    CarryDiaper.localScale = localS;
                }
                CarryDiaper.localScale = localS;
            }
            else
            {
                bool visible = State == WorldBabyState.Carrying;
                Vector3 localS = CarryDiaper.localScale;
                localS.y = 0.05f;
                CarryDiaper.localScale = localS;
                CarryDiaper.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// Keeps the touch at least 0.1 above the diaper's local height over the floor.
        /// </summary>
        protected Vector3 ClampTouchPosition(Touch touch)
        {
            Vector3 pWorldPos = WorldTouchPosition(touch);
            pWorldPos.y = Mathf.Max(pWorldPos.y, FloorY + CarryDiaper.localPosition.y + .1f);
            return pWorldPos;
        }
        #endregion

        #region Misc
        /// <summary>
        /// Signed shortest distance on a world that wraps every Game.WidthInMeters. Example: width
        /// 20, from 9 to -9 gives -18, corrected to +2.
        /// </summary>
        protected float GetWrappedDelta(float x0, float x1)
        {
            float w = Game.WidthInMeters;
            float half = 0.5f * w;
            float delta = x1 - x0;
            if (delta > half)
            {
                delta -= w;
            }
            else if (delta < -half)
            {
                delta += w;
            }
            return delta;
        }
        #endregion

        #region State Updates
        /// <summary>
        /// Called only while Sitting: a grounded baby that is not the hero, after more than 4
        /// seconds, crawls 3 to 6 units left or right; entering Sitting resets the timer.
        /// </summary>
        protected virtual void UpdateWandering()
        {
            if (Hero != this && IsGrounded)
            {
                IdleWanderingTime += Time.deltaTime;
                if (IdleWanderingTime > 4)
                {
                    float wanderTargetX = Transform.position.x + MathUtil.RandomSign() * Random.Range(3f, 6f);
                    MovementTouchUpdate(wanderTargetX, false);
                }
            }
        }

        /// <summary>
        /// After 0.5 s of grounded sitting in the sleeping area, and at least 5 s after the last
        /// sleep, claims the closest free spot. Inside it the baby sleeps; otherwise it crawls to a
        /// random point within the spot, offset so SleepPosition lands there.
        /// </summary>
        protected virtual void UpdateSleeping()
        {
            if (IsGrounded && IsInSleepingArea && StateTime > 0.5f && LastSleepTime + 5 < Time.time)
            {
                if (SleepingSpot == null || SleepingSpot.IsOccupied)
                {
                    SleepingSpot = SleepingArea.Current.GetClosestAvailableSleepingSpot(Position.x);
                }
                if (SleepingSpot != null)
                {
                    if (SleepingArea.Current.InRange(SleepPosition, SleepingSpot))
                    {
                        State = WorldBabyState.Sleeping;
                    }
                    else
                    {
                        float targetX = SleepingSpot.WorldCenter + Random.Range(-0.5f * SleepingSpot.Width, 0.5f * SleepingSpot.Width);
                        MovementTouchUpdate(targetX - SleepCenterOffset, false);
                    }
                }
            }
        }
        #endregion

        #region Async
        /// <summary>
        /// Steers a fast crawl toward the held touch every frame until the touch ends or
        /// IsFollowingTouch is cleared, as the Unknown state does.
        /// </summary>
        protected virtual IEnumerator FollowTouch()
        {
            IsFollowingTouch = true;

            while (Touch != null && IsFollowingTouch)
            {
                MovementTouchUpdate(Touch);
                yield return null;
            }

            IsFollowingTouch = false;
        }

        /// <summary>
        /// WaitForSeconds counts scaled game time.
        /// </summary>
        protected IEnumerator BecomeHeroAsync(float delay)
        {
            yield return new WaitForSeconds(delay);
            Hero = this;
        }
        #endregion

        #region World State
        /// <summary>
        /// Anything saved under the key that is not a Vector3 is ignored.
        /// </summary>
        protected virtual void RestoreFromWorldState()
        {
            if (WorldState.Current)
            {
                object saved = WorldState.Current.Restore(MakeWorldStateKey(BabyName), false);
                if (saved is Vector3)
                {
                    Position = (Vector3)saved;
                }
            }
        }

        protected virtual void SaveToWorldState()
        {
            if (WorldState.Current)
            {
                WorldState.Current.Save(MakeWorldStateKey(BabyName), Position);
            }
        }
        #endregion

        #region Debug
        /// <summary>
        /// Draws a status panel above the bounds of the current animation.
        /// </summary>
        private void DebugOnGUI()
        {
            if (!WorldSceneController.Current || !WorldSceneController.Current.CameraController)
            {
                return;
            }

            Camera camera = WorldSceneController.Current.CameraController.Camera;
            if (!camera)
            {
                return;
            }

            Bounds aabb = Mux.Animator.Bounds;
            Vector3 tp = camera.WorldToScreenPoint(new Vector3(aabb.center.x, aabb.max.y, aabb.center.z));
            // GUI rects measure y from the top while WorldToScreenPoint measures from the bottom,
            // hence the flip; the panel is 250 by 105, centred horizontally on the point.
            Rect r = new Rect(tp.x - 125, Screen.height - tp.y - 105, 250, 105);

            // The panel is skipped when it lies wholly off any edge of the screen.
            if (r.max.x < 0 || r.min.x > Screen.width || r.max.y < 0 || r.min.y > Screen.height)
            {
                return;
            }

            Color stashColor = GUI.color;
            // The hero's panel is opaque and the others are at 75% alpha; the previous colour is
            // restored afterwards.
            GUI.color = Hero == this ? Color.white : new Color(1, 1, 1, 0.75f);
            GUILayout.BeginArea(r, GUI.skin.box);
            // Placeholders are out of order: {5} is the animator name, {6} the base name and {7}
            // the directional flag.
            GUILayout.Label(string.Format("Baby: {0} ({1})\n{5}\n{6} (dir:{7})\nGrounded:{2}\nAt Rest:{3}\nVel:{4}",
                    name, State, IsGrounded, IsAtRest, Velocity.ToString("F4"),
                    Mux.Animator == null ? string.Empty : Mux.Animator.name, CurrentAnimBaseName, IsCurrentAnimDirectional));
            GUILayout.EndArea();
            GUI.color = stashColor;
        }
        #endregion
    }
}
