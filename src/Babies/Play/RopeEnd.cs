/*
 * Controls the free end of a spawner's rope through a `SpringJoint2D` to its connected body.
 * `Awake` records the joint's starting distance, then lifts the end. `PutDown` restores that
 * distance for a hanging toy, and `PickUp` pulls the end to zero distance at an anchor one unit
 * up. Each physics step the spring acts only when stretched and the toy is not dragged, and
 * sideways motion is damped while the end is up.
 */
using UnityEngine;
using System;

namespace Babies.Play
{
	public class RopeEnd : MonoBehaviour
	{
		public float InitialDistance { get; protected set; }
		public float InitialFrequency { get; protected set; }
		
		[NonSerialized] protected Rigidbody2D m_Body;
		[NonSerialized] protected Transform m_ConnectedTransform;
		[NonSerialized] protected SpringJoint2D m_Joint;
		[NonSerialized] protected RopeToySpawner m_Spawner;
		[NonSerialized] protected Transform m_Transform;
		
		public Rigidbody2D Body
		{
			get
			{
				m_Body = m_Body ?? GetComponent<Rigidbody2D>();
				return m_Body;
			}
		}
		
		public Transform ConnectedTransform
		{
			get
			{
				// Transform of the joint's connected body, cached on first access.
				m_ConnectedTransform = m_ConnectedTransform ?? Joint.connectedBody.GetComponent<Transform>();
				return m_ConnectedTransform;
			}
		}
		
		public SpringJoint2D Joint
		{
			get
			{
				m_Joint = m_Joint ?? GetComponent<SpringJoint2D>();
				return m_Joint;
			}
		}
		
		public RopeToySpawner Spawner
		{
			get
			{
				m_Spawner = m_Spawner ?? GetComponentInParent<RopeToySpawner>();
				return m_Spawner;
			}
		}
		
		public RopeEndState State { get; protected set; }
		
		public Transform Transform
		{
			get
			{
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}
		
		private void Awake()
		{
			// Recorded before `PickUp` overwrites the distance with zero, so `PutDown` can restore
			// it.
			InitialDistance = Joint.distance;
			InitialFrequency = Joint.frequency;
			PickUp();
		}

		private void FixedUpdate()
		{
			var rope = Spawner;
			var dragging = rope.Toy && rope.Toy.IsDragging;
			var connectedPosition = (Vector2) ConnectedTransform.position;
			var position = (Vector2) Transform.position;
			var delta = (position - connectedPosition);
			// The spring acts only when the ends are farther apart than the joint distance, so
			// with distance 2 and ends 1.5 apart it is off and behaves like slack rope.
			Joint.enabled = (delta.magnitude > Joint.distance && !dragging);
			
			if (State == RopeEndState.Up)
			{
				var velocity = Body.velocity;
				// Cuts horizontal speed by 10% each physics step, so 1.0 becomes 0.81 after two
				// steps.
				velocity.x *= 0.9f;
				Body.velocity = velocity;
			}
		}
		
		public void PickUp()
		{
			// `connectedAnchor` is in the connected body's local space, so this places the anchor
			// one unit above its origin.
			Joint.connectedAnchor = Vector3.up;
			Joint.distance = 0f;
			State = RopeEndState.Up;
		}
		
		public void PutDown()
		{
			Joint.connectedAnchor = Vector3.zero;
			Joint.distance = InitialDistance;
			State = RopeEndState.Down;
		}
	}
}
