/*
 * Fades a hint material in after the player has gone a while without touching, and fades it out
 * again on the next touch. Once its show budget is spent, it deactivates its GameObject. It
 * registers as a touch observer, so every touch that begins or moves stamps LastInputTime. Update
 * first advances the alpha fade, then runs a two-state machine that moves between Hidden and
 * Showing. The State setter fires the change hooks and resets StateStartTime. OnStateDidChange
 * captures the current alpha as the fade start, so a reversed fade continues from wherever the
 * previous one stopped. The newest enabled instance is published as Current.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SagoTouch;

namespace Babies.World {
	public class MovementHintController : MonoBehaviour, ISingleTouchObserver {
		public enum MovementHintControllerState {
			Unknown,
			Hidden,
			Showing
		}

		[SerializeField] protected float m_InitialTimeout; // The amount of time the player is allowed before an initial hint appears
		[SerializeField] protected float m_IdleTimeout; // The amount of time the player is allowed before an idle hint appears
		[SerializeField] protected int m_MaxShowCount; // Maximum number of hint appearences. -1 = infinite.
		[SerializeField] protected float m_FadeInTime; // Full fade-in time (sec)
		[SerializeField] protected float m_FadeOutTime; // Full fade-out time (sec)
		[SerializeField] protected Material m_Material; // Material to fade
		[NonSerialized] protected MovementHintControllerState m_State;
		[NonSerialized] protected Transform m_Transform;

		public static MovementHintController Current { 
			get;
			protected set;
		}

		public virtual float InitialTimeout {
			get { return m_InitialTimeout; }
		}

		public virtual float IdleTimeout {
			get { return m_IdleTimeout; }
		}

		public virtual float LastInputTime {
			get;
			protected set;
		}

		public virtual Material Material {
			get { return m_Material; }
			protected set { m_Material = value; }
		}

		public virtual int MaxShowCount {
			get { return m_MaxShowCount; }
		}

		public virtual float FadeInTime { 
			get { return m_FadeInTime;}
		}

		public virtual float FadeOutTime {
			get { return m_FadeOutTime; }
		}

		/// <summary>
		/// Assigning the state it already has does nothing, so the fade and StateStartTime are not
		/// restarted. m_State is written before OnStateDidChange runs, because that hook reads
		/// State.
		/// </summary>
		public virtual MovementHintControllerState State {
			get { return m_State; }
			protected set {
				MovementHintControllerState oldState = m_State;
				MovementHintControllerState newState = value;
				if (oldState != newState) {
					OnStateWillChange(oldState, newState);
					m_State = value;
					StateStartTime = Time.time;
					OnStateDidChange(oldState, newState);
				}
			}
		}

		public virtual float StateTime {
			get { return Time.time - StateStartTime; }
		}

		public virtual float StateStartTime {
			get;
			protected set;
		}
		
		public virtual Transform Transform {
			get {
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		protected float Alpha {
			get { return Material.color.a; }
			set {
				Color c = Material.color;
				c.a = value;
				Material.color = c;
			}
		}

		protected float FadeTime {
			get;
			set;
		}
		
		protected bool HasShowCountsLeft {
			// A negative MaxShowCount means unlimited shows.
			get { return MaxShowCount < 0 || ShowCount < MaxShowCount; }
		}

		protected bool IsTimeToHide {
			// Any touch recorded after the current state began counts, so a touch during Showing
			// hides the hint.
			get { return LastInputTime > StateStartTime; }
		}

		protected bool IsTimeToShow {
			get {
				float timeSinceInput = Time.time - LastInputTime;
				// The first hint waits InitialTimeout and later ones wait IdleTimeout. ShowCount
				// reads 0 before the first show, because Start sets it to -1 and entering Hidden
				// then increments it.
				return HasShowCountsLeft && ((ShowCount == 0 && timeSinceInput > InitialTimeout) || (ShowCount > 0 && timeSinceInput > IdleTimeout));
			}
		}

		protected int ShowCount {
			get;
			set;
		}

		protected float StateStartAlpha {
			get;
			set;
		}

		protected float TargetAlpha {
			get;
			set;
		}
		
		// Methods	

		public void RecordTouch() {
			LastInputTime = Time.time;
		}

		public virtual bool OnTouchBegan(Touch touch) {
			RecordTouch();
			return true;
		}

		public virtual void OnTouchMoved(Touch touch) {
			RecordTouch();
		}

		public virtual void OnTouchEnded(Touch touch) {

		}

		public virtual void OnTouchCancelled(Touch touch) {
			OnTouchEnded(touch);
		}

		public virtual void Reset() {
			// Editor defaults: the first hint appears after 1 s, later hints after 10 s, shows are
			// unlimited, and fading out takes half as long as fading in.
			m_InitialTimeout = 1.0f;
			m_IdleTimeout = 10.0f;
			m_MaxShowCount = -1;
			m_FadeInTime = 0.75f;
			m_FadeOutTime = 0.375f;
		}

		protected virtual void OnEnable() {
			MakeCurrent(this);

			if (TouchDispatcher.Instance) {
				TouchDispatcher.Instance.Add(this, 1000, false);
			}

			// Update the last input time to the currentlyset time to allow the designers to set the hint time
			RecordTouch();
		}

		protected virtual void OnDisable() {
			if (TouchDispatcher.Instance) {
				TouchDispatcher.Instance.Remove(this);
			}

			ResignCurrent(this);
		}

		protected virtual void Start() {
			// Duplicate the shared material in all children renderers and record any using the shared material
			Material sharedMaterial = Material;
			// The material is copied so fading never alters the asset other objects share. Only
			// child renderers that used the original are switched to the copy.
			Material = new Material(Material);
			foreach (MeshRenderer meshRenderer in GetComponentsInChildren<MeshRenderer>()) {
				if (meshRenderer.sharedMaterial == sharedMaterial) {
					meshRenderer.sharedMaterial = Material;
				}
			}

			// Starting at -1 lets the increment on entering Hidden, just below, land on 0, so this
			// entry is not counted as a show.
			ShowCount = -1;
			// Alpha is set before the state change, so the Hidden fade starts at 0. It gets
			// FadeTime 0 and simply stays there.
			Alpha = 0.0f;
			State = MovementHintControllerState.Hidden;
		}

		protected virtual void Update() {
			UpdateAlpha();

			switch(State) {
				case MovementHintControllerState.Unknown: {
					break;
				}
				case MovementHintControllerState.Hidden: {
					if (HasShowCountsLeft) {
						if (IsTimeToShow) {					
							State = MovementHintControllerState.Showing;
						}
					} else if (Alpha == TargetAlpha) {
						// With no shows left, the object switches itself off once the fade-out has
						// reached its target alpha.
						gameObject.SetActive(false);
					}
					
					break;
				}
				case MovementHintControllerState.Showing: {
					if (IsTimeToHide) {
						State = MovementHintControllerState.Hidden;
					}
					
					break;
				}
			}
		}

		protected void OnStateWillChange(MovementHintControllerState oldState, MovementHintControllerState newState) {

		}

		protected void OnStateDidChange(MovementHintControllerState oldState, MovementHintControllerState newState) {
			switch (State) {
				case MovementHintControllerState.Unknown: {
					break;
				}
				case MovementHintControllerState.Hidden: {
					StateStartAlpha = Alpha;
					TargetAlpha = 0f;
					// The fade duration scales with how far alpha has to travel. For example,
					// alpha 0.6 with FadeOutTime 0.375 gives 0.225 s to reach 0.
					FadeTime = FadeOutTime * StateStartAlpha;

					// Inc the count.
					// Doing so here avoids the first show not logging. It also means we don't count fading out.
					this.ShowCount++;

					break;
				}
				case MovementHintControllerState.Showing: {
					StateStartAlpha = Alpha;
					TargetAlpha = 1f;
					// For example, starting from alpha 0.4 with FadeInTime 0.75 gives 0.45 s to
					// reach 1.
					FadeTime = FadeInTime * (1f - StateStartAlpha);
					break;
				}
			}
		}

		protected void UpdateAlpha() {
			// StateTime measured against FadeTime, clamped to 0..1, picks the point between the
			// start and target alpha. When FadeTime is 0, Unity's InverseLerp returns 0, so alpha
			// holds at StateStartAlpha.
			Alpha = Mathf.Lerp(StateStartAlpha, TargetAlpha, Mathf.InverseLerp(0f, FadeTime, StateTime));
		}

		protected static void MakeCurrent(MovementHintController instance) {
			Current = instance;
		}

		protected static void ResignCurrent(MovementHintController instance) {
			// Current is cleared only if this instance still holds it, so a newer instance enabled
			// in the meantime keeps its place.
			if (Current == instance) {
				Current = null;
			}
		}
	}
}
