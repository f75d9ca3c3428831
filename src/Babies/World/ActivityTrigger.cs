/*
 * Sends the player into an activity scene when the object is tapped or when a baby is dropped onto
 * it. Every enabled trigger registers in a shared static list, which is used to stop two
 * navigations at once and to test drops against all triggers. The state machine runs Unknown,
 * Waiting, Navigate. Waiting cycles idle animation sequences on a MeshAnimatorMultiplexer,
 * advanced by a random timer or by the sibling ActivityHint. Navigate waits for an idle exit
 * frame, plays the selected loop and starts the scene change. Per-frame polling in Update works
 * together with frame-jump and stop callbacks from observers attached in Start.
 */
namespace Babies.World
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Collections;
	using UnityEngine;
	using UnityEngine.Events;
	using SagoNavigation;
	using MelvoRo;
	using SagoTouch;
	using Touch = SagoTouch.Touch;

	/// <summary>
	/// This object has a trigger, that upon completion will lead to navigating to an activity.
	/// </summary>
	public partial class ActivityTrigger : MonoBehaviour, ISingleTouchObserver
	{
		public enum ActivityTriggerState { Unknown, Waiting, Navigate }
		public delegate void ActivityTriggerDelegate(ActivityTrigger sender);

		[SerializeField]
		[Tooltip("The scene to transition to for the activity")]
		protected SceneReference m_ActivityScene;
		
		[Tooltip("Where the camera should center on when transitioning")]
		[SerializeField]
		protected GameObject m_CameraTarget;

		[Tooltip("When zooming in, how big should the camera be")]
		[SerializeField]
		protected float m_CameraSize;

		[Tooltip("The collider that defines the touchable area")]
		[SerializeField]
		protected Collider2D m_TouchCollider;

		[Tooltip("The collider that defines the area onto which you can drop a baby to trigger")]
		[SerializeField]
		protected Collider2D m_DropCollider;

		[SerializeField]
		protected List<WorldMusic.MusicTrackSetting> m_MusicSettings;

		[SerializeField]
		protected UnityEvent m_TriggerEvents;

		[Tooltip("Cycle through the Idles, and if selected wait for the Idle to end/loop then play selected")]
		[SerializeField]
		protected AnimationSequence[] m_AnimationSequences;
	}

	public partial class ActivityTrigger
	{
		[System.NonSerialized]
		protected Transform m_CameraTargetTransform;
		[System.NonSerialized]
		protected int m_CurrentSequenceIndex;
		[System.NonSerialized]
		protected ActivityHint m_Hint;
		[System.NonSerialized]
		protected MeshAnimatorMultiplexer m_Mux;
		[System.NonSerialized]
		protected WorldSceneController m_Scene;
		[System.NonSerialized]
		protected ActivityTriggerState m_State;
		[System.NonSerialized]
		protected Transform m_Transform;

		/// <summary>
		/// Shared by every trigger; OnEnable adds to it and OnDisable removes from it.
		/// </summary>
		protected static List<ActivityTrigger> s_All = new List<ActivityTrigger>();
		public static ActivityTrigger ActiveTrigger
		{
			// Call this only while IsAnyNavigating is true, because First throws when no trigger
			// is navigating.
			get { return All.First(t => t.IsNavigating); }
		}
		public static List<ActivityTrigger> All
		{
			get { return s_All; }
		}
		public static bool IsAnyNavigating
		{
			get { return All.Any(t => t.IsNavigating); }
		}

		public virtual SceneReference ActivityScene
		{
			get { return m_ActivityScene; }
		}
		public virtual AnimationSequence[] AnimationSequences
		{
			get { return m_AnimationSequences; }
		}
		public virtual CameraController CameraController
		{
			get { return Scene.CameraController; }
		}
		public virtual Vector2 CameraTargetPosition
		{
			get { return CameraTargetTransform.position; }
		}
		public virtual float CameraSize
		{
			get { return m_CameraSize; }
		}
		public virtual Transform CameraTargetTransform
		{
			get
			{
				if (!m_CameraTargetTransform)
				{ m_CameraTargetTransform = (m_CameraTarget) ? m_CameraTarget.transform : this.Transform.parent; }
				return m_CameraTargetTransform;
			}
		}
		public virtual bool CanStartToNavigate
		{
			get
			{ return !IsAnyNavigating && (!Hint || Hint.IsShowing) && SceneNavigator.Instance && !SceneNavigator.Instance.IsBusy; }
		}
		public virtual Collider2D DropCollider
		{
			get { return m_DropCollider; }
		}
		public virtual ActivityHint Hint
		{
			get
			{
				if (!m_Hint)
				{ m_Hint = Transform.parent.GetComponentInChildren<ActivityHint>(); }
				return m_Hint;
			}
		}
		public virtual bool IsNavigating
		{
			get { return State == ActivityTriggerState.Navigate; }
		}
		public virtual bool IsReadyForZoom
		{
			// Zoom waits until the selected loop is on the multiplexer. With no multiplexer, no
			// sequences or no selected animator it is ready as soon as the trigger enters
			// Navigate.
			get { return State == ActivityTriggerState.Navigate && (Mux == null || AnimationSequences.Length == 0 || AnimationSequences[CurrentSequenceIndex].SelectedAnimator == null || AnimationSequences[CurrentSequenceIndex].SelectedAnimator == Mux.Animator); }
		}
		public virtual List<WorldMusic.MusicTrackSetting> MusicSettings
		{
			get { return m_MusicSettings; }
		}
		public virtual MeshAnimatorMultiplexer Mux
		{
			get { return m_Mux = m_Mux ?? GetComponentInChildren<MeshAnimatorMultiplexer>(); }
		}
		public virtual WorldSceneController Scene
		{
			get { return m_Scene = m_Scene ?? GetComponentInParent<WorldSceneController>(); }
		}
		public virtual ActivityTriggerState State
		{
			get { return m_State; }
			protected set
			{
				var oldState = m_State;
				var newState = value;
				if (oldState != newState)
				{
					OnStateWillChange(oldState, newState);
					m_State = value;
					OnStateDidChange(oldState, newState);
				}
			}
		}
		public virtual Collider2D TouchCollider
		{
			get { return m_TouchCollider = m_TouchCollider ?? GetComponent<Collider2D>(); }
		}
		public virtual Transform Transform
		{
			get { return m_Transform = m_Transform ?? GetComponent<Transform>(); }
		}
		public virtual UnityEvent TriggerEvents
		{
			get { return m_TriggerEvents; }
		}

		public static bool DropBabyCheck(Touch touch, WorldBaby baby)
		{
			// Drops are ignored while navigating and while the baby moves faster than 2 units per
			// second horizontally.
			if (IsAnyNavigating)
			{ return false; }

			var velocity = baby.Velocity;
			if (Mathf.Abs(velocity.x) > 2f)
			{ return false; }

			Vector2 pos = baby.Transform.position;
			foreach (var trigger in All)
			{
				if (!trigger.DropCollider)
				{ continue; }
				Vector2 touchPos = trigger.WorldTouchPosition(touch);
				// Either the touch point or the baby's own position inside the drop area counts.
				if (trigger.DropCollider.OverlapPoint(touchPos) || trigger.DropCollider.OverlapPoint(pos))
				{
					trigger.Navigate();
					// It returns true on the first overlapping trigger, even if Navigate then
					// refuses because CanStartToNavigate is false.
					return true;
				}
			}
			return false;
		}

		public void Navigate()
		{
			if (CanStartToNavigate)
			{
				State = ActivityTriggerState.Navigate;
			}
		}

		public bool OnTouchBegan(Touch touch)
		{
			// The touch is accepted only while waiting, inside the touch collider and when
			// navigation could start.
			return State == ActivityTriggerState.Waiting && TouchCollider.OverlapPoint(WorldTouchPosition(touch)) && CanStartToNavigate;
		}
		public void OnTouchMoved(Touch touch)
		{ }
		public void OnTouchEnded(Touch touch)
		{
			// Only a tap that ends inside the collider navigates; Navigate then checks the start
			// conditions again.
			if (touch.IsTap && !IsAnyNavigating && TouchCollider.OverlapPoint(WorldTouchPosition(touch)))
			{
				Navigate();
			}
		}
		public void OnTouchCancelled(Touch touch)
		{ }

		public virtual void Reset()
		{
			m_CameraSize = 1.6f;
		}

		protected virtual void OnEnable()
		{
			Register(this);
			// Registration happens even in edit mode. The touch listener is added only in play
			// mode, when a dispatcher and a collider exist.
			if (Application.isPlaying && TouchDispatcher.Instance && TouchCollider)
			{ TouchDispatcher.Instance.Add(this, 0, true); }
		}
		protected virtual void OnDisable()
		{
			Deregister(this);
			if (TouchDispatcher.Instance)
			{ TouchDispatcher.Instance.Remove(this); }
		}
		protected virtual void Start()
		{
			if (Mux)
			{
				// Each animator gets an observer whose frame-jump and stop callbacks drive the
				// sequence logic below.
				foreach (var animator in Mux.Animators)
				{
					var observer = animator.gameObject.AddComponent<MeshAnimatorObserver>();
					observer.JumpDelegate += OnMeshAnimatorJump;
					observer.StopDelegate += OnMeshAnimatorStop;
				}
			}

			if (State == ActivityTriggerState.Unknown)
			{ State = ActivityTriggerState.Waiting; }

			if (Mux && Hint)
			{
				// The hint is subscribed at most once, and only if some sequence advances on hint
				// visibility.
				for (int i = 0; i < AnimationSequences.Length; ++i)
				{
					if (AnimationSequences[i].IdleExitMode == AnimationSequenceMode.Hint)
					{
						Hint.OnShowChanged += OnHintShowChanged;
						break;
					}
				}

			}

			Scene.OnSceneTransitionedOut += OnSceneTransitionedOut;
		}
		protected virtual void Update()
		{
			if (!Mux)
			{ return; }
			// When the camera is more than 8 units away horizontally, looping animations are
			// stopped to save work.
			var shouldTogglePuppetAnimators = CameraController.Current && Mathf.Abs(CameraController.Current.Transform.position.x - Transform.position.x) > 8f;

			var seq = AnimationSequences[CurrentSequenceIndex];

			switch (State)
			{
			case ActivityTriggerState.Waiting:
				{
					var currentAni = Mux.Animator;
					if (currentAni == seq.IdleAnimator)
					{
						// A non-looping idle that has finished advances here; looping idles
						// advance in OnMeshAnimatorJump.
						if (currentAni.IsComplete && CanSequenceAdvance(seq))
						{
							if (seq.NextSequenceAnimator)
							{
								Mux.Play(seq.NextSequenceAnimator);
							}
							else
							{
								PlayNextIdle();
							}
						}
						else if (seq.HoldOnFrame >= 0 && !currentAni.IsPlaying && CanSequenceAdvance(seq))
						{
							currentAni.Play();
						}
					}
					break;
				}
			case ActivityTriggerState.Navigate:
				{
					// The switch to the selected loop waits for an allowed exit frame of the idle,
					// so the change looks seamless.
					if (Mux.Animator == seq.IdleAnimator && seq.SelectedAnimator && seq.IsIdleExitFrame(Mux.Animator.CurrentIndex))
					{
						Mux.Play(seq.SelectedAnimator);
					}
					break;
				}
			}

			WasVisible = Mux.Animator.IsVisible;
			// Held idles are left alone, because OnMeshAnimatorJump stops them on purpose.
			if (Mux.Animator.IsLoop && seq.HoldOnFrame < 0)
			{
				if (shouldTogglePuppetAnimators)
				{
					Mux.Animator.Stop();
				}
				else
				{ Mux.Animator.Play(); }
			}
		}

		protected int CurrentSequenceIndex
		{
			get { return m_CurrentSequenceIndex; }
			// The index wraps around. For example, with 3 sequences, 2 + 1 gives 0.
			set { m_CurrentSequenceIndex = value % AnimationSequences.Length; }
		}
		protected bool DoHintAdvance
		{
			get;
			set;
		}
		protected float NextSequenceTime
		{
			get;
			set;
		}
		protected bool WasVisible
		{
			get;
			set;
		}

		protected static void Register(ActivityTrigger instance)
		{
			All.Add(instance);
		}
		protected static void Deregister(ActivityTrigger instance)
		{
			All.Remove(instance);
		}
		protected void OnSceneTransitionedOut()
		{
			State = ActivityTriggerState.Unknown;
			// Passing through Unknown clears the sequence index, timers and flags. Waiting then
			// restarts the first idle, even if the trigger was already waiting.
			State = ActivityTriggerState.Waiting;
		}
		protected void OnStateWillChange(ActivityTriggerState oldState, ActivityTriggerState newState)
		{

		}
		protected void OnStateDidChange(ActivityTriggerState oldState, ActivityTriggerState newState)
		{
			switch (newState)
			{
			case ActivityTriggerState.Unknown:
				{
					m_CurrentSequenceIndex = 0;
					DoHintAdvance = false;
					NextSequenceTime = 0f;
					WasVisible = false;
					break;
				}
			case ActivityTriggerState.Waiting:
				{
					// A delta of 0 replays the current sequence's idle and does not advance.
					PlayNextIdle(0);
					break;
				}
			case ActivityTriggerState.Navigate:
				{
					if (TriggerEvents != null)
					{ TriggerEvents.Invoke(); }

					// The coroutine runs its whole body before its first yield, so the navigation
					// starts during this call.
					StartCoroutine(NavigateAsync());
					break;
				}
			}
		}
		protected IEnumerator NavigateAsync()
		{
			// WorldBaby.Hero is read without a check, so a hero must exist when navigation begins.
			Babies.Activity.ActivityBabyChooser.ActiveBaby = WorldBaby.Hero.BabyName;
			Scene.NavigateToActivity();
			
			if (MusicSettings != null && WorldMusic.Current)
			{
				WorldMusic.Current.SetOverrideSettings(MusicSettings);
			}


			var outTransition = FadeTransition.Create();
			outTransition.Duration = 0.75f;
			// The fade out lasts 0.75 s; the fade in uses the default duration.
			SceneNavigator.Instance.NavigateToScene(ActivityScene.LevelName, outTransition, FadeTransition.Create(), SagoApp.LoadingSpinner.Create(), Game.IsLowMemoryDevice);

            yield break;
        }
		protected Vector3 WorldTouchPosition(Touch touch)
		{
			return CameraUtils.ScreenToWorldPoint(touch.Position, this.Transform, Camera.main);
		}

		protected void PlayNextIdle(int delta = 1)
		{
			if (Mux)
			{
				// The new idle lasts a random time from the sequence's range. With (2, 4) it ends
				// between 2 and 4 s from now. Clearing DoHintAdvance means a hint-driven sequence
				// waits for the next show event.
				CurrentSequenceIndex += delta;
				var seq = AnimationSequences[CurrentSequenceIndex];
				Mux.Play(seq.IdleAnimator);
				NextSequenceTime = Time.time + Random.Range(seq.IdleDurationRange[0], seq.IdleDurationRange[1]);
				DoHintAdvance = false;
			}
		}
		protected void OnMeshAnimatorJump(MeshAnimator animator)
		{
			// Jumps reported while an animator is stopped are ignored.
			if (!animator.IsPlaying)
			{ return; }

			if (State == ActivityTriggerState.Waiting)
			{
				var seq = AnimationSequences[CurrentSequenceIndex];
				var canSequenceAdvance = CanSequenceAdvance(seq);
				// On its hold frame, an idle that may not advance yet is stopped, and Update
				// restarts it later.
				if (seq.HoldOnFrame == animator.CurrentIndex && !canSequenceAdvance)
				{
					animator.Stop();
				}
				else if (AnimationSequences.Length > 1 && canSequenceAdvance)
				{
					// A looping animator may advance on any jump; a non-looping one only on frame
					// 0.
					var canSequenceResetToZero = animator.CurrentIndex == 0 || animator.IsLoop;
					if (canSequenceResetToZero && animator == seq.IdleAnimator)
					{
						if (seq.NextSequenceAnimator)
						{
							Mux.Play(seq.NextSequenceAnimator);
						}
						else
						{
							PlayNextIdle();
						}
					}
				}
				else if (AnimationSequences.Length == 1 && seq.NextSequenceAnimator && animator.IsLoop)
				{
					if (animator == seq.IdleAnimator && animator.CurrentIndex == 0 && canSequenceAdvance)
					{
						Mux.Play(seq.NextSequenceAnimator);
					}
					else if (animator == seq.NextSequenceAnimator && animator.CurrentIndex == 0 && !canSequenceAdvance)
					{
						PlayNextIdle();
					}
				}
			}
		}
		protected void OnMeshAnimatorStop(MeshAnimator animator)
		{
			// Only a stop at the end of the animation counts; a manual stop, such as a hold, is
			// ignored.
			if (!animator.IsComplete)
			{ return; }

			if (animator == AnimationSequences[CurrentSequenceIndex].NextSequenceAnimator)
			{
				PlayNextIdle();
			}
		}
		protected virtual bool CanSequenceAdvance(ActivityTrigger.AnimationSequence seq)
		{
			switch (seq.IdleExitMode)
			{
			// Default mode advances once the random idle time has passed; Hint mode advances while
			// the hint is showing.
			case AnimationSequenceMode.Default: { return NextSequenceTime < Time.time; }
			case AnimationSequenceMode.Hint: { return DoHintAdvance; }
			}
			return false;
		}
		protected virtual void OnHintShowChanged(ActivityHint hint, bool showing)
		{
			var seq = AnimationSequences[CurrentSequenceIndex];
			// Hint visibility only matters while the current sequence uses Hint mode.
			if (seq.IdleExitMode == AnimationSequenceMode.Hint)
			{
				DoHintAdvance = showing;
			}
		}

		[System.Serializable]
		public enum AnimationSequenceMode { Default, Hint }

		[System.Serializable]
		public class AnimationSequence
		{
			[Tooltip("Idle Loop")]
			public MeshAnimator IdleAnimator;

			[Tooltip("How this sequence will end")]
			public AnimationSequenceMode IdleExitMode;

			[Tooltip("For Idle Loops that should stop at a particular frame (negative to ignore)")]
			public int HoldOnFrame = -1;

			[Tooltip("If set, the frames that can exit the Idle loop")]
			public List<int> IdleExitFrames;

			[Tooltip("After idle duration, play this before going to next idle in sequence")]
			public MeshAnimator NextSequenceAnimator;

			[Tooltip("Loop played when selected once this idle ends")]
			public MeshAnimator SelectedAnimator;

			[Tooltip("Random duration from this range (seconds)")]
			public Vector2 IdleDurationRange = new Vector2(2f, 4f);

			/// <summary>
			/// A looping idle exits at a listed frame, or at frame 0 if none are listed. A
			/// non-looping idle exits only on its last frame.
			/// </summary>
			public bool IsIdleExitFrame(int frame)
			{
				if (IdleAnimator.IsLoop)
				{
					if (IdleExitFrames == null || IdleExitFrames.Count == 0)
					{
						return frame == 0;
					}
					return IdleExitFrames.Contains(frame);
				}
				return frame == IdleAnimator.LastIndex;
			}
		}
	}
}
