/*
 * Lets touches drag a puppet's body parts. A touch that begins on an ungrabbed handle grabs it,
 * and the handle is remembered for that touch. Each ApplyUpdate pulls the torso toward every
 * grabbed point and steps the torso controller. It then calls ApplySockets on the body-part
 * controller, pulls the grabbed limbs, steps that controller, and can draw debug lines from grab
 * point to finger. Ending or cancelling a touch releases its handle and removes its line, and a
 * tap also tells the puppet's observers of a poke.
 */
using UnityEngine;

using System.Collections.Generic;

using SagoTouch;
using Touch = SagoTouch.Touch;


namespace BabyPuppet
{
	public class PullController : BaseController, ISingleTouchObserver
	{
		#region Editor

		#region Forces

		[Header("Forces")]

		[Range(0.0f, 1.0f)]
		[SerializeField] public float Strength;

		[SerializeField, Range(0.01f, 1.0f)] public float DistanceLimit;

		#endregion

		#region Touch

		[Header("Touch")]

		[SerializeField] public bool SwallowTouches;
		[SerializeField, Range(-1.0f, 99.0f)] public int TouchPriority;

		#endregion

		#region Debug

		[Header("Debug")]

		[SerializeField] public bool DrawHandleLines;
		[SerializeField] public Material LineMaterial;

		#endregion

		#endregion


		# region Behaviour Methods

		public override void ApplyUpdate()
		{
			UpdateTorso();
			UpdateParts();
			UpdateHandleLines();
		}

		#endregion


		#region Properties

		HashSet<BodyPartHandle> Handles
		{
			get
			{
				if (m_Handles == null)
				{
					m_Handles = new HashSet<BodyPartHandle>(GetComponentsInChildren<BodyPartHandle>());
				}
				return m_Handles;
			}
		}

		HashSet<BodyPartHandle> m_Handles;

		Dictionary<Touch, BodyPartHandle> GrabbedHandlesByTouch
		{
			get
			{
				if (m_GrabbedHandlesByTouch == null)
				{
					m_GrabbedHandlesByTouch = new Dictionary<Touch, BodyPartHandle>();
				}
				return m_GrabbedHandlesByTouch;
			}
		}

		Dictionary<Touch, BodyPartHandle> m_GrabbedHandlesByTouch;

		Dictionary<Touch, LineRenderer> LineRenderersByTouch
		{
			get
			{
				if (m_LineRenderersByTouch == null)
				{
					m_LineRenderersByTouch = new Dictionary<Touch, LineRenderer>();
				}
				return m_LineRenderersByTouch;
			}
		}

		Dictionary<Touch, LineRenderer> m_LineRenderersByTouch;

		Transform LineContainer
		{
			get
			{
				if (!m_LineContainer)
				{
					m_LineContainer = new GameObject("Lines").GetComponent<Transform>();
					m_LineContainer.parent = Transform;
					m_LineContainer.localPosition = Vector3.zero;
				}
				return m_LineContainer;
			}
		}

		Transform m_LineContainer;

		#endregion


		#region Event Handlers

		void OnEnable()
		{
			// Priority and swallowing are read at enable time, so changing them takes effect only
			// after re-enabling.
			TouchDispatcher.Instance.Add(this, TouchPriority, SwallowTouches);
		}

		void OnDisable()
		{
			TouchDispatcher.Instance.Remove(this);
		}

		public bool OnTouchBegan(Touch touch)
		{
			foreach (BodyPartHandle handle in Handles)
			{
				// hit test part
				if (!handle.IsGrabbed && handle.HitTest(WorldPointForTouch(touch)))
				{
					// Only the first ungrabbed handle hit takes the touch. The method returns true
					// when a handle is grabbed and false when none is hit.
					GrabHandle(handle, touch);
					return true;
				}
			}
			return false;
		}

		public void OnTouchMoved(Touch touch)
		{

		}

		public void OnTouchEnded(Touch touch)
		{
			// A tap still releases its grabbed handle afterward, so a quick poke on a part both
			// notifies observers and ends its grab.
			if (touch.IsTap)
			{
				IPuppetObserver[] observers = Puppet.Observers.ToArray();
				foreach (IPuppetObserver o in observers)
				{
					o.OnPokePuppet(Puppet);
				}
			}
			ReleaseHandleForTouch(touch);
		}

		public void OnTouchCancelled(Touch touch)
		{
			OnTouchEnded(touch);
		}

		#endregion


		#region Handle Methods

		void GrabHandle(BodyPartHandle handle, Touch touch)
		{
			handle.Grab(WorldPointForTouch(touch));
			GrabbedHandlesByTouch.Add(touch, handle);
		}

		void ReleaseHandleForTouch(Touch touch)
		{
			if (GrabbedHandlesByTouch.ContainsKey(touch))
			{
				GrabbedHandlesByTouch[touch].Release();
				GrabbedHandlesByTouch.Remove(touch);

				ClearLineRendererForTouch(touch);
			}
		}

		#endregion


		#region Torso Methods

		void UpdateTorso()
		{
			foreach (Touch touch in GrabbedHandlesByTouch.Keys)
			{
				AffectTorsoWithTouch(touch);
			}
			Puppet.PullTorsoController.ApplyUpdate();
		}

		void AffectTorsoWithTouch(Touch touch)
		{
			BodyPartHandle handle = GrabbedHandlesByTouch[touch];

			Vector2 grabPoint = handle.GrabPoint;

			Vector2 touchPoint = WorldPointForTouch(touch);
			Vector2 offset = touchPoint - grabPoint;
			// A zero offset gives a zero normal, so the target stays at the grab point.
			Vector2 normal = offset.normalized;

			// The sine ease-out caps the pull at DistanceLimit. For example, with DistanceLimit
			// 0.5, a finger 0.25 away targets about 0.35 from the grab point (0.5 × sin 45°), and
			// a finger 0.5 or farther targets exactly 0.5 away.
			Vector2 targetPoint = (Vector2)SagoEasing.Sine.EaseOut(
				grabPoint,
				grabPoint + DistanceLimit * normal,
				Mathf.Clamp01(offset.magnitude / DistanceLimit)
			);

			if (handle.BodyPart is Torso)
			{
				// For a torso grab, Strength is used for both the angular and the radial pull.
				Puppet.PullTorsoController.PullTowardPoint(grabPoint, targetPoint, Strength, Strength);
			}
			else
			{
				// The limb's socket rests at some point along the torso's radial axis, project the
				// target point back toward the socket along that axis to avoid bending both joints

				Vector2 socketPoint = handle.BodyPart.Socket.Position;
				// For example, a grab at (0,2) with its socket at (0,1) gives socketNormal (0,1).
				// A target at (1,2.5) then projects to (0,1.5), keeping only the 0.5 that lies
				// along the axis.
				Vector2 socketNormal = (grabPoint - socketPoint).normalized;

				targetPoint = socketPoint + Vector2.Dot(targetPoint - grabPoint, socketNormal) * socketNormal;

				// The pull is applied at the socket rather than at the grab point, using the
				// projected target.
				Puppet.PullTorsoController.PullTowardPoint(socketPoint, targetPoint, Strength, Strength);
			}
		}

		#endregion


		#region Parts Methods

		void UpdateParts()
		{
			// Sockets are applied after the torso has moved and before any limb is pulled.
			Puppet.PullBodyPartController.ApplySockets();

			foreach (Touch touch in GrabbedHandlesByTouch.Keys)
			{
				// Torso grabs were already handled in UpdateTorso, so only limbs get part pulls
				// here.
				if (!(GrabbedHandlesByTouch[touch].BodyPart is Torso))
				{
					AffectPartWithTouch(touch);
				}
			}
			Puppet.PullBodyPartController.ApplyUpdate();
		}

		void AffectPartWithTouch(Touch touch)
		{
			BodyPartHandle handle = GrabbedHandlesByTouch[touch];

			Vector2 grabPoint = handle.GrabPoint;

			Vector2 touchPoint = WorldPointForTouch(touch);
			Vector2 offset = touchPoint - grabPoint;
			Vector2 normal = offset.normalized;

			Vector2 targetPoint = (Vector2)SagoEasing.Sine.EaseOut(
				grabPoint,
				grabPoint + DistanceLimit * normal,
				Mathf.Clamp01(offset.magnitude / DistanceLimit)
			);
			Puppet.PullBodyPartController.PullPartTowardPoint(handle.BodyPart, grabPoint, targetPoint, Strength);
		}

		#endregion


		#region Debug Methods

		void UpdateHandleLines()
		{
			if (DrawHandleLines)
			{
				foreach (Touch touch in GrabbedHandlesByTouch.Keys)
				{
					DrawLineForTouch(touch);
				}
			}
		}

		void DrawLineForTouch(Touch touch)
		{
			BodyPartHandle handle = GrabbedHandlesByTouch[touch];

			Vector3 grabPoint = handle.GrabPoint;
			Vector3 touchPoint = WorldPointForTouch(touch);

			LineRenderer renderer = GetLineRendererForTouch(touch);
			renderer.SetPosition(0, grabPoint);
			renderer.SetPosition(1, touchPoint);
		}

		LineRenderer GetLineRendererForTouch(Touch touch)
		{
			if (!LineRenderersByTouch.ContainsKey(touch))
			{
				// A line is created the first time a grabbed touch is drawn and reused until that
				// touch is released.
				LineRenderersByTouch.Add(touch, CreateLineRenderer());
			}
			return LineRenderersByTouch[touch];
		}

		LineRenderer CreateLineRenderer()
		{
			LineRenderer renderer = new GameObject("Line").AddComponent<LineRenderer>();
			renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			renderer.receiveShadows = false;
			renderer.material = LineMaterial;
			renderer.useWorldSpace = true;

			renderer.SetColors(Color.white, Color.white);
			renderer.SetWidth(1.0f, 1.0f);
			// Two vertices, the grab point and the finger, both in world space.
			renderer.SetVertexCount(2);

			Transform transform = renderer.GetComponent<Transform>();
			transform.parent = LineContainer;
			transform.localPosition = Vector3.zero;

			return renderer;
		}

		void ClearLineRendererForTouch(Touch touch)
		{
			if (LineRenderersByTouch.ContainsKey(touch))
			{
				LineRenderer renderer = LineRenderersByTouch[touch];

				LineRenderersByTouch.Remove(touch);
				// Destroying the GameObject removes the drawn line together with its dictionary
				// entry.
				Destroy(renderer.gameObject);
			}
		}

		#endregion
	}
}
