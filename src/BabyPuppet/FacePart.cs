/*
 * A face part takes its position, rotation and scale from the FacePartSocket it is linked to.
 * ApplySocket copies the socket's world position into the part's parent space, then its local z
 * rotation and its scale. Rotations are read back through MathUtil.WrappedAngle on the z Euler
 * angle, and setters change only z, since parts turn in the 2D plane.
 */
namespace BabyPuppet
{

    using UnityEngine;
    using TalveLio;

    public class FacePart : MonoBehaviour
    {

        [SerializeField]
        public FacePartKey Key;
        [SerializeField]
        public FacePartSocket Socket;

        private Renderer m_Renderer;
        private Transform m_Transform;

        public float LocalRotation
        {
            get { return MathUtil.WrappedAngle(Transform.localEulerAngles.z); }
            // Keeps the x and y Euler angles and replaces only z.
            set { Transform.localEulerAngles = (Vector3)((Vector2)Transform.localEulerAngles) + value * Vector3.forward; }
        }

        public float Rotation
        {
            get { return MathUtil.WrappedAngle(Transform.eulerAngles.z); }
            set { Transform.eulerAngles = (Vector3)((Vector2)Transform.eulerAngles) + value * Vector3.forward; }
        }

        public Vector2 LocalScale
        {
            get { return Transform.localScale; }
            set { Transform.localScale = value; }
        }

        public Renderer Renderer
        {
            get
            {
                // Looked up among this object and its children and cached; searched again only if
                // the cached renderer has been destroyed.
                if (!m_Renderer)
                {
                    m_Renderer = GetComponentInChildren<Renderer>();
                }
                return m_Renderer;
            }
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

        [ContextMenu("ApplySocket")]
        public virtual void ApplySocket()
        {
            ApplySocketPosition();
            ApplySocketRotation();
            ApplySocketScale();
        }

        protected virtual void ApplySocketPosition()
        {
            // The socket's world z is dropped here; the point is moved into the parent's space,
            // which needs Transform.parent to be set, and the part keeps its own local z, so only
            // its planar position follows the socket.
            Vector2 socket_point = Socket.Position;
            Vector2 socket_local_point = Transform.parent.InverseTransformPoint(socket_point);
            Transform.localPosition = (Vector3)socket_local_point + Transform.localPosition.z * Vector3.forward;
        }

        protected virtual void ApplySocketRotation()
        {
            LocalRotation = Socket.LocalRotation;
        }

        protected virtual void ApplySocketScale()
        {
            LocalScale = Socket.LocalScale;
        }

    }

}
