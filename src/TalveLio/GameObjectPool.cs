using System.Collections.Generic;
using UnityEngine;

namespace TalveLio
{
	// Reuses copies of one original: Destroy deactivates an object and keeps it, and Instantiate
	// hands a kept object out again before it clones a new one. Each IPooledObject component of an
	// object handed out is told its pool.
	public class GameObjectPool
	{
		readonly Stack<GameObject> m_Pooled = new Stack<GameObject>();

		public GameObjectPool(GameObject original)
		{
			Original = original;
		}

		public GameObject Original { get; private set; }

		public GameObject Instantiate()
		{
			GameObject gameObject = null;
			while(!gameObject && m_Pooled.Count > 0)
			{
				gameObject = m_Pooled.Pop();
			}
			if(!gameObject)
			{
				gameObject = Object.Instantiate(Original);
			}

			foreach(IPooledObject pooledObject in gameObject.GetComponentsInChildren<IPooledObject>(true))
			{
				pooledObject.GameObjectPool = this;
			}
			gameObject.SetActive(true);
			return gameObject;
		}

		public void Destroy(GameObject gameObject)
		{
			if(!gameObject || m_Pooled.Contains(gameObject)) return;

			gameObject.SetActive(false);
			m_Pooled.Push(gameObject);
		}
	}
}
