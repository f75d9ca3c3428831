/*
 * Turns touches on its 2D colliders into a cycle of UnityEvents, optionally remembered across
 * worlds. While enabled it is registered with the TouchDispatcher at its priority. It claims a
 * touch only when it holds none and the touch's world point lies on one of its active child
 * colliders. Depending on the mode, it fires when it claims the touch, when the touch ends, or
 * when it ends as a tap. Each firing runs the next event and advances the index with wraparound.
 * With world state on, the last fired index is saved on destroy and replayed on Start, so the
 * object resumes its earlier look.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using SagoTouch;
using Touch = SagoTouch.Touch;

namespace Babies.World {
	public class SimpleTouchable : MonoBehaviour, ISingleTouchObserver {
		public enum EventTriggerMode {
			Tap,
			TouchBegin,
			TouchEnd,
			TouchBeginAndEnd
		}

		[SerializeField] protected int m_Priority; // For ordering touchables
		[SerializeField] protected bool m_TouchesPassThrough; // Let other objects get a call to TouchBegan but hijack TouchEnded? Useful for things like swipe-overs.
		[SerializeField] protected bool m_UseWorldState; // Track past behavior of this object across Worlds
		[SerializeField] protected bool m_DoEventsAtStartup; // If true, the object's events are automatically invoked on startup. If WorldState.m_UseWorldState is set and there's previous behavior, this will not call the events.
		[SerializeField] protected EventTriggerMode m_EventTrigger; // When the sensor should invoke events
		[SerializeField] protected UnityEvent[] m_TouchEvents; // Events to invoke
		[NonSerialized] protected int m_NextEventIndex;
		[NonSerialized] protected Transform m_Transform;

		public virtual bool DoEventsAtStartup { 
			get { return m_DoEventsAtStartup; }
		}

		public virtual EventTriggerMode EventTrigger { 
			get { return m_EventTrigger; }
		}

		/// <remarks> The higher the number, the earlier the touchable will get TouchBegan events. </remarks>
		public virtual int Priority {
			get { return m_Priority; }
		}

		public virtual Touch Touch {
			get;
			protected set;
		}

		public virtual bool TouchesPassThrough { 
			get { return m_TouchesPassThrough; }
		}

		public virtual UnityEvent[] TouchEvents {
			get { return m_TouchEvents; }
		}

		public virtual Transform Transform {
			get {
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		public virtual bool UseWorldState {
			get { return m_UseWorldState; }
		}

		protected int NextEventIndex {
			get { return m_NextEventIndex; }
			// The index wraps to 0 after the last event.
			set { m_NextEventIndex = value % m_TouchEvents.Length; }
		}

		protected bool TriggersOnTouchBegin {
			get { return EventTrigger == EventTriggerMode.TouchBegin || EventTrigger == EventTriggerMode.TouchBeginAndEnd; }
		}
		
		protected bool TriggersOnTouchEnd {
			get { return EventTrigger == EventTriggerMode.TouchEnd || EventTrigger == EventTriggerMode.TouchBeginAndEnd; }
		}
		
		protected bool TriggersOnTap {
			get { return EventTrigger == EventTriggerMode.Tap; }
		}

		protected bool HasInvoked { 
			get;
			set;
		}

		protected bool DidRestoreEvents {
			get;
			set;
		}

		protected int LastInvokedEventIndex {
			get;
			set;
		}

		// Methods	

		public virtual void InvokeTouchEvents() {
			// The index of the event just run is remembered for SaveToWorldState before the index
			// moves on.
			TouchEvents[NextEventIndex].Invoke();
			LastInvokedEventIndex = NextEventIndex;
			HasInvoked = true;
			NextEventIndex++;
		}

		public virtual bool OnTouchBegan(Touch touch) {
			// If this object already has a touch reference, it's going to be a bit confused. Ignore new touches.
			if (Touch == null) {
				// The touch is converted to a world point using this transform, then tested
				// against active child colliders only, since inactive ones are excluded by the
				// false argument.
				Vector2 worldPoint = CameraUtils.TouchToWorldPoint(touch, Transform, Camera.main);
				Collider2D [] cols = GetComponentsInChildren<Collider2D>(false);
				foreach (Collider2D col in cols) {
					if (col.OverlapPoint(worldPoint)) {
						Touch = touch;
						if (TriggersOnTouchBegin) {
							InvokeTouchEvents();
						}
						return true;
					}
				}
			}
			return false;
		}

		public virtual void OnTouchMoved(Touch touch) {
		}

		public virtual void OnTouchEnded(Touch touch) {
			// TouchEnd and TouchBeginAndEnd fire on every end, tap or not. Tap fires only when the
			// touch counts as a tap.
			if ((touch.IsTap && TriggersOnTap) || TriggersOnTouchEnd) {
				InvokeTouchEvents();
			}
			// Clearing the claim lets the next touch be accepted. A cancel takes the same path, so
			// a cancelled touch also fires in TouchEnd mode.
			Touch = null;
		}

		public virtual void OnTouchCancelled(Touch touch) {
			OnTouchEnded(touch);
		}

		public virtual void Reset() {
			m_Priority = 0;
			m_TouchesPassThrough = false;
			m_UseWorldState = false;
			m_DoEventsAtStartup = false;
			m_EventTrigger = EventTriggerMode.Tap;
		}

		protected virtual void Start() {
			if (UseWorldState) {
				RestoreFromWorldState();
			}

			// A restore has already fired the saved event, so the startup firing is skipped;
			// otherwise the object would advance twice.
			if (DoEventsAtStartup && !DidRestoreEvents) {
				InvokeTouchEvents();
			}
		}

		protected virtual void OnEnable() {
			if (TouchDispatcher.Instance) {
				// Pass-through is expressed by inverting the third argument.
				TouchDispatcher.Instance.Add(this, Priority, !TouchesPassThrough);
			}
		}

		protected virtual void OnDisable() {
			if (TouchDispatcher.Instance) {
				TouchDispatcher.Instance.Remove(this);
			}
		}

		protected virtual void OnDestroy() {
			if (UseWorldState) {
				SaveToWorldState();
			}
		}
		
		protected void SaveToWorldState() {
			if ((WorldState.Current) && HasInvoked) {
				// Nothing is saved until the object has fired at least once, so an untouched
				// object leaves no entry.
				WorldState.Current.Save(WorldState.MakePathKey(this), LastInvokedEventIndex);
			}
		}
		
		protected void RestoreFromWorldState() {
			if (WorldState.Current) {
				object event_idx = WorldState.Current.Restore(WorldState.MakePathKey(this), true);
				if (event_idx != null) {
					// For example, with 3 events and a saved index of 1, event 1 runs again and
					// NextEventIndex becomes 2, matching where the object left off.
					NextEventIndex = (int)event_idx;
					this.InvokeTouchEvents();
					this.DidRestoreEvents = true;
				} 

			}
		}
	}
}
