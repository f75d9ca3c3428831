/*
 * A puppet component that connects its child controllers and parts and drives them each frame.
 * Controllers, animators, the face, the torso and body parts are found among its children on first
 * access and cached; the body and face behaviour controllers can be replaced by ones assigned in
 * the inspector and are initialised when first fetched. Each Update clamps PanicLevel and updates
 * the behaviour, pull and look controllers in a fixed order. Mood is an enum that is stepped,
 * flipped, clamped or randomised through SetMood, which keeps it within the defined moods. A debug
 * panel shows mood, behaviours, expression and target.
 */
namespace BabyPuppet
{

    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class Puppet : MonoBehaviour
    {

        [Header("Debug")]
        [SerializeField]
        public Boolean ShowDebug;
        [Header("Controls")]
        [SerializeField]
        public MoodKey Mood;
        [Range(0, 1)]
        [SerializeField]
        public float PanicLevel;
        /// <summary>
        /// Unity serializes public fields without SerializeField, so this still appears in the
        /// inspector.
        /// </summary>
        [Header("Target Clamping")]

        [Range(1F, 5F)]
        public float TargetDistanceLimit;
        [Header("Behaviours")]
        [SerializeField]
        public BodyBehaviourController BodyBehaviours;
        [SerializeField]
        public FaceBehaviourController FaceBehaviours;

        private BodyAnimator m_BodyAnimator;
        private FaceAnimator m_FaceAnimator;
        private BodyBehaviourController m_BodyBehaviourController;
        private FaceBehaviourController m_FaceBehaviourController;
        private LookController m_LookController;
        private PullController m_PullController;
        private PullTorsoController m_PullTorsoController;
        private PullBodyPartController m_PullBodyPartController;
        private Torso m_Torso;
        private HashSet<BodyPart> m_BodyParts;
        private Dictionary<BodyPartKey, BodyPart> m_BodyPartsByKey;
        private Face m_Face;
        private List<IPuppetObserver> m_Observers;
        private Transform m_Target;
        private Transform m_Transform;

        /// <summary>
        /// Counts the enum's values on each call; SetMood and the mood helpers below treat moods as
        /// the integers 0 to MoodCount - 1.
        /// </summary>
        public static Int32 MoodCount
        {
            get { return Enum.GetValues(typeof(MoodKey)).Length; }
        }

        /// <summary>
        /// Robin has only eyes, hair and mouth; Harvey has every part except the whiskers; every
        /// other name has every part except hair.
        /// </summary>
        public static Boolean PuppetHasFacePart(BabyName name, FacePartKey key)
        {
            switch (name)
            {
                case BabyName.Robin:
                    switch (key)
                    {
                        case FacePartKey.EyeLeft:
                        case FacePartKey.EyeRight:
                        case FacePartKey.Hair:
                        case FacePartKey.Mouth:
                            return true;
                        default:
                            return false;
                    }
                case BabyName.Harvey:
                    switch (key)
                    {
                        case FacePartKey.WhiskerLeft:
                        case FacePartKey.WhiskerRight:
                            return false;
                        default:
                            return true;
                    }
                default:
                    switch (key)
                    {
                        case FacePartKey.Hair:
                            return false;
                        default:
                            return true;
                    }
            }
        }

        public BodyBehaviour BodyBehaviour
        {
            // A direct cast, so an active behaviour that is not a BodyBehaviour throws
            // InvalidCastException.
            get { return (BodyBehaviour)BodyBehaviourController.ActiveBehaviour; }
        }
        public FaceBehaviour FaceBehaviour
        {
            get { return (FaceBehaviour)FaceBehaviourController.ActiveBehaviour; }
        }
        public FaceExpression FaceExpression
        {
            get { return Face.Expression; }
        }

        public Transform Target
        {
            get
            {
                return m_Target;
            }
            set
            {
                if (m_Target != value)
                {
                    m_Target = value;
                }
            }
        }

        public BodyAnimator BodyAnimator
        {
            get
            {
                if (!m_BodyAnimator)
                {
                    m_BodyAnimator = GetComponentInChildren<BodyAnimator>();
                }
                return m_BodyAnimator;
            }
        }
        public FaceAnimator FaceAnimator
        {
            get
            {
                if (!m_FaceAnimator)
                {
                    m_FaceAnimator = GetComponentInChildren<FaceAnimator>();
                }
                return m_FaceAnimator;
            }
        }
        public BodyBehaviourController BodyBehaviourController
        {
            get
            {
                if (!m_BodyBehaviourController)
                {
                    // The controller already among the children is the default. If an override is
                    // assigned in BodyBehaviours, the default's GameObject is destroyed, the
                    // override takes its place and is moved under this puppet. Init runs once, on
                    // this first access.
                    m_BodyBehaviourController = GetComponentInChildren<BodyBehaviourController>();
                    if (BodyBehaviours)
                    {
                        // Unity defers Destroy to the end of the frame, so the old object lingers
                        // until then.
                        Destroy(m_BodyBehaviourController.gameObject);
                        m_BodyBehaviourController = BodyBehaviours;
                        m_BodyBehaviourController.Transform.parent = Transform;
                    }
                    m_BodyBehaviourController.Init();
                }
                return m_BodyBehaviourController;
            }
        }
        public FaceBehaviourController FaceBehaviourController
        {
            get
            {
                if (!m_FaceBehaviourController)
                {
                    // Same replace-then-Init pattern as BodyBehaviourController, for face
                    // behaviours.
                    m_FaceBehaviourController = GetComponentInChildren<FaceBehaviourController>();
                    if (FaceBehaviours)
                    {
                        Destroy(m_FaceBehaviourController.gameObject);
                        m_FaceBehaviourController = FaceBehaviours;
                        m_FaceBehaviourController.Transform.parent = Transform;
                    }
                    m_FaceBehaviourController.Init();
                }
                return m_FaceBehaviourController;
            }
        }
        public LookController LookController
        {
            get
            {
                if (!m_LookController)
                {
                    m_LookController = GetComponentInChildren<LookController>();
                }
                return m_LookController;
            }
        }
        public PullController PullController
        {
            get
            {
                if (!m_PullController)
                {
                    m_PullController = GetComponentInChildren<PullController>();
                }
                return m_PullController;
            }
        }
        public PullBodyPartController PullBodyPartController
        {
            get
            {
                if (!m_PullBodyPartController)
                {
                    m_PullBodyPartController = GetComponentInChildren<PullBodyPartController>();
                }
                return m_PullBodyPartController;
            }
        }
        public PullTorsoController PullTorsoController
        {
            get
            {
                if (!m_PullTorsoController)
                {
                    m_PullTorsoController = GetComponentInChildren<PullTorsoController>();
                }
                return m_PullTorsoController;
            }
        }
        public Torso Torso
        {
            get
            {
                if (!m_Torso)
                {
                    m_Torso = GetComponentInChildren<Torso>();
                }
                return m_Torso;
            }
        }
        public HashSet<BodyPart> BodyParts
        {
            get
            {
                if (m_BodyParts == null)
                {
                    // Built once from the body parts present at first access;
                    // GetComponentsInChildren skips inactive objects by default, and parts added
                    // later are not included.
                    m_BodyParts = new HashSet<BodyPart>(Transform.GetComponentsInChildren<BodyPart>());
                }
                return m_BodyParts;
            }
        }
        public Dictionary<BodyPartKey, BodyPart> BodyPartsByKey
        {
            get
            {
                if (m_BodyPartsByKey == null)
                {
                    m_BodyPartsByKey = new Dictionary<BodyPartKey, BodyPart>();
                    foreach (BodyPart bodyPart in BodyParts)
                    {
                        // Dictionary.Add throws ArgumentException if two body parts share a Key.
                        m_BodyPartsByKey.Add(bodyPart.Key, bodyPart);
                    }
                }
                return m_BodyPartsByKey;
            }
        }
        public Face Face
        {
            get
            {
                if (!m_Face)
                {
                    m_Face = GetComponentInChildren<Face>();
                }
                return m_Face;
            }
        }
        public List<IPuppetObserver> Observers
        {
            get
            {
                if (m_Observers == null)
                {
                    m_Observers = new List<IPuppetObserver>();
                }
                return m_Observers;
            }
        }
        public Transform Transform
        {
            get
            {
                if (!m_Transform)
                {
                    m_Transform = GetComponent<Transform>();
                }
                return m_Transform;
            }
        }

        public void AddObserver(IPuppetObserver observer)
        {
            // Duplicates are ignored, so each observer is held at most once.
            if (!Observers.Contains(observer))
            {
                Observers.Add(observer);
            }
        }

        public void RemoveObserver(IPuppetObserver observer)
        {
            Observers.Remove(observer);
        }

        public void SetBodyBehaviour<T>() where T : BodyBehaviour
        {
            BodyBehaviourController.SetBehaviour<T>();
        }
        public void SetBodyBehaviour(String name)
        {
            BodyBehaviourController.SetBehaviour(name);
        }
        public void SetFaceBehaviour<T>() where T : FaceBehaviour
        {
            FaceBehaviourController.SetBehaviour<T>();
        }
        public void SetFaceBehaviour(String name)
        {
            FaceBehaviourController.SetBehaviour(name);
        }

        public void ApplyMoodChange(MoodChange change)
        {
            switch (change)
            {
                case MoodChange.StepDown:
                    // Steps move one mood along the enum; SetMood clamps, so stepping past either
                    // end leaves the mood at that end.
                    ShiftMood(-1);
                    break;
                case MoodChange.StepUp:
                    ShiftMood(1);
                    break;
                case MoodChange.StepRandom:
                    ShiftMood();
                    break;
                case MoodChange.PolarRandom:
                    SetRandomPolarMood();
                    break;
                case MoodChange.Random:
                    SetRandomMood();
                    break;
                case MoodChange.Flip:
                    FlipMood();
                    break;
            }
        }

        public void ClampMood(MoodKey min, MoodKey max)
        {
            // Leaves the mood unchanged when it is already between min and max.
            Int32 clampedValue = Mathf.Clamp((Int32)Mood, (Int32)min, (Int32)max);
            SetMood(clampedValue);
        }
        public void FlipMood()
        {
            // Mirrors the mood across the enum. With 5 moods and Mood 1, the weight is 0.25, the
            // inverse 0.75, and the result round(3.0) = 3.
            Single moodWeight = ((Single)Mood) / ((MoodCount - 1) * 1F);
            Single inverseWeight = 1F - moodWeight;
            SetMood(Mathf.RoundToInt(inverseWeight * (MoodCount - 1)));
        }

        public void SetRandomMood()
        {
            // Adds an offset from 1 to MoodCount - 1 and wraps, so with two or more moods the
            // result always differs from the current one. With 4 moods, Mood 3 and an offset of 2,
            // the result is 5 % 4 = 1.
            SetMood(((Int32)Mood + UnityEngine.Random.Range(1, MoodCount)) % MoodCount);
        }

        public void SetRandomMood(MoodKey min, MoodKey max)
        {
            // Integer Random.Range excludes its upper bound, hence the + 1 so max can be chosen.
            Int32 randomInt = UnityEngine.Random.Range((Int32)min, (Int32)max + 1);
            SetMood(randomInt);
        }

        public void SetRandomPolarMood()
        {
            // Range(0, 2) gives 0 or 1; times MoodCount that is 0 or MoodCount, which SetMood
            // clamps to the last mood, so the result is the first or the last mood.
            SetMood(UnityEngine.Random.Range(0, 2) * MoodCount);
        }

        public void SetMood(Int32 value)
        {
            // Every mood change passes through here; out-of-range values are clamped, not wrapped.
            Mood = (MoodKey)Mathf.Clamp(value, 0, MoodCount - 1);
        }

        public void ShiftMood()
        {
            ShiftMood((Int32)TalveLio.MathUtil.RandomSign());
        }
        public void ShiftMood(Int32 amount)
        {
            SetMood((Int32)Mood + amount);
        }

        private void Start()
        {
            // Registers DebugOnGUI under the name "Puppet"; the returned client may be null, and
            // ShowDebug is read only here, so changing it later does not toggle the panel through
            // this code.
            SagoDebug.DevUI.DebugOnGUIClient client = SagoDebug.DevUI.AddDebugOnGUI("Puppet", this, DebugOnGUI);
            if (client != null)
            {
                client.IsEnabled = ShowDebug;
            }
        }

        private void Update()
        {
            // Clamped every frame, so a value written from elsewhere is kept within 0 to 1.
            PanicLevel = Mathf.Clamp01(PanicLevel);

            // The first call here also creates and initialises the behaviour controllers through
            // their getters.
            BodyBehaviourController.ApplyUpdate();
            FaceBehaviourController.ApplyUpdate();

            PullController.ApplyUpdate();
            LookController.ApplyUpdate();
        }

        private void DebugOnGUI()
        {
            // A 350 by 100 box in the top-right corner of the screen.
            Rect area = new Rect(Screen.width - 350F, 0F, 350F, 100F);
            GUILayout.BeginArea(area, GUI.skin.box);

            // Expression and Target show empty text when they are missing.
            GUILayout.Label(
                String.Format(
                "Mood: {0}\nBody: {1}\nFace: {2}\nExpression: {3}\nTarget: {4}",
                    Mood, BodyBehaviour, FaceBehaviour, FaceExpression ? FaceExpression.name : String.Empty, Target ? Target.name : String.Empty
                )
            );

            GUILayout.EndArea();
        }

    }

}
