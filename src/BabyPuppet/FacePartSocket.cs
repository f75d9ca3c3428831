/*
 * A socket is the point a face part attaches to, kept on a sphere around its parent's origin.
 * Setting LocalPosition supplies x and y, and z is filled in so the distance from the origin stays
 * at Radius, on the front or back side chosen by Side. The start position is recorded in Start and
 * serves as the reference for the displacement rotation and for animators that reset or measure
 * the socket's movement.
 */
namespace BabyPuppet
{

    using System;
    using UnityEngine;
    using TalveLio;

    public class FacePartSocket : MonoBehaviour
    {

        public enum Hemisphere
        {
            Front = 0,
            Back = 1
        }

        [SerializeField]
        public Hemisphere Side;

        private Single m_Radius;
        private Transform m_Transform;

        public Quaternion LocalDisplacementRotation
        {
            // Rotation that turns the start direction into the current one, as seen from the
            // parent's origin.
            get { return Quaternion.FromToRotation(LocalStartPosition, Transform.localPosition); }
        }
        public Single Radius
        {
            get
            {
                // Taken from the first read of the local position's length and kept; a length of
                // zero is measured again on each read.
                if (m_Radius == 0F)
                {
                    m_Radius = Transform.localPosition.magnitude;
                }
                return m_Radius;
            }
        }
        public Vector3 LocalStartPosition { get; private set; }
        public Vector2 LocalPosition
        {
            get { return Transform.localPosition; }
            // Only x and y are taken from the value; z comes from PreserveRadius.
            set { Transform.localPosition = (Vector3)value + PreserveRadius(value); }
        }
        public Vector2 Position
        {
            get { return Transform.position; }
        }
        public Single LocalRotation
        {
            get { return MathUtil.WrappedAngle(Transform.localEulerAngles.z); }
            set { Transform.localEulerAngles = (Vector3)((Vector2)Transform.localEulerAngles) + value * Vector3.forward; }
        }
        public Single Rotation
        {
            get { return MathUtil.WrappedAngle(Transform.eulerAngles.z); }
            set { Transform.eulerAngles = (Vector3)((Vector2)Transform.eulerAngles) + value * Vector3.forward; }
        }
        public Vector2 LocalScale
        {
            get { return Transform.localScale; }
            // z scale is set to 1 by adding Vector3.forward to the planar scale.
            set { Transform.localScale = (Vector3)(value) + Vector3.forward; }
        }

        public Transform Transform
        {
            get
            {
                if (!m_Transform)
                {
                    m_Transform = GetComponent<Transform>();
                }
                return m_Transform;
            }
        }

        private void Start()
        {
            // Recorded once here; before Start runs it is the zero vector.
            LocalStartPosition = Transform.localPosition;
        }

        private Vector3 PreserveRadius(Vector2 point)
        {
            // Solves x² + y² + z² = Radius² for z. With Radius 5 and point (3, 0), depth is 16 and
            // z is 4 for Front or -4 for Back; a point beyond the radius gives z = 0.
            Single depth = Radius * Radius - point.x * point.x - point.y * point.y;
            Single depthClamped = Mathf.Sqrt(Mathf.Max(0F, depth));
   			// (-1) to the power of Side: 1 for Front (0), -1 for Back (1).
   			return Mathf.Pow(-1F,(float) Side) * depthClamped * Vector3.forward;
        }

    }

}
