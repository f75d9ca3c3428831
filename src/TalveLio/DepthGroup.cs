using System.Collections.Generic;
using UnityEngine;

namespace TalveLio
{
	// Stacks its elements in world z: the first at the group's own z, each later one Spacing nearer
	// the camera (lower z), so the element added last is in front. Removing an element leaves its
	// slot empty until CompactElements closes the gaps, as each added element does.
	public class DepthGroup : MonoBehaviour
	{
		[SerializeField]
		protected float m_Spacing = 0.01f;

		[System.NonSerialized]
		protected List<IDepthGroupElement> m_Elements = new List<IDepthGroupElement>();

		public float Spacing { get { return m_Spacing; } set { m_Spacing = value; } }

		// An element belongs to one group at a time: adding it here takes it out of its old group.
		// Adding an element again moves it to the front.
		public void AddElement(IDepthGroupElement element)
		{
			if(element.DepthGroup && element.DepthGroup != this)
			{
				element.DepthGroup.RemoveElement(element);
			}

			m_Elements.Remove(element);
			m_Elements.Add(element);
			element.DepthGroup = this;
			CompactElements();
		}

		public void RemoveElement(IDepthGroupElement element)
		{
			m_Elements.Remove(element);
			if(element.DepthGroup == this)
			{
				element.DepthGroup = null;
			}
		}

		public void CompactElements()
		{
			m_Elements.RemoveAll(IsDestroyed);
			for(int i = 0; i < m_Elements.Count; i++)
			{
				ApplyDepth(m_Elements[i], i);
			}
		}

		protected void ApplyDepth(IDepthGroupElement element, int slot)
		{
			Transform elementTransform = element.Transform;
			Vector3 position = elementTransform.position;
			position.z = transform.position.z - slot * m_Spacing;
			elementTransform.position = position;
		}

		static bool IsDestroyed(IDepthGroupElement element)
		{
			return element is Object && !(element as Object);
		}
	}
}
