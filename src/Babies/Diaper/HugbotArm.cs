/*
 * Builds a chain of joint objects and line segments that trace a robot arm along the path from
 * PathController, and moves a hand transform to the arm's tip. Initialize must run first: it
 * creates the joint and segment lists, instantiates the pieces and poses the arm at the resting
 * extension. ExtendArm and the FollowPathAsync coroutine place joints the same way: joint i sits
 * at path parameter t minus i times SegmentLength, so joint 0 leads and the rest trail behind it.
 * An object passed to HoldInHand is reparented under the hand and travels with it until DropObject
 * restores its old parent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Babies.Diaper
{
    public class HugbotArm : MonoBehaviour
    {
        [SerializeField]
        public AnimationCurve ReachSpeedCurve;
        [SerializeField]
        public PathController PathController;
        [SerializeField]
        public Transform HugbotHand;
        [SerializeField]
        public GameObject HugbotArmJoint;
        [SerializeField]
        public GameObject HugbotArmSegment;
        [SerializeField]
        public GameObject ArmStripe;
        [SerializeField]
        public Transform ArmContainer;

        private Transform m_Transform;

        public Transform Transform
        {
            get {
                // The component is looked up once and then reused from the cache.
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }

        public Transform HeldObject { get; set; }
        /// <summary>
        /// The parent the held object had before HoldInHand; DropObject puts the object back under
        /// it.
        /// </summary>
        private Transform HeldObjectParent { get; set; }

        private float DefaultArmExtension
        {
            get { return 0.4f; }
        }

        /// <summary>
        /// 55 joints at 0.02 spacing cover 1.08 of path parameter, so at full extension (t 1)
        /// joints 50 to 54 get a parameter of zero or less and are not moved.
        /// </summary>
        private int ArmJointCount
        {
            get { return 55; }
        }

        private List<Transform> ArmJoints { get; set; }
        private List<LineRenderer> ArmSegments { get; set; }

        private float SegmentLength
        {
            get { return 0.02f; }
        }

        private float ArmSpeed
        {
            get { return 0.75f; }
        }

        public void Initialize()
        {
            ArmJoints = new List<Transform>();
            ArmSegments = new List<LineRenderer>();
            CreateArm();
        }

        public void HoldInHand(Transform handObject)
        {
            // Only one object can be held at a time, so a previous one goes back to its own parent
            // first.
            if (HeldObject != null) {
                DropObject();
            }
            HeldObject = handObject;
            HeldObjectParent = HeldObject.parent;
            // X and y snap to the hand, but the object keeps its own z.
            HeldObject.position = new Vector3(HugbotHand.position.x, HugbotHand.position.y, handObject.position.z);
            HeldObject.parent = HugbotHand;
            // Rotation is zeroed after reparenting; FollowPathAsync zeroes it again each frame
            // because the hand turns with the arm.
            HeldObject.eulerAngles = Vector3.zero;
        }

        public void DropObject()
        {
            if (HeldObject != null) {
                HeldObject.parent = HeldObjectParent;
                HeldObject = null;
                HeldObjectParent = null;
            }
        }

        public void ReadyArm()
        {
            ExtendArm(DefaultArmExtension);
        }

        /// <summary>
        /// Joints are created before segments because segment i links joints i and i+1, which gives
        /// one fewer segment than joints; ExtendArm relies on that index pairing.
        /// </summary>
        private void CreateArm()
        {
            for (int i = 0; i < ArmJointCount; i++) {
                var joint = Instantiate(HugbotArmJoint);
                joint.SetActive(true);
                var trans = joint.GetComponent<Transform>();
                trans.parent = ArmContainer;
                trans.position = ArmContainer.position;
                ArmJoints.Add(trans);
                // Every fourth joint (0, 4, ... 52, fourteen in all) gets a stripe child, offset
                // 0.1 in negative z from the container.
                if (i % 4 == 0) {
                    var stripe = Instantiate(ArmStripe);
                    stripe.SetActive(true);
                    stripe.transform.parent = trans;
                    stripe.transform.position = ArmContainer.position - Vector3.forward * 0.1f;
                }
            }
            for (int i = 0; i < ArmJointCount - 1; i++) {
                var segment = Instantiate(HugbotArmSegment);
                segment.SetActive(true);
                var trans = segment.GetComponent<Transform>();
                trans.parent = ArmContainer;
                trans.localPosition = Vector3.zero;
                ArmSegments.Add(segment.GetComponent<LineRenderer>());
            }
            // Poses the joints at the resting extension; otherwise they would stay stacked at the
            // container position.
            ExtendArm(DefaultArmExtension);
        }

        /// <summary>
        /// The tip parameter is clamped to 0..1. Example: amount 0.4 puts joint 0 at t 0.4 and
        /// joint 10 at 0.2, and from about the twentieth joint onward t is zero or less, so those
        /// joints keep their previous positions (at first, the container position).
        /// </summary>
        private void ExtendArm(float amount)
        {
            amount = Mathf.Clamp01(amount);
            for (int i = 0; i < ArmJoints.Count; i++) {
                float lerpVal = amount;
                lerpVal -= i * SegmentLength;
                if (lerpVal > 0) {
                    Vector3 jointPos = PathController.PathPoint(lerpVal);
                    // Path points are 2D, so z is forced to the container's depth.
                    jointPos.z = ArmContainer.position.z;
                    ArmJoints[i].position = jointPos;
                }
            }
            // Each segment runs from joint i to joint i+1, and joint i is turned about z to face
            // i+1 using atan2 in degrees; the last joint keeps its rotation.
            for (int i = 0; i < ArmJoints.Count - 1; i++) {
                var lineRenderer = ArmSegments[i];
                lineRenderer.SetPosition(0, ArmJoints[i].position);
                lineRenderer.SetPosition(1, ArmJoints[i + 1].position);
                var vec = ArmJoints[i + 1].position - ArmJoints[i].position;
                ArmJoints[i].eulerAngles = new Vector3(0, 0, Mathf.Atan2(vec.y, vec.x) * Mathf.Rad2Deg);
            }
            // The hand follows joint 0, the leading tip, one unit toward negative z and at the
            // same angle.
            HugbotHand.position = ArmJoints[0].position - Vector3.forward;
            HugbotHand.eulerAngles = ArmJoints[0].eulerAngles;
        }

        /// <summary>
        /// Sweeps the tip along the path over ArmSpeed seconds, one step per frame. Forwards starts
        /// the timer at 0.4 × 0.75 = 0.3 s, so extension resumes from the resting pose at t 0.4.
        /// Backwards uses 1 − t, floored at 0.4, so the tip returns to rest after 0.45 s and holds
        /// there for the last 0.3 s.
        /// </summary>
        public IEnumerator FollowPathAsync(bool forwards)
        {
            float pathTime = ArmSpeed;
            float pathTimer = Mathf.Epsilon;
            if (forwards) {
                pathTimer += DefaultArmExtension * pathTime;
            }
            while (pathTimer <= pathTime) {
                for (int i = 0; i < ArmJoints.Count; i++) {
                    // The loop condition keeps pathTimer at or below pathTime here, so this ratio
                    // stays within 0..1 before the per-joint offset.
                    float lerpVal = pathTimer / pathTime;
                    if (!forwards) {
                        lerpVal = 1 - lerpVal;
                        // A retract ends with the tip at DefaultArmExtension, where ReadyArm
                        // puts it.
                        if (lerpVal < DefaultArmExtension) {
                            lerpVal = DefaultArmExtension;
                        }
                    }
                    lerpVal -= i * SegmentLength;
                    if (lerpVal > 0) {
                        Vector3 jointPos = PathController.PathPoint(lerpVal);
                        jointPos.z = ArmContainer.position.z;
                        ArmJoints[i].position = jointPos;
                    }
                }
                for (int i = 0; i < ArmJoints.Count - 1; i++) {
                    var lineRenderer = ArmSegments[i];
                    lineRenderer.SetPosition(0, ArmJoints[i].position);
                    lineRenderer.SetPosition(1, ArmJoints[i + 1].position);
                    var vec = ArmJoints[i + 1].position - ArmJoints[i].position;
                    ArmJoints[i].eulerAngles = new Vector3(0, 0, Mathf.Atan2(vec.y, vec.x) * Mathf.Rad2Deg);
                }
                HugbotHand.position = ArmJoints[0].position - Vector3.forward;
                HugbotHand.eulerAngles = ArmJoints[0].eulerAngles;
                // The timer advances after posing, so the first frame uses the start value.
                pathTimer += Time.deltaTime;
                // The hand rotates with joint 0, so a held object is set upright again each frame.
                if (HeldObject != null) {
                    HeldObject.eulerAngles = Vector3.zero;
                }
                yield return null;
            }
        }
    }
}
