using UnityEngine;

using System.Collections;


namespace BabyPuppet
{
	/// <summary>
	/// Changes torso velocities to pull points toward targets. Its own update springs the end point
	/// back to its resting point.
	/// </summary>
	public class PullTorsoController : BaseController
	{
		#region Public Methods

		public void PullTowardPoint(Vector2 targetPoint, float strength)
		{
			PullTowardPoint(Torso.EndPoint, targetPoint, strength, strength);
		}

		public void PullTowardPoint(Vector2 targetPoint, float strength, int frames)
		{
			StartCoroutine(RunPull(targetPoint, strength, frames));
		}

		public void PullTowardPoint(Vector2 grabPoint, Vector2 targetPoint, float angularStrength, float radialStrength)
		{
			// calculate offset with respect to the torso

			Vector2 offset = grabPoint - Torso.Position;
			float offsetMag = offset.magnitude;
			Vector2 offsetNormal = offset / offsetMag;

			// the torso moves around a pivot point which rests at the torso radius plus the grab point radius;
			// multiply the torque by the radius of this pivot so the force may be applied to the end point instead

			// calculate angular velocity

			Vector2 angularNormal = (Vector2)(Quaternion.Euler(90.0f * Vector3.forward) * offsetNormal);
			Vector2 angularOffset = (targetPoint - grabPoint);

			// Only the tangential part of the pull makes torque, scaled by the lever arm from the
			// torso position.
			float angularTorque = offsetMag * angularStrength * Vector2.Dot(angularOffset, angularNormal);

			// calculate radial velocity

			Vector2 radialNormal = offsetNormal;
			Vector2 radialOffset = (targetPoint - grabPoint);

			Vector2 radialForce = radialStrength * Vector2.Dot(radialOffset, radialNormal) * radialNormal;

			// update velocities

			Torso.AngularVelocity += angularTorque / Torso.AngularMass;
			// Only the part of the radial force along Torso.RadialAxis changes the radial
			// velocity.
			Torso.RadialVelocity += Vector2.Dot(radialForce, Torso.RadialAxis) / Torso.RadialMass;
		}

		#endregion


		#region Behaviour Methods

		public override void ApplyUpdate()
		{
			// The stiffness values are used as strengths, so this acts as a spring toward the
			// resting end point.
			PullTowardPoint(Torso.EndPoint, Torso.RestingEndPoint, Torso.AngularStiffness, Torso.RadialStiffness);
			Torso.ApplyVelocities();
			Torso.ApplyDamping();
		}

		#endregion


		#region Private Methods

		IEnumerator RunPull(Vector2 targetPoint, float strength, float frames)
		{
			// Frame counts below 1 are treated as 1.
			frames = Mathf.Max(1.0f, frames);
			int count = 0;

			Vector2 pointA = Vector2.zero;
			Vector2 pointB = Vector2.zero;

			while (count < frames)
			{
				pointA = Torso.EndPoint;
				// Each frame eases from the current end point toward the target. With 4 frames,
				// progress runs 0.25, 0.5, 0.75, 1.
				pointB = (Vector2)SagoEasing.Sine.EaseInOut(
					pointA,
					targetPoint,
					++count / frames
				);

				PullTowardPoint(pointA, pointB, strength, strength);

				yield return null;
			}
		}

		#endregion
	}
}
