using UnityEngine;

namespace Babies.Activity
{
	/// <summary>
	/// Each frame, pulls the puppet's body parts by device acceleration, so shaking the device
	/// jiggles the baby.
	/// </summary>
	public class BabyShaker : MonoBehaviour
	{
		BabyPuppet.Puppet m_Puppet;

		public BabyPuppet.Puppet Puppet
		{
			get
			{
				// Looked up once and then cached.
				m_Puppet = m_Puppet ?? GetComponentInChildren<BabyPuppet.Puppet>();
				return m_Puppet;
			}
		}

		protected virtual void Update()
		{
			ShakeBaby();
		}

		protected void ShakeBaby()
		{
			// This formula determines the amount of movement that is carried over from one frame to the next when in the process of returning to a fixed position.
			float restoringForceMaxFactor = 0.2f * Puppet.PullController.Strength;

			// This speed value is capped, and then a drag force is applied to simulate the effect of resisting movment. If you shake the phone very fast, it will reach some max value.
			float forceLimit = 0.66f * Puppet.PullController.DistanceLimit;
			// ClampMagnitude keeps the acceleration length at most 1.
			float speedCap = 1f; // must be between 0 and 1

			// Slow down the phone motion (it moves very alot), and remove the z from the calculation.
			Vector2 magnifiedVelocity = Vector2.ClampMagnitude(Input.gyro.userAcceleration, speedCap);

			foreach(BabyPuppet.BodyPart bodyPart in Puppet.BodyParts)
			{
				// The Vector3 acceleration converts to Vector2 and drops z; this shifts the
				// endpoint by it.
				Vector2 pointCylinder = bodyPart.EndPoint + magnifiedVelocity;

				// Clamp the endpoint to a circle so that it doesn't get too far away from resting position.
				Vector2 restingEndPointOffset = pointCylinder - bodyPart.RestingEndPoint;
				// With DistanceLimit 3, forceLimit is 1.98. An offset of 2.5 is pulled 0.52 back
				// toward the resting point.
				if(restingEndPointOffset.magnitude > forceLimit)
				{
					pointCylinder -= restingEndPointOffset.normalized * (restingEndPointOffset.magnitude - forceLimit);
				}

				// Legs get half the factor; the torso and every other part get the full factor.
				if(bodyPart is BabyPuppet.Torso)
				{
					Puppet.PullTorsoController.PullTowardPoint(pointCylinder, restoringForceMaxFactor);
				}
				else if(bodyPart is BabyPuppet.Leg)
				{
					// the arms & legs look really good pulling so little
					Puppet.PullBodyPartController.PullPartTowardPoint(bodyPart, pointCylinder, restoringForceMaxFactor * 0.5f);
				}
				else
				{
					Puppet.PullBodyPartController.PullPartTowardPoint(bodyPart, pointCylinder, restoringForceMaxFactor);
				}
			}
		}
	}
}
