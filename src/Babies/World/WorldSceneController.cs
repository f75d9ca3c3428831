/*
 * Controls the world scene. While enabled it is published as Current, and it finds its camera,
 * home button and wrap controller among its children on first use. Touch movement goes to the hero
 * baby. On enable it picks the hero that matches the active baby and clears music overrides. On
 * Start it enters Normal state, hooks the home button and shuffles the babies' x positions unless
 * saved baby state exists. Before the scene appears it resumes saving and wraps all items; after
 * the scene leaves it restores Normal state.
 */
using System.Collections.Generic;
using System.Linq;
using Babies.Activity;
using SagoApp;
using SagoNavigation;
using UnityEngine;

namespace Babies.World
{
    public class WorldSceneController : BaseSceneController
    {
        public enum SceneControllerState
        {
            Unknown,
            Normal,
            NavigatingToActivity,
        }

        public delegate void OnSceneDidTransitionOutDelegate();

        [System.NonSerialized]
        protected CameraController m_CameraController;

        [System.NonSerialized]
        protected HomeButton m_HomeButton;

        [System.NonSerialized]
        protected SceneControllerState m_State;

        [System.NonSerialized]
        protected WrapController m_WrapController;

        [SerializeField, Header("Gravity")]
        [Tooltip("In case we need to tweak to account for scale (default -9.8)")]
        protected float m_Gravity = -9.8f;

        public OnSceneDidTransitionOutDelegate OnSceneTransitionedOut { get; set; }

        /// <summary>
        /// Set in OnEnable and cleared in OnDisable only if this instance is still current. A newer
        /// controller enabled before the old one is disabled therefore keeps its place.
        /// </summary>
        public static WorldSceneController Current { get; protected set; }

        public virtual CameraController CameraController
        {
            get
            {
                // The lookup is cached, but a null result is searched for again on the next
                // access.
                if (m_CameraController == null)
                {
                    m_CameraController = GetComponentInChildren<CameraController>();
                }

                return m_CameraController;
            }
        }

        public virtual float Gravity
        {
            get
            {
                return m_Gravity;
            }
        }

        public virtual HomeButton HomeButton
        {
            get
            {
                if (m_HomeButton == null)
                {
                    m_HomeButton = GetComponentInChildren<HomeButton>();
                }

                return m_HomeButton;
            }
        }

        public virtual SceneControllerState State
        {
            get
            {
                return m_State;
            }

            protected set
            {
                var oldState = m_State;
                var newState = value;

                // Assigning the current state does nothing. Otherwise the will-change hook runs
                // before the field changes and the did-change hook after, both receiving the old
                // and new values.
                if (oldState != newState)
                {
                    OnStateWillChange(oldState, newState);
                    m_State = value;
                    OnStateDidChange(oldState, newState);
                }
            }
        }

        public virtual WrapController WrapController
        {
            get
            {
                if (m_WrapController == null)
                {
                    m_WrapController = GetComponentInChildren<WrapController>();
                }

                return m_WrapController;
            }
        }

        public void NavigateToActivity()
        {
            // Only Normal may move to NavigatingToActivity. Calls made while already navigating,
            // or before Start leaves Unknown, are ignored.
            if (State == SceneControllerState.Normal)
            {
                State = SceneControllerState.NavigatingToActivity;
            }
        }

        public override bool OnTouchBegan(SagoTouch.Touch touch)
        {
            return true;
        }

        public override void OnTouchMoved(SagoTouch.Touch touch)
        {
            // Movement input is ignored when there is no hero or while any baby is being dragged.
            if (WorldBaby.Hero && !WorldBaby.IsAnyDragging)
            {
                WorldBaby.Hero.MovementTouchUpdate(touch);
            }
        }

        public override void OnTouchEnded(SagoTouch.Touch touch)
        {
        }

        public override void OnTouchCancelled(SagoTouch.Touch touch)
        {
            // A cancelled touch is handled the same way as an ended one.
            OnTouchEnded(touch);
        }

        protected override void Reset()
        {
            base.Reset();

            ReceiveTouches = true;
        }

        protected override void OnEnable()
        {
            MakeCurrent(this);

            base.OnEnable();

            foreach (var baby in WorldBaby.All)
            {
                // The first baby whose name matches the active baby becomes the hero. If none
                // matches, Hero keeps whatever value it had.
                if (baby.BabyName == ActivityBabyChooser.ActiveBaby)
                {
                    WorldBaby.Hero = baby;
                    break;
                }
            }

            if (WorldMusic.Current)
            {
                // Clears overrides left by earlier use so region-based mixing applies in this
                // scene.
                WorldMusic.Current.ClearOverrideSettings();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            ResignCurrent(this);
        }

        protected override void Start()
        {
            base.Start();

            // Only the initial Unknown state is promoted to Normal. A state set earlier is kept.
            if (State == SceneControllerState.Unknown)
            {
                State = SceneControllerState.Normal;
            }

            HomeButton.Action = OnTouchHomeButton;

            InitFramesPerSecond();

            ShuffleBabies();
        }

        protected static void MakeCurrent(WorldSceneController instance)
        {
            Current = instance;
        }

        protected static void ResignCurrent(WorldSceneController instance)
        {
            if (Current == instance)
            {
                Current = null;
            }
        }

        protected void OnStateDidChange(SceneControllerState oldState, SceneControllerState newState)
        {
        }

        protected void OnStateWillChange(SceneControllerState oldState, SceneControllerState newState)
        {
        }

        public override void OnSceneDidTransitionOut(SceneController sceneController, SceneTransition transition)
        {
            base.OnSceneDidTransitionOut(sceneController, transition);

            if (OnSceneTransitionedOut != null)
            {
                OnSceneTransitionedOut();
            }
            // Returning to Normal after leaving lets NavigateToActivity work again on the next
            // visit.
            State = SceneControllerState.Normal;
        }

        public override void OnSceneWillTransitionIn(SceneController sceneController, SceneTransition transition)
        {
            base.OnSceneWillTransitionIn(sceneController, transition);

            if (WorldState.Current)
            {
                // Resumes saving, which ClearAll (called from the home button) suspends by
                // default.
                WorldState.Current.IsSavingSuspended = false;
            }

            // Wraps every item to the camera at once, so nothing shows at an unwrapped position
            // when the scene appears.
            WrapController.WrapAllImmediate();
        }

        protected virtual void OnTouchHomeButton()
        {
            if (SceneNavigator.Instance)
            {
                if (WorldState.Current)
                {
                    // Saved world state is wiped, and saving suspended, before going to the Title
                    // scene.
                    WorldState.Current.ClearAll();
                }
                SceneNavigator.Instance.NavigateToScene("Title");
            }
        }

        protected virtual void ShuffleBabies()
        {
            if (WorldState.Current)
            {
                foreach (var babyName in System.Enum.GetValues(typeof(BabyPuppet.BabyName)).Cast<BabyPuppet.BabyName>())
                {
                    // With remove:false the entry is only read and stays in place. Finding state
                    // for any baby name skips the whole shuffle, including the camera snap.
                    var state = WorldState.Current.Restore(WorldBaby.MakeWorldStateKey(babyName), remove:false);
                    if (state != null)
                    {
                        return;
                    }
                }
            }

            var positions = new List<float>();
            foreach (var baby in WorldBaby.All)
            {
                positions.Add(baby.Position.x);
            }

            // Each slot is swapped with a random index; the upper bound of the integer
            // Random.Range is exclusive. Only x values are permuted. For example, babies at x 2, 5
            // and 9 end up with those same three values in some order, each keeping its own y and
            // z.
            for (int itemIndex = 0; itemIndex < positions.Count; itemIndex++)
            {
                var randomIndex = Random.Range(0, positions.Count);

                var itemRef = positions[itemIndex];
                positions[itemIndex] = positions[randomIndex];
                positions[randomIndex] = itemRef;
            }

            for (int babyIndex = 0; babyIndex < WorldBaby.All.Count; babyIndex++)
            {
                var baby = WorldBaby.All[babyIndex];
                var position = baby.Position;
                baby.Position = new Vector3(positions[babyIndex], position.y, position.z);
            }

            // The camera is re-centred on the hero after the positions change.
            CameraController.SnapToHero();
        }

        protected virtual void InitFramesPerSecond()
        {
        }
    }
}
