/*
 * Base behaviour for objects that can be thrown into a trashcan. When a throw ends,
 * CheckTrashVelocity decides whether the current Velocity can carry the object above ThrowHeight
 * and down between the can's bounds; over the can, it first swaps in a gentle upward hop. If the
 * throw qualifies, its horizontal speed is rewritten to aim at the can's centre, the object is
 * flagged as going in, and it is registered with the Trashcan. While going in, Update keeps it
 * near the lid's centre and marks it Eligible once it starts falling, which the Trashcan requires
 * before counting it as landed.
 */
using UnityEngine;

namespace Babies.Diaper
{
	public class Trashable : MonoBehaviour
	{

		[SerializeField]
		public Transform TrashcanOverlap;

		[SerializeField]
		public float MoveResponse = 0.2f;

		[SerializeField]
		public float Gravity = -0.0025f;

		Transform m_Transform;

		public Transform Transform
		{
			get
			{
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		public bool Trashed{get;set;}

		public bool Tossed{ get; protected set; }

		public bool Eligible {get;set;}

		protected Trashcan Trashcan{ get; set; }

		protected Vector2 Velocity { get; set; }

		protected bool IsGoingInTrash { get; set; }

		float MaxVelocity
		{
			get
			{
				return 0.145f;
			}
		}

		/// <summary>
		/// Releases faster than 0.145 in magnitude are not aimed at the can.
		/// </summary>
		bool IsGoingTooFast
		{
			get
			{
				return Velocity.magnitude > MaxVelocity;
			}
		}

		bool IsOverlappingTrashcan
		{
			get
			{
				return Trashcan.OverlapCollider.OverlapPoint(TrashcanOverlap.position);
			}
		}

		protected virtual void Start()
		{
			Tossed = false;
			Trashed = false;
			IsGoingInTrash = false;
		}

		protected virtual void Update()
		{
			if (IsGoingInTrash)
			{
				if (!Eligible)
				{
					if (Velocity.y <= 0f)
					{
						Eligible = true;
						BecameEligible();
					}
				}

				// While going in, the object bounces within ±0.15 of the lid's x. Its speed is
				// flipped only when it is outside that band and still moving away, so it cannot
				// jitter at the edge.
				float distanceFromCenter = Transform.position.x - Trashcan.LidHeight.position.x;

				if (distanceFromCenter > 0.15f && Velocity.x > 0f ||
				    distanceFromCenter < -0.15f && Velocity.x < 0f)
				{
					Velocity = new Vector2(Velocity.x * -1f, Velocity.y);
				}
			}
		}

		void CalculateTrajectory(Vector2 vel)
		{

			float heightOfObject = Transform.position.y + MaxHeight(vel);
			// Only throws whose peak, the current y plus MaxHeight, reaches ThrowHeight are
			// considered.
			if (heightOfObject >= Trashcan.ThrowHeight.position.y)
			{

				// The time to the peak is vy/|g|, and the fall from the estimated peak to
				// LidHeight adds sqrt(2h/|g|). For example, vy 0.05 with the default gravity peaks
				// after 20 steps.
				float flightTime = vel.y / Mathf.Abs(Gravity);
				float estHeight = Transform.position.y + VerticalDistanceAtTime(vel, flightTime);

				Debug.DrawRay(Transform.position, Vector3.up * estHeight - Transform.position, Color.blue);


				float heightDiff = estHeight - Trashcan.LidHeight.position.y;
				float fallTimeSquared = 2 * heightDiff / Mathf.Abs(Gravity);
				flightTime += Mathf.Sqrt(fallTimeSquared);


				float estpos =  Transform.position.x + HorizontalDistanceAtTime(vel, flightTime);


				// If the unaided landing x falls between LeftBound and RightBound, the horizontal
				// speed becomes the one that reaches ThrowHeight's x in that same time, so the
				// object lands centred.
				if (estpos > Trashcan.LeftBound.position.x)
				{
					if (estpos < Trashcan.RightBound.position.x)
					{

						float dist = Trashcan.ThrowHeight.position.x - Transform.position.x;
						float newXvel = dist /  flightTime;

						Velocity = new Vector2(newXvel, Velocity.y);


						IsGoingInTrash = true;


						Trashcan.AddToIncoming(this);
					}
				}
			}
		}

		float HorizontalDistanceAtTime(Vector2 vel, float t)
		{
			return vel.x * t;
		}

		float VerticalDistanceAtTime(Vector2 vel, float t)
		{
			return vel.y * t + Gravity * t * t / 2;
		}

		/// <summary>
		/// Gives the peak height above the start, v²·sin²θ/(2|g|), which equals vy²/(2|g|). For
		/// example, vy 0.05 gives 0.5 with the default gravity.
		/// </summary>
		float MaxHeight(Vector2 vel)
		{
			float magnitude = vel.magnitude;
			float angle = Mathf.Atan2(vel.y, vel.x);

			float sinAngle = Mathf.Sin(angle);
			float num = magnitude * magnitude * (sinAngle * sinAngle);

			float denom = 2 * Mathf.Abs(Gravity);

			return num / denom;
		}

		/// <summary>
		/// Gives the range on flat ground, v²·sin2θ/|g|.
		/// </summary>
		float HorizontalRange(Vector2 vel)
		{
			float magnitude = vel.magnitude;
			float angle = Mathf.Atan2(vel.y, vel.x);

			float sinAngle = Mathf.Sin(2 * angle);
			float num = magnitude * magnitude * sinAngle;

			float denom = Mathf.Abs(Gravity);

			return num / denom;
		}



		public void CheckTrashVelocity()
		{

			// Any earlier registration is dropped first, so the object stays in the can's incoming
			// list only if this throw passes the checks below.
			Trashcan.RemoveFromIncoming(this);

			if (!IsGoingTooFast)
			{

				if (IsOverlappingTrashcan)
				{
					float heightToTrash = Trashcan.ThrowHeight.position.y - Transform.position.y;

					// Over the can, a slow release becomes a straight upward hop sized by the gap
					// to ThrowHeight. A gap of 0.4 maps halfway, to 0.06; gaps of 0.8 or more give
					// 0.09, and gaps at or below 0 give 0.03.
					float setVelocity = Mathf.Lerp(0.03f, 0.09f, Mathf.InverseLerp(0f, 0.8f, heightToTrash));

					Velocity = new Vector2(0f, setVelocity);
				}

				CalculateTrajectory(Velocity);
				
			}

		}

		public virtual void LandedInsideTrashcan()
		{
		}

		public virtual void Reset()
		{
			Tossed = false;
			IsGoingInTrash = false;
			Trashed = false;
			Eligible = false;
		}

		protected void CheckAboveTrash()
		{

			// Registers the object as incoming while it is above ThrowHeight and strictly between
			// the bounds, so the lid opens; otherwise it unregisters it. Tossed objects are left
			// alone.
			if (Tossed)
				return;

			//check if we can land within the trashcan bounds
			if (Transform.position.y > Trashcan.ThrowHeight.position.y)
			{
				if (Transform.position.x > Trashcan.LeftBound.position.x)
				{
					if (Transform.position.x < Trashcan.RightBound.position.x)
					{

						Trashcan.AddToIncoming(this);
						return;
					}
				}
			}

			Trashcan.RemoveFromIncoming(this);
		}

		protected virtual void BecameEligible()
		{

		}

	}

}
