/*
 * An attachment point for dress items, with a key for matching, snap settings, a container that
 * the attached item is parented under, and a back-reference to the item it holds.
 */
using UnityEngine;

namespace Babies.Dress
{
	public class DressItemSocket : MonoBehaviour
	{
        [SerializeField] public DressItemSocketKey Key;
        /// <summary>
        /// For example, 0.5 gives a SqrSnapDistance of 0.25, for comparing against squared
        /// distances without a square root.
        /// </summary>
        [SerializeField] [Range(0f, 1f)] public float SnapDistance = 0.5f;
        [SerializeField] [Range(0f, 0.1f)] public float SnapSpeed = 0.05f;

        [SerializeField] public Transform ItemContainer;

        Transform m_Transform;

        /// <summary>
        /// Set by DressItem.AttachToSocket and cleared by RemoveFromSocket only while it still
        /// refers to that item.
        /// </summary>
        public DressItem Item {
            get; set;
        }

        public Vector2 Position {
            get {
                return Transform.position;
            }
            set {
                // Moves only x and y and keeps the socket's current depth.
                Transform.position = (Vector3)value + Transform.position.z * Vector3.forward;
            }
        }

        public float SqrSnapDistance {
            get {
                return SnapDistance * SnapDistance;
            }
        }

        public float SqrSnapSpeed {
            get {
                return SnapSpeed * SnapSpeed;
            }
        }

        public Transform Transform {
            get {
                if (!m_Transform) {
                    m_Transform = GetComponent<Transform>();
                }

                return m_Transform;
            }
        }
    }
}
