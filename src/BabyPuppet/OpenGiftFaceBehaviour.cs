/*
 * A face behaviour whose update does only what FaceBehaviour's does.
 */
using UnityEngine;

namespace BabyPuppet {
	public class OpenGiftFaceBehaviour : FaceBehaviour {
		public override void ApplyUpdate() {
			base.ApplyUpdate();
		}
	}
}
