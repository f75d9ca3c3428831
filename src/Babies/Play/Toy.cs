/*
 * A physics toy that moves between owners. A ToySpawner places it, a ToyContainer parents it and
 * may remove and destroy it, a RopeToySpawner pins it to a rope end with a joint, and a
 * HandOverlay makes it kinematic and carries it. Each owner calls the matching On... method, which
 * sets the parent, the body flags and the Spawner or Hand reference that later steps read.
 * FixedUpdate keeps a smoothed velocity for the IsMoving and HasMoved flags. Dragging and the hand
 * turn the toy to the nearest angle read from an "Orientations" child.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SagoEasing;
using SagoTouch;
using TalveLio;

using Babies.Utils;

namespace Babies.Play
{
	public class Toy : MonoBehaviour, IRigidbodyDragObserver2D
	{
		#region Bindings

		/// <summary>
		/// Read by ToyPool: when false, the pool will not create a second toy while a copy of this
		/// prefab is still alive.
		/// </summary>
		[SerializeField] protected bool m_AllowMultipleInstances;

		#endregion
		#region Properties

		public bool AllowMultipleInstances
		{ 
			get { return m_AllowMultipleInstances; }
			set { m_AllowMultipleInstances = value; }
		}
		public Bounds Bounds { get { return Renderer.bounds; } }
		public Rigidbody2D Body { get { m_Body = m_Body ??								GetComponent<Rigidbody2D>();		return m_Body; } }
		public Camera Camera { get { m_Camera = m_Camera ??								CameraUtils.FindRootCamera(Transform);		return m_Camera; } }
		public RigidbodyDrag2D Drag { get { m_Drag = m_Drag ??								GetComponent<RigidbodyDrag2D>();	return m_Drag; } }
		public HandOverlay Hand { get; protected set; }
		public bool IsDragging { get { return Drag.IsDragging; } }
		public bool IsMoving { get; protected set; }
		/// <summary>
		/// Becomes true once IsMoving is seen and stays true until something outside, such as
		/// ToyContainer.AnyToyHasMoved, writes false.
		/// </summary>
		public bool HasMoved { get; set; }
		public DistanceJoint2D Joint
		{ 
			get { return m_Joint; }
			protected set { m_Joint = value; }
		}
		public List<float> Orientations { get { m_Orientations = m_Orientations ??			InitOrientations();					return m_Orientations; } }
		public Renderer Renderer { get { m_Renderer = m_Renderer ??						GetComponentInChildren<MeshRenderer>();		return m_Renderer; } }
		public PlaytimeSceneController Scene { get { m_Scene = m_Scene ??					GetComponentInParent<PlaytimeSceneController>();	return m_Scene; } }
		public ToyShape Shape { get { m_Shape = m_Shape ??								GetComponentInChildren<ToyShape>();			return m_Shape; } }
		public Vector2 SmoothVelocity { get; protected set; }
		public RopeToySpawner Spawner
		{ 
			get { return m_Spawner; }
			set { m_Spawner = value; }
		}
		public Transform Transform { get { m_Transform = m_Transform ??								GetComponent<Transform>();			return m_Transform; } }

		#endregion
		#region MonoProperties

		[System.NonSerialized] protected Rigidbody2D m_Body;
		[System.NonSerialized] protected Camera m_Camera;
		[System.NonSerialized] protected RigidbodyDrag2D m_Drag;
		[System.NonSerialized] protected DistanceJoint2D m_Joint;
		[System.NonSerialized] protected List<float> m_Orientations;
		[System.NonSerialized] protected Renderer m_Renderer;
		[System.NonSerialized] protected PlaytimeSceneController m_Scene;
		[System.NonSerialized] protected ToyShape m_Shape;
		[System.NonSerialized] protected RopeToySpawner m_Spawner;
		[System.NonSerialized] protected Transform m_Transform;

		#endregion

		#region Lifecycle

		protected virtual void FixedUpdate ()
		{
			// While the toy hangs on a rope spawner, its velocity loses 3% each physics step so a
			// swinging toy settles; a speed of 10 falls to about 5.4 after 20 steps.
			if (Spawner)
			{
				Body.velocity = Body.velocity * 0.97f;
			}

			// Moves a tenth of the way toward the current velocity each step, so brief jolts are
			// filtered out: from rest under a steady speed of 5 it reads 0.5, then 0.95, and
			// passes the IsMoving threshold of 1 on the third step at 1.355.
			SmoothVelocity = Vector2.Lerp(SmoothVelocity, Body.velocity, 0.1f);
			IsMoving = SmoothVelocity.magnitude > 1f;
			HasMoved = HasMoved || IsMoving;
		}

		protected virtual void Update ()
		{
			// Clean-up any objects that have left the screen through the floor
			if (!Renderer.isVisible &&
				Shape.IsCollidingWithFloor)
			{
				// Removal goes through the container, so the toy leaves its list and then destroys
				// itself in OnRemovedFromContainer.
				Scene.ToyContainer.RemoveToy(this);
			}
		}

		#endregion
		#region ToyContainer

		public virtual void OnAddedToContainer (ToyContainer container)
		{
			Transform.parent = container.Transform;
			
			Drag.AllowDragOver = true;
		}

		#endregion
		#region ToySpawner

		public virtual void OnCreatedBySpawner (ToySpawner spawner)
		{
			// Both the Transform and the Body are placed, and the velocities are cleared, so the
			// copy starts still, upright and dynamic at the spawner.
			Transform.position = spawner.Transform.position;

			Body.constraints = RigidbodyConstraints2D.None;
			Body.isKinematic = false;
			Body.angularVelocity = 0f;
			Body.velocity = Vector2.zero;
			Body.position = spawner.Transform.position;
			Body.rotation = 0f;
		}

		public virtual void OnRemovedFromContainer (ToyContainer container)
		{
			Transform.parent = container.Transform.parent;
			Destroy(gameObject);
		}
		#endregion
		#region RopeToySpawner

		public virtual void OnAddedToRopeSpawner (RopeToySpawner spawner)
		{
			Body.constraints = RigidbodyConstraints2D.FreezeRotation;
			Body.isKinematic = false;
			Body.position = spawner.RopeEnd.Transform.position;
			Body.rotation = 0f;

			Drag.AllowDragOver = true;

			// A new joint is added on every call, and OnRemovedFromRopeSpawner destroys the one
			// stored in Joint, so the two calls must pair up.
			Joint = gameObject.AddComponent<DistanceJoint2D>();
			Joint.anchor = Vector2.zero;
			Joint.connectedAnchor = Vector2.zero;
			Joint.connectedBody = spawner.RopeEnd.Body;
			Joint.distance = 0f;

			// A non-null Spawner turns on damping in FixedUpdate and makes the drag handlers leave
			// the constraints and RotateAsync alone.
			Spawner = spawner;
			Transform.parent = spawner.Transform;
			
			Scene.OnToySpawned(this);
		}

		public virtual void OnRemovedFromRopeSpawner (RopeToySpawner spawner)
		{
			Destroy(Joint);
			
			// Rotation stays frozen after leaving the rope; OnDragEnded2D sets the constraints
			// back to None if Spawner is null by then.
			Body.constraints = RigidbodyConstraints2D.FreezeRotation;

			Joint = null;
			Spawner = null;
			Transform.parent = spawner.Transform.parent;
		}

		#endregion
		#region HandOverlay

		private IEnumerator HandAsync ()
		{
			yield return new WaitForFixedUpdate();
			
			Vector2 initialPosition = Transform.position;
			Vector2 targetPosition = Hand.Transform.position;
			
			// Speed in terms of distance per second
			Vector2 delta = targetPosition - initialPosition;
			float distance = delta.magnitude;
			// Half a second per unit of distance, held between 0.1 and 1 s: 1 unit takes 0.5 s, 5
			// units take 1 s and 0.1 units take 0.1 s.
			float duration = Mathf.Clamp(distance * 0.5f, 0.1f, 1f);
			
			float elapsed = 0f;
			float t = 0f;
			
			while (elapsed < duration)
			{	
				elapsed += Time.fixedDeltaTime;
				t = Mathf.Clamp(elapsed / duration, 0f, 1f);
				
				// The end point is read again each step, so the ease chases a moving hand.
				targetPosition = Hand.Transform.position;
				Body.MovePosition(Cubic.EaseOut(initialPosition, targetPosition, t));

				yield return new WaitForFixedUpdate();
			}

			// After the ease, the toy follows the hand every step without end until OnAddedToHand
			// or OnRemovedFromHand stops it.
			while (true)
			{
				Body.MovePosition(Hand.Transform.position);
				yield return new WaitForFixedUpdate();
			}
		}

		private IEnumerator RotateAsync ()
		{
			float initial = MathUtil.WrappedAngle(Body.rotation);
			float target = GetNearestOrientation(initial);
			float delta = MathUtil.WrappedAngle(target - initial);

			float duration = 0.25f;
			float elapsed = 0f;
			float t = 0f;

			Body.rotation = initial;

			while (elapsed < duration)
			{
				// Time only advances while no other toy shape is touching this one, so the turn
				// pauses during contact.
				if (!Shape.IsColliding)
				{
					elapsed += Time.fixedDeltaTime;
					t = Mathf.Clamp01(elapsed / duration);
					Body.MoveRotation(MathUtil.WrappedAngle(Sine.EaseInOut(initial, initial + delta, t)));
				}
				
				yield return new WaitForFixedUpdate();
			}
			
			// Sets the chosen orientation exactly instead of the last eased and re-wrapped value.
			Body.MoveRotation(target);
			yield return null;
		}

		public void OnAddedToHand (HandOverlay hand)
		{
			// StopCoroutine with a string only stops coroutines that were started by name, so
			// these must stay started through the string overloads.
			StopCoroutine("HandAsync");
			StopCoroutine("RotateAsync");
			
			// The body is kinematic so it follows MovePosition from HandAsync without gravity
			// acting on it.
			Body.isKinematic = true;
			Hand = hand;
			
			StartCoroutine("HandAsync");
			StartCoroutine("RotateAsync");
		}

		public void OnRemovedFromHand (HandOverlay hand)
		{
			StopCoroutine("HandAsync");
			
			Body.isKinematic = false;
			Hand = null;
		}
		#endregion
		#region ToyShape

		public virtual void OnToyShapeCollisionEnter2D (ToyShape shape, Collision2D collision)
		{
			if (collision.relativeVelocity.magnitude > 1f)
			{
				PlaySoundController.Instance.Impact();
			}
		}

		public virtual void OnToyShapeCollisionStay2D (ToyShape shape, Collision2D collision)
		{
		}

		public virtual void OnToyShapeCollisionExit2D (ToyShape shape, Collision2D collision)
		{
		}

		#endregion
		#region RigidbodyDrag2D

		public virtual void OnDragBegan2D (RigidbodyDrag2D drag)
		{
			if (!Spawner)
			{
				// Disable standard physics so the toy doesn't randomly move while it's being dragged around
				Body.constraints = RigidbodyConstraints2D.FreezeRotation;
				
				// Re-initialize physics enforcement
				StopCoroutine("RotateAsync");
				StartCoroutine("RotateAsync");
			}

			Scene.OnToyDragBegan(this);
		}

		public virtual void OnDragMoved2D (RigidbodyDrag2D drag)
		{
		}
		
		public virtual void OnDragEnded2D (RigidbodyDrag2D drag)
		{
			if (!Spawner)
			{
				// Re-enable standard physics now that the toy is free to move on its own
				Body.constraints = RigidbodyConstraints2D.None;
				
				// Stop enforcing rotational physics now that the toy is released
				StopCoroutine("RotateAsync");
			}

			Scene.OnToyDragEnded(this);
		}

		public virtual void OnDragCancelled2D (RigidbodyDrag2D drag)
		{
			OnDragEnded2D(drag);
		}

		#endregion
		#region Utils

		/// <summary>
		/// Each child of an "Orientations" child gives one allowed angle, its local z rotation
		/// negated and wrapped; without that child the list is empty.
		/// </summary>
		private List<float> InitOrientations ()
		{
			List<float> list = new List<float>();
			Transform orientationsTransform = Transform.Find("Orientations");
			
			if (orientationsTransform)
			{
				foreach (Transform orientation in orientationsTransform)
				{
					list.Add(MathUtil.WrappedAngle(-orientation.localEulerAngles.z));
				}
			}
			
			return list;
		}

		protected float GetNearestOrientation (float rotation)
		{
			float nearestRotation = rotation;
			// Starting at 360 lets the first orientation win if its difference is below that; an
			// empty list returns the rotation unchanged.
			float shortestAngle = 360f;
			float angle = shortestAngle;
			
			foreach (float orientation in Orientations)
			{
				angle = Mathf.Abs(MathUtil.WrappedAngle(orientation - rotation));
				
				if (angle < shortestAngle)
				{
					shortestAngle = angle;
					nearestRotation = orientation;
				}
			}
			
			return nearestRotation;
		}

		#endregion
	}
}
