// Stand-in for the maker's touch library (SagoTouch), written from the game's callers: touch areas that
// hit-test touches against their bounds through their camera and tell the observers on their GameObject.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SagoTouch {
	public interface ITouchAreaObserver {
		void OnTouchDown(TouchArea touchArea, Touch touch);
		void OnTouchEnter(TouchArea touchArea, Touch touch);
		void OnTouchExit(TouchArea touchArea, Touch touch);
		void OnTouchUp(TouchArea touchArea, Touch touch);
		void OnTouchCancelled(TouchArea touchArea, Touch touch);
	}

	// A touch that goes down inside the bounds is the area's own: its observers get OnTouchDown, then
	// OnTouchExit/OnTouchEnter as the finger leaves and comes back, then OnTouchUp (or OnTouchCancelled),
	// wherever it lifts. With UseUnboundTouches the area also follows touches that went down elsewhere, and
	// takes one (OnTouchEnter) when the finger slides in, unless another area holds it.
	public class TouchArea : MonoBehaviour, ISingleTouchObserver {
		[SerializeField] int m_Priority;
		[SerializeField] bool m_PassTouchesThrough, m_TouchAnywhere, m_UseUnboundTouches;
		[SerializeField] Camera m_Camera;
		[SerializeField] bool m_UseLocalBounds;
		[SerializeField] Bounds m_LocalBounds;

		class Tracked { public bool Own, Inside; }
		readonly Dictionary<Touch, Tracked> m_Touches = new Dictionary<Touch, Tracked>();
		bool m_IsOn;

		public int Priority { get { return m_Priority; } set { m_Priority = value; Register(); } }
		// Lets lower observers see the touches this area takes.
		public bool PassTouchesThrough { get { return m_PassTouchesThrough; } set { m_PassTouchesThrough = value; Register(); } }
		// Every touch is inside.
		public bool TouchAnywhere { get { return m_TouchAnywhere; } set { m_TouchAnywhere = value; } }
		public bool UseUnboundTouches { get { return m_UseUnboundTouches; } set { m_UseUnboundTouches = value; } }

		// The camera the screen touches are seen through: by default one under this object's root, else the main one.
		public Camera Camera {
			get {
				if (!m_Camera) m_Camera = CameraUtils.FindRootCamera(transform);
				return m_Camera;
			}
			set { m_Camera = value; }
		}

		// Bounds in this object's local space, used instead of its renderers' once set.
		public Bounds LocalBounds {
			get { return m_LocalBounds; }
			set { m_LocalBounds = value; m_UseLocalBounds = true; }
		}

		// World bounds: the enabled renderers' on this object and its active children (or LocalBounds).
		public Bounds Bounds {
			get {
				if (m_UseLocalBounds) {
					Vector3 min = m_LocalBounds.min, max = m_LocalBounds.max;
					var b = new Bounds(transform.TransformPoint(min), Vector3.zero);
					for (int i = 1; i < 8; i++)
						b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
					return b;
				}
				bool found = false;
				var bounds = new Bounds(transform.position, Vector3.zero);
				foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
					if (!r.enabled) continue;
					if (found) bounds.Encapsulate(r.bounds);
					else { bounds = r.bounds; found = true; }
				}
				return bounds;
			}
		}

		void OnEnable() {
			m_IsOn = true;
			Register();
		}

		void OnDisable() {
			m_IsOn = false;
			TouchDispatcher.RemoveObserver(this);
			foreach (Touch touch in m_Touches.Keys) if (touch.Area == this) touch.Area = null;
			m_Touches.Clear();
		}

		// Swallows unless PassTouchesThrough; re-registering keeps the touches in progress.
		void Register() {
			if (m_IsOn) TouchDispatcher.AddObserver(this, m_Priority, !m_PassTouchesThrough);
		}

		internal bool Holds(Touch touch) { return m_Touches.TryGetValue(touch, out Tracked t) && t.Own; }

		// An empty box (e.g. a button at scale 0) is never hit.
		bool Hit(Vector3 screenPosition) {
			if (m_TouchAnywhere) return true;
			Camera cam = Camera;
			if (!cam) return false;
			Bounds b = Bounds;
			if (b.size.x <= 0f || b.size.y <= 0f) return false;
			Vector3 p = CameraUtils.ScreenToWorldPointAt(screenPosition, b.center, cam);
			return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y;
		}

		bool ISingleTouchObserver.OnTouchBegan(Touch touch) {
			if (Hit(touch.Position)) {
				m_Touches[touch] = new Tracked { Own = true, Inside = true };
				if (!m_TouchAnywhere && !touch.Area) touch.Area = this;
				Tell(o => o.OnTouchDown(this, touch));
				return true;
			}
			if (!m_UseUnboundTouches) return false;
			m_Touches[touch] = new Tracked();
			return true;
		}

		void ISingleTouchObserver.OnTouchMoved(Touch touch) {
			if (m_TouchAnywhere || !m_Touches.TryGetValue(touch, out Tracked t)) return;
			bool inside = Hit(touch.Position);
			if (inside == t.Inside) return;
			if (inside && !t.Own) {
				if (touch.Area) return;
				t.Own = true;
				touch.Area = this;
			}
			t.Inside = inside;
			if (inside) Tell(o => o.OnTouchEnter(this, touch));
			else Tell(o => o.OnTouchExit(this, touch));
		}

		void ISingleTouchObserver.OnTouchEnded(Touch touch) { Finish(touch, false); }
		void ISingleTouchObserver.OnTouchCancelled(Touch touch) { Finish(touch, true); }

		void Finish(Touch touch, bool cancelled) {
			if (!m_Touches.TryGetValue(touch, out Tracked t)) return;
			m_Touches.Remove(touch);
			if (touch.Area == this) touch.Area = null;
			if (!t.Own) return;
			if (cancelled) Tell(o => o.OnTouchCancelled(this, touch));
			else Tell(o => o.OnTouchUp(this, touch));
		}

		void Tell(Action<ITouchAreaObserver> call) {
			foreach (ITouchAreaObserver o in GetComponents<ITouchAreaObserver>()) {
				try { call(o); } catch (Exception e) { Debug.LogException(e); }
			}
		}
	}

	// Forwards a touch area's down and up to delegates.
	public class TouchAreaObserver : MonoBehaviour, ITouchAreaObserver {
		public Action<TouchArea, Touch> TouchDownDelegate;
		public Action<TouchArea, Touch> TouchUpDelegate;

		void ITouchAreaObserver.OnTouchDown(TouchArea touchArea, Touch touch) { TouchDownDelegate?.Invoke(touchArea, touch); }
		void ITouchAreaObserver.OnTouchUp(TouchArea touchArea, Touch touch) { TouchUpDelegate?.Invoke(touchArea, touch); }
		void ITouchAreaObserver.OnTouchEnter(TouchArea touchArea, Touch touch) { }
		void ITouchAreaObserver.OnTouchExit(TouchArea touchArea, Touch touch) { }
		void ITouchAreaObserver.OnTouchCancelled(TouchArea touchArea, Touch touch) { }
	}
}
