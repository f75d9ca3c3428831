using UnityEngine;
using System.Collections.Generic;

namespace Babies.Birthday {
	public class HatController : MonoBehaviour {
		private void Start() {
			// The hats start hidden, so inactive children are included; this object's own Transform
			// is not a hat.
			List<Transform> childHats = new List<Transform>(GetComponentsInChildren<Transform>(true));
			childHats.Remove(transform);
			
			int randomChild = UnityEngine.Random.Range(0, childHats.Count);
			
			childHats[randomChild].gameObject.SetActive(true);
		}
	}
}
