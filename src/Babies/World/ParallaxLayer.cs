/*
 * Shifts a background layer horizontally against camera movement to create parallax, and keeps its
 * Wrap children consistent. OnEnable records the camera and layer start positions and subscribes
 * to the parent WrapController's OnHardWrap. LateUpdate moves the layer on x only, from the camera
 * shift and the move factor, and then asks each Wrap to refresh its position. After a hard wrap
 * the layer snaps its x into 0..Game.WidthInMeters and moves its children back by the same amount,
 * so they stay where they were in the world.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SagoTouch;

namespace Babies.World {
	public class ParallaxLayer : MonoBehaviour {

		/// <summary> Ranging from 0-2, this determines the amount the layer moves with respects to the camera. 1.0=stationary, 2.0=moves with camera, 0.0=moves twice as fast as the camera. </summary>
		[SerializeField, Range(0, 2)] protected float m_MoveFactor;
		
		/// <summary> If true, the list of children Wraps will be populated on startup instead of scanning for them every frame. Don't set this to True unless you know you've arranged the layers fully before the application starts! </summary> 
		[SerializeField] protected bool m_CacheWrapsAtStart;

		/// <summary> The main camera's transform </summary>
		[NonSerialized] protected Transform m_CameraTransform;
		
		/// <summary> Cached m_transform </summary>
		[NonSerialized] protected Transform m_Transform;
		
		/// <summary> The parent WrapController </summary>
		[NonSerialized] protected WrapController m_WrapController;

		public bool CacheWrapsAtStart {
			get { return m_CacheWrapsAtStart; }
		}

		public Vector3 CameraStartPosition {
			get; protected set;
		}

		public Transform CameraTransform {
			get {
				// Camera.main is looked up only until a transform has been cached.
				m_CameraTransform = m_CameraTransform ?? Camera.main.GetComponent<Transform>();
				return m_CameraTransform;
			}
		}

		public float MoveFactor {
			get { return m_MoveFactor; }
		}

		public Vector3 StartPosition {
			get; protected set;
		}

		public Transform Transform {
			get {
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		public virtual WrapController WrapController {
			get {
				m_WrapController = m_WrapController ?? GetComponentInParent<WrapController>();
				return m_WrapController;
			}
		}
		
		public virtual IEnumerable<Wrap> WrapChildren {
			// Use the cached list of children Wraps if appropriate
			get {
				// Without a cached array, every call searches the hierarchy again.
				return CachedWraps == null ? GetComponentsInChildren<Wrap>() : CachedWraps;
			}
		}

		
		// Methods	
		
		public virtual void Reset() {
			m_MoveFactor = 1.0f;
			m_CacheWrapsAtStart = false;
		}

		protected virtual void Start() {
			// Do the caching here since the hierarchy might not be fully setup before now
			if (CacheWrapsAtStart) {
				CachedWraps = GetComponentsInChildren<Wrap>();
			}
		}
		
		protected virtual void OnEnable() {
			// Start positions are captured again on every enable, so the shift is measured from
			// the most recent enable.
			CameraStartPosition = CameraTransform.position;
			StartPosition = Transform.position;
			this.WrapController.OnHardWrap += OnHardWrap;
		}

		protected virtual void OnDisable() {
			this.WrapController.OnHardWrap -= OnHardWrap;
		}

		protected virtual void LateUpdate() {
			// How much the camera has moved since game start
			Vector3 cameraShift = CameraTransform.position - CameraStartPosition;

			// How much this layer should shift, calculated from the move factor
			Vector3 newPos = StartPosition + cameraShift * (1 - MoveFactor);

			// Move the transform around
			Transform.Translate(newPos.x - Transform.position.x, 0, 0);

			// Force children to keep their right shift
			foreach (Wrap wrap in WrapChildren) {
				wrap.RefreshPosition();
			}
		}
		
		
		protected Wrap[] CachedWraps {
			get; set;
		}
		
		/// <summary> Reposition this layer after a Hard Wrap event to keep everything in order </summary>
		protected virtual void OnHardWrap(int dx, int dy) {
			// For example, with width 20 and x 23, trueX is 3 and xOffset is -20. The layer moves
			// 20 left and each child moves 20 right, so the children's world positions are
			// unchanged. A negative x such as -5 maps to 15.
			float trueX = Mathf.Repeat(Transform.position.x, Game.WidthInMeters);
			float xOffset = trueX - Transform.position.x;
			Transform.Translate(xOffset, 0, 0);

			foreach (Wrap wrap in WrapChildren) {
				wrap.Transform.Translate(-xOffset, 0, 0);
				wrap.RefreshPosition();
			}
		}
	}
}
