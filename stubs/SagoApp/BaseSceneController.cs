// Stand-in for the maker's app library (SagoApp), written from the game's callers: the scene controller
// base that can take the touches nobody else took and navigate to its next scene.
using SagoNavigation;
using SagoTouch;
using UnityEngine;
using Touch = SagoTouch.Touch;

namespace SagoApp {
	public class BaseSceneController : SceneController, ISingleTouchObserver {
		// Below every game observer, so the scene gets only the touches that nobody above claimed.
		const int TouchPriority = int.MinValue;

		[SerializeField] bool m_ReceiveTouches;
		[SerializeField] string m_NextSceneName;
		bool m_IsOn;

		// While true (and enabled) the controller observes the touch dispatcher.
		public bool ReceiveTouches {
			get { return m_ReceiveTouches; }
			set { m_ReceiveTouches = value; UpdateTouches(); }
		}

		// The scene NavigateToNextScene goes to, by name.
		public string NextSceneName { get { return m_NextSceneName; } set { m_NextSceneName = value; } }

		protected virtual void Reset() {
			m_ReceiveTouches = false;
			m_NextSceneName = null;
		}

		protected virtual void OnEnable() {
			m_IsOn = true;
			UpdateTouches();
		}

		protected virtual void OnDisable() {
			m_IsOn = false;
			UpdateTouches();
		}

		protected virtual void Start() { }

		public void NavigateToNextScene() {
			if (string.IsNullOrEmpty(m_NextSceneName)) {
				Debug.LogWarning(name + " has no next scene to navigate to");
				return;
			}
			SceneNavigator.Instance.NavigateToScene(m_NextSceneName);
		}

		public virtual bool OnTouchBegan(Touch touch) { return false; }
		public virtual void OnTouchMoved(Touch touch) { }
		public virtual void OnTouchEnded(Touch touch) { }
		public virtual void OnTouchCancelled(Touch touch) { }

		void UpdateTouches() {
			if (m_IsOn && m_ReceiveTouches) TouchDispatcher.AddObserver(this, TouchPriority, true);
			else TouchDispatcher.RemoveObserver(this);
		}
	}
}
