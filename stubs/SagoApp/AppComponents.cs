// Stand-in for the maker's app library (SagoApp), written from the game's callers: the scale bounce, the
// loading spinner and the home button.
using SagoTouch;
using UnityEngine;
using Touch = SagoTouch.Touch;

namespace SagoApp {
	// Trigger() bounces the scale from wherever it is up past the base scale by AmplitudeInPercent, dips a
	// little below and settles on the base scale, over Duration seconds. The behaviour is enabled exactly
	// while a bounce runs.
	public class BounceScaleBehaviour : MonoBehaviour {
		public float AmplitudeInPercent = 20f;
		public float Duration = 0.4f;

		Vector3 m_BaseScale, m_StartScale;
		bool m_HasBase, m_Bouncing;
		float m_Amplitude, m_StartTime;

		void Awake() {
			if (!m_HasBase) Init();
		}

		// Records the current scale as the one bounces settle on.
		public void Init() {
			m_BaseScale = transform.localScale;
			m_HasBase = true;
		}

		public void Trigger() {
			if (!m_HasBase) Init();
			m_StartScale = transform.localScale;
			m_Amplitude = AmplitudeInPercent / 100f;
			m_StartTime = Time.time;
			m_Bouncing = true;
			enabled = true;
		}

		void Update() {
			float p = Duration > 0f ? (Time.time - m_StartTime) / Duration : 1f;
			if (!m_Bouncing || p >= 1f) {
				if (m_Bouncing) transform.localScale = m_BaseScale;
				m_Bouncing = false;
				enabled = false;
				return;
			}
			Vector3 peak = m_BaseScale * (1f + m_Amplitude), dip = m_BaseScale * (1f - m_Amplitude * 0.25f);
			if (p < 0.4f) transform.localScale = Vector3.Lerp(m_StartScale, peak, Mathf.Sin(p / 0.4f * Mathf.PI * 0.5f));
			else if (p < 0.7f) transform.localScale = Vector3.Lerp(peak, dip, EaseInOut((p - 0.4f) / 0.3f));
			else transform.localScale = Vector3.Lerp(dip, m_BaseScale, EaseInOut((p - 0.7f) / 0.3f));
		}

		static float EaseInOut(float t) { return (1f - Mathf.Cos(t * Mathf.PI)) * 0.5f; }
	}

	// Shown while a scene loads; nothing is drawn. The navigator removes it when the new scene is in.
	public class LoadingSpinner : MonoBehaviour {
		public static LoadingSpinner Create() {
			var go = new GameObject("Loading Spinner");
			DontDestroyOnLoad(go);
			return go.AddComponent<LoadingSpinner>();
		}
	}

	// A tap on the button (through the touch area on its object) calls Action.
	[RequireComponent(typeof(TouchArea))]
	public class HomeButton : MonoBehaviour, ITouchAreaObserver {
		public System.Action Action { get; set; }

		void ITouchAreaObserver.OnTouchUp(TouchArea touchArea, Touch touch) {
			if (touch.IsTap && Action != null) Action();
		}

		void ITouchAreaObserver.OnTouchDown(TouchArea touchArea, Touch touch) { }
		void ITouchAreaObserver.OnTouchEnter(TouchArea touchArea, Touch touch) { }
		void ITouchAreaObserver.OnTouchExit(TouchArea touchArea, Touch touch) { }
		void ITouchAreaObserver.OnTouchCancelled(TouchArea touchArea, Touch touch) { }
	}
}
