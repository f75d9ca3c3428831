/*
 * Shows a hint marker when the hero baby walks within a horizontal window around it and hides it
 * again once the hero leaves a wider window. Update drives a three-state machine. Every real
 * change of State records the start time and scale, then OnStateDidChange sets the target scale,
 * plays audio and raises the C# delegate and the UnityEvents. Scaling is a damped spring for the
 * first 1.1 s after showing, then a steady breathing pulse. Hiding shrinks the marker over 0.25 s
 * and then turns its renderer off. The scene transitioning out forces the hint back to Hidden.
 */
namespace Babies.World
{
	using UnityEngine;
	using UnityEngine.Events;
	using SagoAudio;

	public partial class ActivityHint : MonoBehaviour
	{
		public enum ActivityHintState { Unknown, Hidden, Showing }
		/// <summary>
		/// Raised with true on every entry into Showing and with false on every entry into Hidden,
		/// before the matching UnityEvent.
		/// </summary>
		public delegate void OnShowChangeDelegate(ActivityHint hint, bool showing);

		[Range(-6f, 0f)]
		[SerializeField]
		protected float m_ActivationDistanceLeft;
		
		[Range(0f, 6f)]
		[SerializeField]
		protected float m_ActivationDistanceRight;

		[SerializeField]
		protected Transform m_ScalingTransform;

		[SerializeField]
		protected UnityEvent m_OnShow;

		[SerializeField]
		protected UnityEvent m_OnHide;

		AudioSet m_AudioSet;
		/// <summary>
		/// Looked up once in the children and then cached.
		/// </summary>
		public AudioSet AudioSet => m_AudioSet = m_AudioSet ?? GetComponentInChildren<AudioSet>();
	}

	public partial class ActivityHint
	{
		[System.NonSerialized]
		protected ActivityHintState m_State;

		[System.NonSerialized]
		protected MeshRenderer m_MeshRenderer;
		
		[System.NonSerialized]
		protected Transform m_Transform;

		public virtual float ActivationDistanceLeft
		{
			get { return m_ActivationDistanceLeft; }
			set { m_ActivationDistanceLeft = value; }
		}
		public virtual float ActivationDistanceRight
		{
			get { return m_ActivationDistanceRight; }
			set { m_ActivationDistanceRight = value; }
		}
		public virtual bool IsShowing
		{
			get { return (State == ActivityHintState.Showing); }
		}
		public virtual MeshRenderer MeshRenderer
		{
			// Cached after the first child lookup and used to show and hide the marker.
			get { return m_MeshRenderer = m_MeshRenderer ?? GetComponentInChildren<MeshRenderer>(); }
		}
		public virtual UnityEvent OnHideEvent
		{
			get { return m_OnHide; }
		}
		public virtual UnityEvent OnShowEvent
		{
			get { return m_OnShow; }
		}
		public virtual OnShowChangeDelegate OnShowChanged
		{
			get;
			set;
		}

		public virtual Vector3 Scale
		{
			get { return ScalingTransform.localScale; }
			protected set { ScalingTransform.localScale = value; }
		}
		public virtual Transform ScalingTransform
		{
			get
			{
				// With no scaling transform assigned, the hint scales its own transform.
				if (!m_ScalingTransform) { m_ScalingTransform = this.Transform; }
				return m_ScalingTransform;
			}
		}
		public virtual WorldSceneController Scene
		{
			get { return WorldSceneController.Current; }
		}
		public virtual ActivityHintState State
		{
			get { return m_State; }
			protected set
			{
				var oldState = m_State; var newState = value;
				// Assigning the current value does nothing, so callers that need the change
				// callbacks to run again pass through Unknown first.
				if (oldState != newState)
				{
					OnStateWillChange(oldState, newState);
					m_State = value;
					// StateStartTime and StateStartScale are captured before OnStateDidChange
					// runs, so StateTime is 0 and the scale-down starts from the scale the hint
					// had at the moment of the change.
					StateStartTime = Time.time;
					StateStartScale = Scale;
					OnStateDidChange(oldState, newState);
				}
			}
		}
		public virtual float StateTime
		{
			get { return Time.time - StateStartTime; }
		}
		public virtual Vector3 StateStartScale
		{
			get;
			protected set;
		}
		public virtual float StateStartTime
		{
			get;
			protected set;
		}
		public virtual Transform Transform
		{
			get { return m_Transform = m_Transform ?? GetComponent<Transform>(); }
		}


		public virtual void Bounce()
		{
			// Going through Unknown makes the Showing transition run again: the sound plays, the
			// renderer is enabled and the velocity is zeroed.
			if (State == ActivityHintState.Showing)
			{ State = ActivityHintState.Unknown; }
			State = ActivityHintState.Showing;
			// The kick is set after the state change because entering Showing resets ScaleVelocity
			// to zero.
			ScaleVelocity = new Vector3(10f, 10f, 0f);
		}
		public virtual void HideImmediate()
		{
			// Entering Hidden sets TargetScale to 0.8, so the snap uses that size. Turning the
			// renderer off makes Update skip the gradual scale-down.
			State = ActivityHintState.Hidden;
			Scale = TargetScale;
			MeshRenderer.enabled = false;
		}
		/// <summary>
		/// Unity calls this when the component is added or reset in the editor. It gives a window
		/// of 3 units on each side.
		/// </summary>
		public virtual void Reset()
		{
			m_ActivationDistanceLeft = -3f;
			m_ActivationDistanceRight = 3f;
		}

		protected virtual void Start()
		{
			// DefaultScale must be captured before the first state change, because Showing uses it
			// as the spring target and the breathing base.
			DefaultScale = ScalingTransform.localScale;
			// The default state is Unknown, so this is a real change: TargetScale is set and the
			// hide callbacks fire once at startup.
			State = ActivityHintState.Hidden;
			Scene.OnSceneTransitionedOut += OnSceneTransitionedOut;
		}
		protected virtual void Update()
		{
			switch (State)
			{
			case ActivityHintState.Unknown: { break; }
			case ActivityHintState.Hidden:
				{
					if (ShouldBecomeVisible)
					{
						State = ActivityHintState.Showing;
					}
					else if (MeshRenderer.enabled && UpdateScaleDown())
					{
						MeshRenderer.enabled = false;
					}
					break;
				}
			case ActivityHintState.Showing:
				{
					// Otherwise it keeps animating; the spring and breathing motion never stop
					// while showing.
					if (ShouldBecomeHidden)
					{
						State = ActivityHintState.Hidden;
					}
					else
					{
						UpdateActiveScale();
					}
					break;
				}
			}
		}
		protected virtual void OnDrawGizmosSelected()
		{
			// The lines are drawn in the hint's local space, one at each activation offset, and
			// each is 6 units tall.
			Gizmos.matrix = this.Transform.localToWorldMatrix;

			Gizmos.color = new Color32(239, 215, 85, 255);
			Gizmos.DrawLine(new Vector3(ActivationDistanceRight, 3f, 0f), new Vector3(ActivationDistanceRight, -3f, 0f));
			Gizmos.DrawLine(new Vector3(ActivationDistanceLeft, 3f, 0f), new Vector3(ActivationDistanceLeft, -3f, 0f));
		}
	}

	public partial class ActivityHint
	{
		protected Vector3 DefaultScale
		{
			get;
			set;
		}
		protected bool IsInView
        {
			get
            {
				// Only the horizontal viewport coordinate is checked, so a hint above or below the
				// screen still counts as in view.
				var viewportPoint = Camera.main.WorldToViewportPoint(this.Transform.position);
				return viewportPoint.x >= 0f && viewportPoint.x <= 1f;
            }
        }
		protected Vector3 ScaleVelocity
		{
			get;
			set;
		}
		protected bool ShouldBecomeVisible
		{
			// For example, with -3 and 3, the hint shows when the hero is strictly between 3 units
			// left and 3 units right, and the hint is on screen.
			get { return IsHeroInRange(ActivationDistanceLeft, ActivationDistanceRight) && IsInView; }
		}
		protected bool ShouldBecomeHidden
		{
			// The 0.75-unit margin on each side and the 1.5 s minimum stop the hint flickering
			// when the hero stands near an edge. With -3 and 3, it hides only outside -3.75 to
			// 3.75.
			get { return !IsHeroInRange(ActivationDistanceLeft - 0.75f, ActivationDistanceRight + 0.75f) && StateTime > 1.5f; }
		}
		protected Vector3 TargetScale
		{
			get;
			set;
		}

		protected void OnSceneTransitionedOut()
		{
			State = ActivityHintState.Unknown;
			// Passing through Unknown forces the Hidden callbacks to fire even if the hint was
			// already hidden.
			State = ActivityHintState.Hidden;
		}
		protected void OnStateWillChange(ActivityHintState oldState, ActivityHintState newState)
		{

		}
		protected void OnStateDidChange(ActivityHintState oldState, ActivityHintState newState)
		{
			switch (State)
			{
			case ActivityHintState.Unknown: { break; }
			case ActivityHintState.Hidden:
				{
					
					// This is an absolute scale, not relative to DefaultScale.
					TargetScale = new Vector3(0.8f, 0.8f, 0.8f);
					
					if (OnShowChanged != null)
					{ OnShowChanged.Invoke(this, false); }

					if (OnHideEvent != null)
					{ OnHideEvent.Invoke(); }
					
					break;
				}
			case ActivityHintState.Showing:
				{
					// The sound plays, and the renderer is re-enabled, on every entry into
					// Showing, including the re-entry made by Bounce.
					AudioSet.Play("Hint");
					TargetScale = DefaultScale;
					ScaleVelocity = Vector3.zero;
					MeshRenderer.enabled = true;
					
					if (OnShowChanged != null)
					{ OnShowChanged.Invoke(this, true); }

					if (OnShowEvent != null)
					{ OnShowEvent.Invoke(); }
					break;
				}
			}
		}
		
		protected bool IsHeroInRange(float leftMaxDistance, float rightMaxDistance)
		{
			var hero = WorldBaby.Hero;
			// With no hero, the hero never counts as in range, so the hint cannot show and can
			// hide after its minimum time.
			if (hero)
			{
				// Only the x distance counts; both bounds are exclusive.
				var deltaX = hero.Transform.position.x - this.Transform.position.x;
				return deltaX > leftMaxDistance && deltaX < rightMaxDistance;
			}
			return false;
		}
		
		protected bool UpdateScaleDown()
		{
			// This is a 0.25 s linear blend. For example, at StateTime 0.1 the percent is 0.4, and
			// it returns true from 0.25 s on.
			var percent = Mathf.Clamp01(StateTime / 0.25f);
			Scale = Vector3.Lerp(StateStartScale, TargetScale, percent);
			return percent >= 1f;
		}
		protected void UpdateActiveScale()
		{
			// bounce scaling in.
			if (StateTime < 1.1f)
			{
				var distToTarget = TargetScale - Scale;
				// The pull toward the target is added per frame and is not scaled by deltaTime.
				// The damping is scaled: at 60 fps the velocity is multiplied by about 0.86 each
				// frame.
				ScaleVelocity += distToTarget * (5f * 0.9f);
				ScaleVelocity *= (1f - 8.5f * Time.deltaTime);
				
				Scale += ScaleVelocity * Time.deltaTime;
			}
			else
			{
				// sinWave to breath
				Scale = (1f + 0.1f * Mathf.Sin((StateTime - 1.1f) * Mathf.PI * 2f * 1f)) * DefaultScale;
			}
		}
	}
}
