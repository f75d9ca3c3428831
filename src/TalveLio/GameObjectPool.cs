using System.Collections.Generic;
using UnityEngine;

namespace TalveLio
{
	// Keeps the objects given back to it: Destroy deactivates an object instead of destroying it.
	public class GameObjectPool
	{
		readonly List<GameObject> m_Pooled = new List<GameObject>();

		public void Destroy(GameObject gameObject)
		{
			if(!gameObject || m_Pooled.Contains(gameObject)) return;

			gameObject.SetActive(false);
			m_Pooled.Add(gameObject);
		}
	}
}
