/*
 * Keeps an overlay object lined up with a Face: it copies the face's planar position, rotation and
 * scale and, in play mode, turns its own socket root to match the face's sockets. Align does the
 * work and runs from every Update and from the inspector context menu. When motion tracking is on,
 * the socket rotation also follows how far the current expression's motion socket has moved from
 * its start position.
 */
namespace BabyPuppet
{

    using UnityEngine;

    public class FaceOverlay : MonoBehaviour
    {

        [Header("Face")]
        [SerializeField]
        public Face Face;
        [SerializeField]
        public Transform Sockets;
        [SerializeField]
        public bool TrackFaceExpressionMotion;

        private Transform m_Transform;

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

        [ContextMenu("Align")]
        public virtual void Align()
        {
            if (Face)
            {
                // Only x and y come from the face; the overlay keeps its own z, so its depth
                // relative to the face is preserved.
                Transform.position = (Vector3)Face.Position + Transform.position.z * Vector3.forward;
                Transform.rotation = Face.Transform.rotation;
                Transform.localScale = Face.Transform.localScale;
                // In edit mode only the overlay's own transform is aligned; the socket root is
                // left alone.
                if (Application.isPlaying && Sockets)
                {
                    Quaternion sockets_rotation = Face.Sockets.localRotation;
                    if (TrackFaceExpressionMotion)
                    {
                        FacePartSocket motion_socket = Face.GetSocket(Face.Expression.MotionMarkerKey);
                        // The displacement rotation is applied on top of the face's socket
                        // rotation, so the sockets tilt toward where the motion marker has moved.
                        sockets_rotation = motion_socket.LocalDisplacementRotation * sockets_rotation;
                    }
                    Sockets.localRotation = sockets_rotation;
                }
            }
        }

        protected virtual void Update()
        {
            Align();
        }

    }

}
