// Stand-in for the maker's touch library (SagoTouch), written from the game's callers: touches read from
// the engine's Input each frame and dispatched to single-touch observers by priority, with swallowing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SagoTouch {
	public interface ISingleTouchObserver {
		// Returning true claims the touch: the observer then gets its moves and its end.
		bool OnTouchBegan(Touch touch);
		void OnTouchMoved(Touch touch);
		void OnTouchEnded(Touch touch);
		void OnTouchCancelled(Touch touch);
	}

	// One finger from the moment it goes down until it lifts; every call for that finger gets this object.
	public class Touch {
		// A tap lifts within TapDistance screen points of where it began (sticky: a finger that strayed
		// further stays a drag) and within TapDuration seconds. 10 points is the World's 0.1-unit dead radius
		// under the host's camera; a finger held longer than half a second is a press, not a tap.
		internal const float TapDistance = 10f, TapDuration = 0.5f;

		readonly float m_StartTime;
		float m_EndTime, m_MaxDistance;
		internal TouchPhase Phase = TouchPhase.Began;
		internal readonly List<ISingleTouchObserver> Observers = new List<ISingleTouchObserver>();
		internal TouchArea Area; // the touch area holding this touch, if any

		internal Touch(Vector2 position) {
			Position = InitialPosition = position;
			m_StartTime = Time.time;
		}

		public Vector3 Position { get; private set; }
		public Vector3 InitialPosition { get; private set; }
		public bool IsCancelledOrEnded { get { return Phase == TouchPhase.Ended || Phase == TouchPhase.Canceled; } }
		// While the finger is down: whether it can still end as a tap.
		public bool IsTap {
			get {
				float duration = (IsCancelledOrEnded ? m_EndTime : Time.time) - m_StartTime;
				return Phase != TouchPhase.Canceled && m_MaxDistance <= TapDistance && duration <= TapDuration;
			}
		}

		internal void Update(Vector2 position, TouchPhase phase) {
			Position = position;
			Phase = phase;
			m_MaxDistance = Mathf.Max(m_MaxDistance, Vector3.Distance(Position, InitialPosition));
			if (IsCancelledOrEnded) m_EndTime = Time.time;
		}
	}

	// One dispatcher, kept across scenes by the host (its Instance is the last that woke up).
	public class TouchDispatcher : MonoBehaviour {
		public enum TouchesMode { OneByOne }

		class Entry {
			public ISingleTouchObserver Observer;
			public int Priority, Order;
			public bool Swallows;
		}

		static readonly List<Entry> s_Entries = new List<Entry>(); // highest priority first, then in the order added
		static readonly Dictionary<int, Touch> s_Touches = new Dictionary<int, Touch>();
		static int s_NextOrder;

		public static TouchDispatcher Instance { get; private set; }

		void Awake() { Instance = this; }

		// Adding an observer that is already there changes its priority and swallowing in place.
		public void Add(ISingleTouchObserver observer, int priority = 0, bool swallowsTouches = false) {
			AddObserver(observer, priority, swallowsTouches);
		}

		public void Add(ISingleTouchObserver observer, TouchesMode mode, bool swallowsTouches) {
			AddObserver(observer, 0, swallowsTouches);
		}

		// The observer gets nothing more, not even the end of a touch it claimed.
		public void Remove(ISingleTouchObserver observer) { RemoveObserver(observer); }

		internal static void AddObserver(ISingleTouchObserver observer, int priority, bool swallows) {
			if (observer == null) return;
			Entry entry = s_Entries.Find(e => e.Observer == observer);
			if (entry == null) entry = new Entry { Observer = observer, Order = s_NextOrder++ };
			else s_Entries.Remove(entry);
			entry.Priority = priority;
			entry.Swallows = swallows;
			int index = s_Entries.FindIndex(e => e.Priority < priority || e.Priority == priority && e.Order > entry.Order);
			s_Entries.Insert(index < 0 ? s_Entries.Count : index, entry);
		}

		internal static void RemoveObserver(ISingleTouchObserver observer) {
			s_Entries.RemoveAll(e => e.Observer == observer);
			foreach (Touch touch in s_Touches.Values) touch.Observers.Remove(observer);
		}

		void Update() {
			if (Instance != this) return;
			s_Entries.RemoveAll(e => !IsLive(e.Observer));
			foreach (UnityEngine.Touch t in Input.touches) Dispatch(t);
		}

		static void Dispatch(UnityEngine.Touch t) {
			Touch touch;
			if (t.phase == TouchPhase.Began) {
				touch = new Touch(t.position);
				s_Touches[t.fingerId] = touch;
				// Highest priority first; observers added or removed meanwhile are respected.
				foreach (Entry e in s_Entries.ToArray()) {
					if (!s_Entries.Contains(e) || !IsLive(e.Observer)) continue;
					if (!Call(() => e.Observer.OnTouchBegan(touch)) || !s_Entries.Contains(e)) continue;
					touch.Observers.Add(e.Observer);
					// A touch area swallows only the touches that went down on it.
					if (e.Swallows && (!(e.Observer is TouchArea area) || area.Holds(touch))) break;
				}
				return;
			}
			if (!s_Touches.TryGetValue(t.fingerId, out touch)) return;
			touch.Update(t.position, t.phase);
			if (touch.IsCancelledOrEnded) s_Touches.Remove(t.fingerId);
			// Stationary counts as a move: a held finger reports every frame.
			foreach (ISingleTouchObserver o in touch.Observers.ToArray()) {
				if (!touch.Observers.Contains(o) || !IsLive(o)) continue;
				Call(() => {
					if (t.phase == TouchPhase.Ended) o.OnTouchEnded(touch);
					else if (t.phase == TouchPhase.Canceled) o.OnTouchCancelled(touch);
					else o.OnTouchMoved(touch);
					return true;
				});
			}
		}

		// One observer's exception is logged and does not keep the others from their touches.
		static bool Call(Func<bool> call) {
			try { return call(); } catch (Exception e) { Debug.LogException(e); return false; }
		}

		static bool IsLive(ISingleTouchObserver o) { return !(o is UnityEngine.Object obj) || obj; }
	}
}
