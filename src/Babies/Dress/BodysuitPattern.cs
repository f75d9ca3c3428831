/*
 * Holds the pattern mesh of a bodysuit, whose material receives the suit's stencil reference. Each
 * accessor refetches its component when the cached one is missing or destroyed.
 */
using UnityEngine;

using SagoTouch;

namespace Babies.Dress
{
	public class BodysuitPattern : MonoBehaviour
	{
		private MeshFilter    m_MeshFilter;
		private MeshRenderer  m_MeshRenderer;
		private Transform     m_Transform;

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
	}
}
