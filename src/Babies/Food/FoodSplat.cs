/*
 * Holds a splat's materials and cleaning flag. The MeshRenderer getter creates the renderer with
 * AddComponent on first access instead of looking up an existing one.
 */
using System;
using UnityEngine;

namespace Babies.Food
{
	[Serializable]
	public class FoodSplat : MonoBehaviour
	{
		public Transform Transform
		{
			get
			{
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}
		public Material SplatMaterial { get; set; }
		public Material SprayMaterial { get; set; }
		public MeshRenderer MeshRenderer
		{
			get
			{
				m_MeshRenderer = m_MeshRenderer ?? gameObject.AddComponent<MeshRenderer>();
				return m_MeshRenderer;
			}
		}
		public bool IsBeingCleaned { get; set; }

		private Transform m_Transform;
		private MeshRenderer m_MeshRenderer;
	}
}
