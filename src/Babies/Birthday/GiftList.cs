/*
 * Holds one category of gift templates, gathered from its children including inactive ones, and
 * hides them in Start so they serve only as copies for GiftController.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Babies.Birthday {
	public class GiftList : MonoBehaviour {
		private List<Gift> m_Gifts;

		public List<Gift> Gifts {
			get {
				// Includes inactive children because Start deactivates them.
				m_Gifts = m_Gifts ?? new List<Gift>(GetComponentsInChildren<Gift>(true));
				return m_Gifts;
			}
		}

		private void Start() {
			foreach (Gift gift in Gifts) {
				gift.gameObject.SetActive(false);
			}
		}
	}
}
