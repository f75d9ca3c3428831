/*
 * Fires a cycle of UnityEvents when colliders enter, stay in or leave this object's trigger,
 * depending on the chosen mode. Each firing invokes one event and advances the index with
 * wraparound, so successive triggers step through the array. A minimum interval since the last
 * firing throttles the calls, which matters most for WhileIn, since stay callbacks arrive every
 * physics step. 3D trigger callbacks are routed into the 2D handlers with a null collider, which
 * those handlers never read. MenuSetup runs from the context menu and from Reset, and adds a
 * kinematic Rigidbody2D and a trigger collider.
 */
using System;
using UnityEngine;
using SagoTouch;

namespace Babies.World {
	public class SimpleSensor : MonoBehaviour {
		public enum EventTriggerMode {
			OnEnter,
			OnExit,
			OnEnterAndExit,
			WhileIn
		}

		[SerializeField] protected bool m_DoEventsAtStartup; // If true, the sensor's events are automatically invoked on startup
		[SerializeField] protected EventTriggerMode m_EventTrigger; // When the sensor should invoke events
		[SerializeField] protected float m_MinTimeInterval; // How offten, in seconds, the sensor should fire
		[SerializeField] protected UnityEngine.Events.UnityEvent[] m_Events; // Events to invoke based on the trigger condition
		[NonSerialized] protected int m_CurrentEventIndex;
		[NonSerialized] protected Transform m_Transform;

		public virtual bool DoEventsAtStartup {
			get { return m_DoEventsAtStartup; }
		}

		public virtual UnityEngine.Events.UnityEvent[] Events {
			get { return m_Events; }
		}

		public virtual EventTriggerMode EventTrigger {
			get { return m_EventTrigger; }
		}

		public virtual float LastInvokeTime {
			get;
			protected set;
		}

		public virtual float MinTimeInterval {
			get { return m_MinTimeInterval; }
		}

		public virtual Transform Transform {
			get {
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		protected int CurrentEventIndex {
			get { return m_CurrentEventIndex; }
			// The index wraps: with 3 events, stepping from 2 to 3 stores 0.
			set { m_CurrentEventIndex = value % m_Events.Length; }
		}

		protected bool TriggersOnEnter {
			get { return EventTrigger == EventTriggerMode.OnEnter || EventTrigger == EventTriggerMode.OnEnterAndExit; }
		}

		protected bool TriggersOnExit {
			get { return EventTrigger == EventTriggerMode.OnExit || EventTrigger == EventTriggerMode.OnEnterAndExit; }
		}

		protected bool TriggersOnStay {
			get { return EventTrigger == EventTriggerMode.WhileIn; }
		}

		
		// Methods	

		public virtual void InvokeEvents() {
			// LastInvokeTime starts at 0, so with an interval of 0.5 nothing fires, the startup
			// call included, until Time.time reaches 0.5.
			if (Time.time >= LastInvokeTime + MinTimeInterval) {
				Events[CurrentEventIndex].Invoke();
				CurrentEventIndex++;
				// The clock restarts only on a real firing. Throttled calls do not push it back.
				LastInvokeTime = Time.time;
			}
		}

		public virtual void Reset() {
			m_DoEventsAtStartup = false;
			m_EventTrigger = EventTriggerMode.OnEnter;
			m_MinTimeInterval = 0.0f;
			// Reset also builds the physics pieces, so adding the component in the editor sets
			// them up at once.
			MenuSetup();
		}

		protected virtual void OnTriggerEnter2D(Collider2D col) {
			if (TriggersOnEnter) {
				InvokeEvents();
			}
		}

		protected virtual void OnTriggerEnter(Collider col) {
			OnTriggerEnter2D(null);
		}

		protected virtual void OnTriggerStay2D(Collider2D col) {
			if (TriggersOnStay) {
				InvokeEvents();
			}
		}

		protected virtual void OnTriggerStay(Collider col) {
			OnTriggerStay2D(null);
		}

		protected virtual void OnTriggerExit2D(Collider2D col) {
			if (TriggersOnExit) {
				InvokeEvents();
			}
		}

		protected virtual void OnTriggerExit(Collider col) {
			OnTriggerExit2D(null);
		}

		protected virtual void Start() {
			if (DoEventsAtStartup) {
				InvokeEvents();
			}
		}

		[ContextMenu("Setup")]
		protected void MenuSetup() {
			// Make a rigidbody
			Rigidbody2D rb = GetComponent<Rigidbody2D>();
			if(rb == null) {
				rb = gameObject.AddComponent<Rigidbody2D>();
			}
			// Kinematic, so physics never moves the sensor while its trigger still gets callbacks.
			rb.isKinematic = true;

			// Ensure there's a trigger on the object somewhere
			Collider2D col = GetComponentInChildren<Collider2D>();
			if(col == null) {
				// Any Collider2D in the children satisfies the check. A CircleCollider2D is added
				// to this object only when none exists.
				col = gameObject.AddComponent<CircleCollider2D>();
			}
			col.isTrigger = true;
			gameObject.layer = 0;
		}
	}
}
