/*
 * The stencil mesh of a bodysuit, which takes the baby's torso shape while attached and its first
 * shape when stashed. Its material receives the same stencil reference as the pattern. Each touch
 * event on it is forwarded to the parent Bodysuit.
 */
using UnityEngine;

using SagoTouch;

namespace Babies.Dress
{
	public class BodysuitStencil : MonoBehaviour, ITouchAreaObserver
	{
		private Bodysuit       m_Bodysuit;
		private MeshFilter     m_MeshFilter;
		private MeshRenderer   m_MeshRenderer;
		private Transform      m_Transform;

		public MeshFilter MeshFilter
		{
			get
			{
				if (!m_MeshFilter)
				{
					m_MeshFilter = GetComponent<MeshFilter>();
				}

				return m_MeshFilter;
			}
		}

		public MeshRenderer MeshRenderer
		{
			get
			{
				if (!m_MeshRenderer)
				{
					m_MeshRenderer = GetComponent<MeshRenderer>();
				}

				return m_MeshRenderer;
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

		private Bodysuit Bodysuit
		{
			get
			{
				if (!m_Bodysuit)
				{
					m_Bodysuit = GetComponentInParent<Bodysuit>();
				}

				return m_Bodysuit;
			}
		}

		private Mesh DefaultMesh { get; set; }

		private BabyPuppet.Puppet Puppet
		{
			get
			{
				// Looked up from the hierarchy root on every access rather than cached.
				return Transform.root.GetComponentInChildren<BabyPuppet.Puppet>();
			}
		}

		public void OnReveal()
		{
			// Only the mesh seen at the first reveal is kept, so stashing always restores that
			// one.
			DefaultMesh = DefaultMesh ?? MeshFilter.sharedMesh;
		}

		public void OnGrab()
		{
			
		}

		public void OnAttach()
		{
			// Assigns the first mesh found under the puppet's torso as a shared mesh.
			MeshFilter.sharedMesh = Puppet.Torso.GetComponentInChildren<MeshFilter>().sharedMesh;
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
	}
}
