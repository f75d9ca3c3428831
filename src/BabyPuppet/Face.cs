/*
 * Holds a face's parts and aims them at a look point. Parts and the socket parent are found among
 * child components on first access and cached, so parts added later are not picked up. Setting
 * LookPoint turns the shared parent of the sockets toward the point, using the face's own up
 * direction, and then has every part apply its socket. Awake does this once, using the face's own
 * position.
 */
using UnityEngine;

using System.Collections.Generic;


namespace BabyPuppet
{
	public class Face : MonoBehaviour
	{
		#region Settings

		[SerializeField] public Transform MarkerRegistration;

		#endregion


		#region Properties

		public FaceAnimator Animator
		{
			get
			{
				if (!m_Animator)
				{
					m_Animator = GetComponent<FaceAnimator>();
				}
				return m_Animator;
			}
		}

		public FaceExpression Expression
		{
			get
			{
				return Animator.Expression;
			}
		}

		public Vector3 LookPoint
		{
			get
			{
				return m_LookPoint;
			}
			set
			{
				SetLookPoint(value);
			}
		}

		public HashSet<FacePart> Parts
		{
			get
			{
				if (m_Parts == null)
				{
					m_Parts = new HashSet<FacePart>(GetComponentsInChildren<FacePart>());
				}
				return m_Parts;
			}
		}

		public Dictionary<FacePartKey, FacePart> PartsByKey
		{
			get
			{
				if (m_PartsByKey == null)
				{
					m_PartsByKey = new Dictionary<FacePartKey, FacePart>();
					foreach(FacePart p in Parts)
					{
						// Add throws if two parts share a key, so each key must belong to only one
						// child part.
						m_PartsByKey.Add(p.Key, p);
					}
				}
				return m_PartsByKey;
			}
		}

		public Vector2 Position
		{
			get
			{
				return (Vector2)Transform.position;
			}
		}
			
		public Transform Sockets
		{
			get
			{
				if (!m_Sockets)
				{
					// Uses the parent of the first socket found in the children. Only this parent
					// is rotated, so every socket is expected to sit under it.
					m_Sockets = GetComponentInChildren<FacePartSocket>().Transform.parent;
				}
				return m_Sockets;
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

		#endregion


		#region Querying Methods

		public FacePart GetPart(FacePartKey key)
		{
			return (PartsByKey.ContainsKey(key)) ? PartsByKey[key] : null;
		}

		public FacePartSocket GetSocket(FacePartKey key)
		{
			return (PartsByKey.ContainsKey(key)) ? PartsByKey[key].Socket : null;
		}

		#endregion


		#region Behaviour Methods

		FaceAnimator m_Animator;

		HashSet<FacePart> m_Parts;

		Dictionary<FacePartKey, FacePart> m_PartsByKey;

		Vector3 m_LookPoint;

		Transform m_Sockets;
		Transform m_Transform;

		void Awake()
		{
			LookPoint = Transform.position;
		}

		#endregion


		#region Face Methods

		void SetLookPoint(Vector3 value)
		{
			m_LookPoint = value;
			// Passing the face's up axis ties the sockets' roll to the face's orientation rather
			// than to world up.
			Sockets.LookAt(LookPoint, Up);
			ApplyFacePartSockets();
		}

		void ApplyFacePartSockets()
		{
			foreach (FacePart p in Parts)
			{
				p.ApplySocket();
			}
		}

		Vector3 Up
		{
			get
			{
				return Transform.TransformDirection(Vector3.up);
			}
		}

		#endregion
	}
}
