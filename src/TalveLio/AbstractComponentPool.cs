using System.Collections.Generic;
using UnityEngine;

namespace TalveLio
{
	// Keeps T components on child objects of its GameObject, which the scene keeps inactive. The
	// first child T found is the template: it stays in the pool and is cloned whenever no spare
	// element is left; the other children are spares. Depool moves an element to the pool's parent
	// (keeping its world position) and activates it; Repool deactivates it and moves it back.
	public abstract class AbstractComponentPool<T> : MonoBehaviour, IComponentPool where T : Component, IComponentPoolElement
	{
		[System.NonSerialized]
		protected T m_Template;
		[System.NonSerialized]
		protected Stack<T> m_Spares;
		[System.NonSerialized]
		protected Transform m_Transform;

		public Transform Transform
		{
			get
			{
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		// Null only when the pool holds no T at all.
		public T Depool()
		{
			FindElements();

			T element = null;
			while(!element && m_Spares.Count > 0)
			{
				element = m_Spares.Pop();
			}
			if(!element)
			{
				if(!m_Template) return null;
				element = Instantiate(m_Template, Transform);
			}

			element.transform.SetParent(Transform.parent, true);
			element.gameObject.SetActive(true);
			element.OnDepool(this);
			return element;
		}

		// Elements of another type and elements already in the pool are ignored.
		public void Repool(IComponentPoolElement element)
		{
			FindElements();

			T item = element as T;
			if(!item || m_Spares.Contains(item)) return;

			item.OnRepool(this);
			item.gameObject.SetActive(false);
			item.transform.SetParent(Transform, true);
			m_Spares.Push(item);
		}

		protected void FindElements()
		{
			if(m_Spares != null) return;

			m_Spares = new Stack<T>();
			foreach(T element in GetComponentsInChildren<T>(true))
			{
				if(!m_Template) m_Template = element;
				else m_Spares.Push(element);
			}
		}
	}
}
