/*
 * Supplies the shared base for the puppet's controllers, plus the controllers that steer gaze and
 * swing limbs. BaseController finds its Puppet on this object or a parent, caches it and its
 * Transform, and exposes the puppet's parts through it. Subclasses do their per-update work in
 * ApplyUpdate, which does nothing in the base. LookController eases the face's look point toward a
 * target set from a touch, a transform or a world point. PullBodyPartController turns
 * point-to-point pulls into angular velocity on each non-torso part, then integrates and damps it.
 * Two behaviour controllers reject behaviours of the wrong kind before enabling them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BabyPuppet
{
	public abstract class BaseController : MonoBehaviour
	{
		public Arm ArmLeft
		{
			get
			{
				// The cast assumes the entry under this key is an Arm; any other type throws
				// InvalidCastException.
				return (Arm)Puppet.BodyPartsByKey[BodyPartKey.ArmLeft];
			}
		}
		public Arm ArmRight
		{
			get
			{
				return (Arm)Puppet.BodyPartsByKey[BodyPartKey.ArmRight];
			}
		}
		public Torso Torso
		{
			get
			{
				return Puppet.Torso;
			}
		}
		public HashSet<BodyPart> BodyParts
		{
			get
			{
				return Puppet.BodyParts;
			}
		}
		public Face Face
		{
			get
			{
				return Puppet.Face;
			}
		}
		public Head Head
		{
			get
			{
				return (Head)Puppet.BodyPartsByKey[BodyPartKey.Head];
			}
		}
		public Puppet Puppet
		{
			get
			{
				// Unity's overloaded bool test treats a destroyed component as missing, so the
				// lookup runs again after a destroy, not only on first use.
				if(!m_Puppet) m_Puppet = GetComponentInParent<Puppet>();
				return m_Puppet;
			}
		}
		public Transform Transform
		{
			get
			{
				if(!m_Transform) m_Transform = GetComponent<Transform>();
				return m_Transform;
			}
		}

		public virtual void ApplyUpdate() { }

		/// <summary>
		/// Converts the touch's screen position to world space, using this controller's Transform
		/// as the reference for the camera utility.
		/// </summary>
		protected Vector2 WorldPointForTouch(SagoTouch.Touch touch)
		{
			return SagoTouch.CameraUtils.ScreenToWorldPoint(touch.Position, Transform);
		}

		Puppet m_Puppet;
		Transform m_Transform;
	}

	public class BodyBehaviourController : PuppetBehaviourController
	{
		protected override void EnableBehaviour(PuppetBehaviour b)
		{
			var bodyBehaviour = b as BodyBehaviour;
			// The `as` cast yields null for a different behaviour type, so the wrong kind throws
			// here and never reaches the base class.
			if(!bodyBehaviour){
				throw new System.InvalidOperationException(string.Format("{0} is not a BodyBehaviour", b));
			}
			base.EnableBehaviour(b);
		}
	}

	public class FaceBehaviourController : PuppetBehaviourController
	{
		protected override void EnableBehaviour(PuppetBehaviour b)
		{
			var faceBehaviour = b as FaceBehaviour;
			if(!faceBehaviour){
				throw new System.InvalidOperationException(string.Format("{0} is not a FaceBehaviour", b));
			}
			base.EnableBehaviour(b);
		}
	}

	public class LookController : BaseController
	{
		public Vector3 LookPoint
		{
			get
			{
				return Face.LookPoint;
			}
			// Every write goes through ClampedLookPoint, so the stored point always sits on the
			// look plane in front of the face.
			protected set
			{
				Face.LookPoint = ClampedLookPoint(value);
			}
		}
		public Vector3 LookPointTarget { get; protected set; }
		public Transform LookTransform { get; set; }

		public SagoTouch.Touch LookTouch { get; set; }

		/// <summary>
		/// A tracked transform or touch re-aims the target each update, so the gaze follows it as
		/// it moves.
		/// </summary>
		public override void ApplyUpdate()
		{
			if(LookTransform) LookAt(LookTransform);
			if(LookTouch != null) LookAt(LookTouch);

			// Moves a LookResponse fraction of the remaining gap each update. With response 0.2, a
			// point at x 0 and a target at x 10 step to 2, then 3.6.
			LookPoint += LookResponse * (LookPointTarget - LookPoint);
		}

		public void LookAt(SagoTouch.Touch touch)
		{
			LookTouch = touch;
			LookTransform = null;
			LookPointTarget = ClampedLookPoint(WorldPointForTouch(touch));
		}

		/// <summary>
		/// LookImmediate(Vector3) clears LookTouch, so the touch is stored after the call for later
		/// updates to keep tracking it.
		/// </summary>
		public void LookImmediate(SagoTouch.Touch touch)
		{
			LookImmediate(WorldPointForTouch(touch));
			LookTouch = touch;
		}

		public void LookAt(Transform transform)
		{
			LookTouch = null;
			LookTransform = transform;
			LookPointTarget = ClampedLookPoint(transform.position);
		}

		public void LookImmediate(Transform transform)
		{
			LookImmediate(transform.position);
			LookTransform = transform;
		}

		public void LookAt(Vector3 worldPoint)
		{
			LookTouch = null;
			LookTransform = null;
			LookPointTarget = ClampedLookPoint(worldPoint);
		}

		public void LookImmediate(Vector3 worldPoint)
		{
			LookTouch = null;
			LookTransform = null;
			LookPointTarget = LookPoint = ClampedLookPoint(worldPoint);
		}

		/// <summary>
		/// Sets only the target, so the gaze eases back to the face's own position. The setter then
		/// moves z onto the look plane.
		/// </summary>
		public void LookForward()
		{
			LookTouch = null;
			LookTransform = null;
			LookPointTarget = Face.Transform.position;
		}

		public void LookForwardImmediate()
		{
			LookForward();
			LookPoint = LookPointTarget;
		}
		
		[SerializeField]
		[Range(1.0f, 10.0f)]
		public float LookPlaneDistance;

		[SerializeField]
		[Range(0.0f, 1.0f)]
		public float LookResponse;

		void Start()
		{
			// Starts the target at the current point so the first updates don't drift toward a
			// zero vector.
			LookPointTarget = LookPoint;
		}

		/// <summary>
		/// Keeps x and y and replaces z with a plane LookPlaneDistance in front of the face's z.
		/// Face at z 0 with distance 3 gives z −3.
		/// </summary>
		protected Vector3 ClampedLookPoint(Vector3 value)
		{
			value.z = Face.Transform.position.z - LookPlaneDistance;
			return value;
		}
	}

	public class PullBodyPartController : BaseController
	{
		public void PullPartTowardPoint(BodyPart part, Vector2 targetPoint, float strength)
		{
			PullPartTowardPoint(part, part.EndPoint, targetPoint, strength);
		}
		public void PullPartTowardPoint(BodyPart part, Vector2 targetPoint, float strength, int frames)
		{
			StartCoroutine(RunPull(part, targetPoint, strength, frames));
		}
		/// <summary>
		/// Only the part of the pull tangent to the part's circle of rotation turns it, scaled by
		/// the lever length. Example: pivot to point (1,0), pull (0,2), strength 0.5 and mass 2
		/// give f = 1 and add 0.5 rad to AngularVelocity.
		/// </summary>
		public void PullPartTowardPoint(BodyPart part, Vector2 currentPoint, Vector2 targetPoint, float strength)
		{
			if(part is Torso) {
				Debug.LogWarning(string.Format("PullBodyPartController has no effect on Torso, use PullTorsoController instead"));
				return;
			}
			var cp = currentPoint - part.Position;
			var cm = cp.magnitude;
			var cn = cp / cm;
			// Rotates the unit lever 90° about z to get the tangent direction of counterclockwise
			// rotation.
			var cr = Quaternion.Euler(90.0f * Vector3.forward) * cn;
			var f = cm * strength * Vector2.Dot(targetPoint - currentPoint, cr);
			part.AngularVelocity += f / part.AngularMass;
		}
		public void ApplySockets()
		{
			foreach(var part in BodyParts) part.ApplySocket();
		}

		public override void ApplyUpdate()
		{
			foreach(var part in BodyParts) {
				if(part is Torso) continue;
				UpdateBodyPart(part);
			}
		}

		/// <summary>
		/// Spreads a pull over several updates. Each update re-reads the part's current end point
		/// and eases toward the target with t = count / frames, so 4 frames use t 0.25, 0.5, 0.75
		/// and 1.
		/// </summary>
		IEnumerator RunPull(BodyPart part, Vector2 targetPoint, float strength, float frames)
		{
			// Ensures the loop runs at least once, even for zero or negative frame counts.
			frames = Mathf.Max(1.0f, frames);
			var count = 0;
			var pointA = Vector2.zero;
			var pointB = Vector2.zero;
			while(count < frames) {
				pointA = part.EndPoint;
				pointB = SagoEasing.Sine.EaseInOut((Vector3)pointA, (Vector3)targetPoint, ++count / frames);
				PullPartTowardPoint(part, pointA, pointB, strength);
				yield return null;
			}
		}

		/// <summary>
		/// A spring step toward the resting end point, with AngularStiffness as the strength.
		/// Velocity is applied and then damped, in that order.
		/// </summary>
		void UpdateBodyPart(BodyPart part)
		{
			PullPartTowardPoint(part, part.EndPoint, part.RestingEndPoint, part.AngularStiffness);
			part.ApplyVelocities();
			part.ApplyDamping();
		}
	}
}
