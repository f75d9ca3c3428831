using UnityEngine;
using System.Collections.Generic;

namespace Babies.Birthday {
	public class HatController : MonoBehaviour {
		private void Start() {
			// GetComponentsInChildren includes this object's own Transform, so it can be picked
			// too.
			List<Transform> childHats = new List<Transform>((IEnumerable<Transform>) GetComponentsInChildren<Transform>());
			
			int randomChild = UnityEngine.Random.Range(0, childHats.Count);
			
			childHats[randomChild].gameObject.SetActive(true);
		}
	}
}
