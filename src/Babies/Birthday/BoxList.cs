using UnityEngine;
using System.Collections.Generic;

namespace Babies.Birthday {
	public class BoxList : MonoBehaviour {
		private List<Giftbox> m_Boxes;

		public List<Giftbox> Boxes {
			get {
				// Includes inactive children so boxes hidden by Start are still listed.
				m_Boxes = m_Boxes ?? new List<Giftbox>(GetComponentsInChildren<Giftbox>(true));
				return m_Boxes;
			}
		}

		private void Start() {
			// Boxes here act only as prefabs for GiftController, which wraps each gift in a copy.
			foreach (Giftbox box in Boxes) {
				box.gameObject.SetActive(false);
			}
		}
	}
}
