/*
 * Drives the puppet toward a pose asset. Each frame, if the target differs from the last applied
 * pose or forced reapplication is on, every body parameter is scaled by Intensity and sent to the
 * animator for its body part. The look offset is then turned into a point around the face for the
 * look controller. Animators are collected once from the puppet and keyed by part. Clear drops
 * both poses and resets the body's resting state.
 */
using UnityEngine;
using BabyPuppet;
using System.Collections.Generic;

namespace Babies.Dance
{
	public class PoseAdapter : MonoBehaviour
	{
		public Pose CurrentPose { get; private set; }

		// Inspector
		[SerializeField]
		public Pose TargetPose;
		[SerializeField][Range(0f, 1f)]
		public float Intensity;
		[SerializeField][Range(0f, 1f)]
		public float ClampLook;
        [SerializeField]
        public bool ForceApplyEachUpdate;

		Dictionary<BodyPartKey, BodyPartAnimator> Animators
		{
			get
			{
				m_Animators = m_Animators ?? FindAnimators();
				return m_Animators;
			}
		}
		Dictionary<BodyPartKey, BodyPartAnimator> m_Animators;
		Puppet Puppet
		{
			get
			{
				// The puppet is searched from the root of this object's hierarchy, not only under
				// it.
				m_Puppet = m_Puppet ?? Transform.root.GetComponentInChildren<Puppet>();
				return m_Puppet;
			}
		}
		
		Puppet m_Puppet;
		Transform m_Transform;
		public Transform Transform
		{
			get
			{
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

        /// <summary>
        /// Without ForceApplyEachUpdate, a pose is applied once and then left alone until
        /// TargetPose changes.
        /// </summary>
        bool ShouldApplyPose { get { return this.ForceApplyEachUpdate || this.CurrentPose != this.TargetPose; } }

		// Behavior

        public void ApplyPose(Pose pose)
		{
			// A null pose does nothing, so after TargetPose is nulled while CurrentPose is set,
			// Update keeps calling this harmlessly.
			if (pose)
			{
				foreach (var bodyParameter in pose.BodyParameters)
					ApplyBodyParameter(bodyParameter, Intensity);
				ApplyLookOffset(pose.LookOffset, Intensity);

				CurrentPose = pose;
			}
		}
		
		public void Clear()
		{
			CurrentPose = null;
			TargetPose = null;
			Puppet.BodyAnimator.ResetRestingState();
		}
		
		void Update()
		{
            if (ShouldApplyPose)
                ApplyPose(TargetPose);
		}

		void ApplyBodyParameter(PoseBodyParameter param, float intensity)
		{
			// The dictionary indexer throws KeyNotFoundException if no animator under the puppet
			// has this part key.
			var animator = Animators[param.PartKey];
			var sign = param.Invert ? -1f : 1f;
			// Example: Intensity 0.5, Amount 0.8 and Invert set give -0.4.
			var value = intensity * sign * param.Amount;
            bool applyInContext = true;
			// Motion keys other than Swivel and Stretch are ignored.
			switch (param.MotionKey)
			{
				case BodyPartMotionKey.Swivel:
                    animator.ApplySwivel(value, applyInContext);
					break;
				case BodyPartMotionKey.Stretch:
                    animator.ApplyStretch(value, applyInContext);
					break;
			}
		}
		
		void ApplyLookOffset(PoseLookOffset target, float intensity)
		{
			// ClampLook 1 with a face ClampRotation of 0.3 leaves 0.7 of the distance. Products
			// above 1 clamp to zero distance.
			float clampRot = Mathf.Clamp01(1f - ClampLook * Puppet.FaceExpression.ClampRotation);
			float adjustedDistance = intensity * clampRot * target.Distance * Puppet.TargetDistanceLimit;
			// Angle in -1..1 maps to -180..180 degrees.
			float angleInDegrees = -180f * target.Angle;
			Vector3 upDir = Puppet.Face.Transform.TransformDirection(Vector3.up);
			// Converting to Vector2 drops the z part of the face's up direction.
			Vector2 offset = adjustedDistance * upDir;
			// Example: Angle 0.5 rotates the face-up offset by -90 degrees about Z.
			offset = Quaternion.Euler(angleInDegrees * Vector3.forward) * offset;
			Vector3 lookPoint = Puppet.Face.Position + offset;
			Puppet.LookController.LookAt(lookPoint);
		}

		Dictionary<BodyPartKey, BodyPartAnimator> FindAnimators()
		{
			var dict = new Dictionary<BodyPartKey, BodyPartAnimator>();
			foreach (var anim in Puppet.GetComponentsInChildren<BodyPartAnimator>())
				dict.Add(anim.BodyPart.Key, anim);
			return dict;
		}
	}
}
