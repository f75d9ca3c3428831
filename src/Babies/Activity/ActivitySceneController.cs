/*
 * Scene controller for an activity that picks which baby variant under the scene is shown, then
 * finds that baby's Puppet and registers itself as its observer and, when IsTouchEnabled is set,
 * as a touch observer. Awake may replace the shared baby choice with ActiveBabyForTesting before
 * anything reads Puppet. OnEnable and OnDisable add and remove these registrations, and the
 * transition callbacks show and hide the current ContinueButton. The touch and puppet callbacks
 * are virtual no-ops for subclasses to override.
 */
using UnityEngine;
using SagoNavigation;
using SagoTouch;
using BabyPuppet;
using Touch = SagoTouch.Touch;

namespace Babies.Activity
{
	public class ActivitySceneController : SceneController, ISingleTouchObserver, IPuppetObserver
	{
		[Header("Testing")]
		[SerializeField]
		[Tooltip("Force a specific baby active in the editor.")]
		public BabyName ActiveBabyForTesting;

		[Header("Touch")]
		[SerializeField]
		public bool IsTouchEnabled = false;
		[TalveLio.Disable(typeof(ActivitySceneController), "IsNotTouchEnabled")]
		[SerializeField]
		public int TouchPriority = 0;

		private Puppet m_Puppet;

		public static ActivitySceneController Current { get { return SceneNavigator.Instance ? SceneNavigator.Instance.CurrentSceneController as ActivitySceneController : null; } }

		public Puppet Puppet
		{
			get
			{
				if(m_Puppet == null)
				{
					// Choosers set their visibility before the search, so GetComponentInChildren,
					// which skips inactive objects by default, finds the Puppet of the shown baby.
					ApplyActiveBaby();
					m_Puppet = GetComponentInChildren<Puppet>();
				}

				return m_Puppet;
			}
		}

		/// <summary>
		/// Named by the Disable attribute on TouchPriority; returns true only for an
		/// ActivitySceneController with touch off, and false for null or any other type.
		/// </summary>
		public static bool IsNotTouchEnabled(Object obj)
		{
			ActivitySceneController activitySceneController = obj as ActivitySceneController;
			return activitySceneController && !activitySceneController.IsTouchEnabled;
		}

		protected override void Awake()
		{
			base.Awake();

			if(SagoAudio.AudioManager.Instance)
			{
				SagoAudio.AudioManager.Instance.Init();
			}

			ApplyActiveBabyForTesting();

			InitFramesPerSecond();
		}

		protected virtual void OnDrawGizmosSelected()
		{
			ApplyActiveBabyForTesting();
		}

		protected virtual void OnDisable()
		{
			TouchDispatcher.Instance.Remove(this);

			// Reading Puppet here may apply the baby choice and search the children if no Puppet
			// is cached yet.
			if(Puppet)
			{
				Puppet.RemoveObserver(this);
			}
		}

		protected virtual void OnEnable()
		{
			Application.targetFrameRate = 60;

			if(IsTouchEnabled)
			{
				TouchDispatcher.Instance.Add(this, TouchPriority);
			}

			if(Puppet)
			{
				Puppet.AddObserver(this);
			}
		}

		#region ISingleTouchObserver

		// Public Methods

		public virtual bool OnTouchBegan(Touch touch)
		{
			return false;
		}

		public virtual void OnTouchMoved(Touch touch) { }

		public virtual void OnTouchEnded(Touch touch) { }

		/// <summary>
		/// A cancelled touch takes the same path as an ended one, so overriding OnTouchEnded covers
		/// both.
		/// </summary>
		public virtual void OnTouchCancelled(Touch touch)
		{
			this.OnTouchEnded(touch);
		}

		#endregion

		#region IPuppetObserver

		// Public Methods

		public virtual void OnBodyBehaviourComplete(BodyBehaviour behaviour) { }
		public virtual void OnFaceBehaviourComplete(FaceBehaviour behaviour) { }
		public virtual void OnPokePuppet(Puppet puppet) { }

		#endregion

		#region SceneController

		// Public Methods

		public override void OnSceneDidTransitionIn(SceneController sceneController, SceneTransition transition)
		{
			base.OnSceneDidTransitionIn(sceneController, transition);

			if(ContinueButton.Current)
			{
				// Shown half a second after the scene arrives; when leaving, Hide runs first and
				// HideImmediate runs once the transition out is done.
				ContinueButton.Current.ShowAfterDelay(0.5f);
			}
		}

		public override void OnSceneWillTransitionOut(SceneController sceneController, SceneTransition transition)
		{
			base.OnSceneWillTransitionOut(sceneController, transition);

			if(ContinueButton.Current)
			{
				ContinueButton.Current.Hide();
			}
		}

		public override void OnSceneDidTransitionOut(SceneController sceneController, SceneTransition transition)
		{
			base.OnSceneDidTransitionOut(sceneController, transition);

			if(ContinueButton.Current)
			{
				ContinueButton.Current.HideImmediate();
			}
		}

		#endregion

		protected void ApplyActiveBaby()
		{
			// Passing true includes inactive children, so a chooser hidden earlier can be shown
			// again when the choice changes.
			foreach(ActivityBabyChooser activityBabyChooser in this.GetComponentsInChildren<ActivityBabyChooser>(true))
			{
				activityBabyChooser.SetActive();
			}
		}

		protected void ApplyActiveBabyForTesting()
		{
			// While playing, only the scene whose loaded level name equals SceneName overrides the
			// choice; outside play mode, as from OnDrawGizmosSelected, it always proceeds.
			if(Application.isPlaying && Application.loadedLevelName != SceneName)
				return;

			// Reading ActiveBaby may first pick a random baby; an equal value skips toggling the
			// children again.
			if(ActivityBabyChooser.ActiveBaby == this.ActiveBabyForTesting)
				return;

			ActivityBabyChooser.ActiveBaby = this.ActiveBabyForTesting;
			ApplyActiveBaby();
		}

		/// <summary>
		/// Called last in Awake; empty here.
		/// </summary>
		protected virtual void InitFramesPerSecond() { }
	}
}
