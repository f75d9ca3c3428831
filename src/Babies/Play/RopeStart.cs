/*
 * Gives cached access to the fixed rope end's `Rigidbody2D` and `Transform`, which the spawner
 * moves each physics step.
 */
using UnityEngine;
using System;

namespace Babies.Play
{
	public class RopeStart : MonoBehaviour
	{
		[NonSerialized] protected Rigidbody2D m_Body;
		[NonSerialized] protected Transform m_Transform;
		
		public Rigidbody2D Body
		{
			get
			{
				m_Body = m_Body ?? GetComponent<Rigidbody2D>();
				return m_Body;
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
	}
}
