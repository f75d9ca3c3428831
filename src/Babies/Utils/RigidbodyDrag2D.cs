using UnityEngine;
using System;
using SagoTouch;

namespace Babies.Utils
{
	/// <summary>
	/// Lets a finger drag the Rigidbody2D on this GameObject. A touch that begins on one of the body's
	/// colliders takes the body; each physics step its velocity is set to reach the finger (at the point
	/// it was taken by), so joints and contacts still act on it and it keeps its speed when let go. The
	/// IRigidbodyDragObserver2D components on this GameObject hear of the drag's begin, moves and end.
	/// </summary>
	public class RigidbodyDrag2D : MonoBehaviour, ISingleTouchObserver
	{
		[NonSerialized] protected Rigidbody2D m_Body;
		[NonSerialized] protected Vector2 m_Offset;
		[NonSerialized] protected Touch m_Touch;

		public bool AllowDragOver { get; set; }
		protected Rigidbody2D Body { get { m_Body = m_Body ?? GetComponent<Rigidbody2D>(); return m_Body; } }
		public bool IsDragging { get { return m_Touch != null; } }

		private void OnEnable()
		{
			if (TouchDispatcher.Instance)
			{
				TouchDispatcher.Instance.Add(this, 0, true);
			}
		}

		private void OnDisable()
		{
			if (TouchDispatcher.Instance)
			{
				TouchDispatcher.Instance.Remove(this);
			}
			m_Touch = null;
		}

		private void FixedUpdate()
		{
			if (IsDragging)
			{
				Body.velocity = (FingerPoint(m_Touch) + m_Offset - Body.position) / Time.fixedDeltaTime;
			}
		}

		private Vector2 FingerPoint(Touch touch)
		{
			return CameraUtils.TouchToWorldPoint(touch, transform, CameraUtils.FindRootCamera(transform));
		}

		public bool OnTouchBegan(Touch touch)
		{
			Vector2 point = FingerPoint(touch);
			foreach (Collider2D collider in GetComponentsInChildren<Collider2D>())
			{
				if (!collider.isTrigger && collider.attachedRigidbody == Body && collider.OverlapPoint(point))
				{
					m_Touch = touch;
					m_Offset = Body.position - point;
					foreach (IRigidbodyDragObserver2D observer in GetComponents<IRigidbodyDragObserver2D>()) observer.OnDragBegan2D(this);
					return true;
				}
			}
			return false;
		}

		public void OnTouchMoved(Touch touch)
		{
			foreach (IRigidbodyDragObserver2D observer in GetComponents<IRigidbodyDragObserver2D>()) observer.OnDragMoved2D(this);
		}

		public void OnTouchEnded(Touch touch)
		{
			m_Touch = null;
			foreach (IRigidbodyDragObserver2D observer in GetComponents<IRigidbodyDragObserver2D>()) observer.OnDragEnded2D(this);
		}

		public void OnTouchCancelled(Touch touch)
		{
			m_Touch = null;
			foreach (IRigidbodyDragObserver2D observer in GetComponents<IRigidbodyDragObserver2D>()) observer.OnDragCancelled2D(this);
		}
	}
}
