/*
 * A decoration mesh on a bodysuit. It switches to a baby-specific mesh while attached and back to
 * its first mesh when stashed, and it sits just in front of or behind the suit in depth. Every
 * touch event on it is passed straight to the parent Bodysuit, so grabbing the prop behaves like
 * grabbing the suit.
 */
using UnityEngine;
using System.Collections.Generic;

using SagoTouch;

using Babies.Utils;

namespace Babies.Dress
{
	public class BodysuitProp : MonoBehaviour, ITouchAreaObserver
	{
		[SerializeField]
		private BodysuitPropPlacement Placement;

		private List<BabyNameMeshPair> m_BabyNameMeshPairs;
		private Bodysuit               m_Bodysuit;
		private MeshFilter             m_MeshFilter;
		private Transform              m_Transform;

		private List<BabyNameMeshPair> BabyNameMeshPairs
		{
			get
			{
				m_BabyNameMeshPairs = m_BabyNameMeshPairs ?? new List<BabyNameMeshPair>(GetComponentsInChildren<BabyNameMeshPair>());
				return m_BabyNameMeshPairs;
			}
		}

		public Bodysuit Bodysuit
		{
			get
			{
				m_Bodysuit = m_Bodysuit ?? GetComponentInParent<Bodysuit>();
				return m_Bodysuit;
			}
		}

		public MeshFilter MeshFilter
		{
			get
			{
				m_MeshFilter = m_MeshFilter ?? GetComponent<MeshFilter>();
				return m_MeshFilter;
			}
		}

		public Transform Transform
		{
			get
			{
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		private Mesh DefaultMesh { get; set; }

		public void OnReveal()
		{
			// The mesh present at the first reveal is kept as the default, and later reveals leave
			// it unchanged.
			DefaultMesh = DefaultMesh ?? MeshFilter.sharedMesh;
		}

		public void OnGrab()
		{

		}

		public void OnAttach()
		{
			MeshFilter.sharedMesh = GetMeshForActiveBaby();
		}

		public void OnStash()
		{
			MeshFilter.sharedMesh = DefaultMesh;
		}

		public void OnTouchCancelled(TouchArea touchArea, Touch touch)
		{
			Bodysuit.OnTouchCancelled(touchArea, touch);
		}

		public void OnTouchDown(TouchArea touchArea, Touch touch)
		{
			Bodysuit.OnTouchDown(touchArea, touch);
		}

		public void OnTouchEnter(TouchArea touchArea, Touch touch)
		{
			Bodysuit.OnTouchEnter(touchArea, touch);
		}

		public void OnTouchExit(TouchArea touchArea, Touch touch)
		{
			Bodysuit.OnTouchExit(touchArea, touch);
		}

		public void OnTouchUp(TouchArea touchArea, Touch touch)
		{
			Bodysuit.OnTouchUp(touchArea, touch);
		}

		void Update()
		{
			UpdatePlacement();
		}

		Mesh GetMeshForActiveBaby()
		{
			// Falls back to the default mesh when no pair names the active baby; the first
			// matching pair wins.
			Mesh mesh = DefaultMesh;

			foreach (BabyNameMeshPair pair in BabyNameMeshPairs)
			{
				if (pair.BabyName == Activity.ActivityBabyChooser.ActiveBaby)
				{
					mesh = pair.Mesh;
					break;
				}
			}

			return mesh;
		}

		void UpdatePlacement()
		{
			// The z offset is 0.05 when the suit is attached or hanging and 0.005 otherwise. Its
			// sign is −1 raised to the Placement value, so even values give +z and odd values give
			// −z. For example, a value of 1 while attached puts the prop 0.05 toward −z.
			float displacement = Bodysuit.IsAttached || Bodysuit.IsHanging ? 0.05f : 0.005f;
			float direction    = Mathf.Pow(-1f, (int)Placement);
			Transform.position = Bodysuit.Transform.position + direction * displacement * Vector3.forward;
		}
	}
}
