// PuppetSetup: the makers' test scene for the baby puppet. A drag moves the target the baby looks and
// reaches at, a tap away from the baby steps its mood; the body parts are grabbed by their handles.
using Babies.Activity;
using Babies.PuppetSetup;
using BabyPuppet;
using UnityEngine;

namespace Host {
	public static partial class Scenes {
		static void PuppetSetup() {
			Services();
			GameObject root = Build.Object("PuppetSetup");
			Camera camera = Build.Camera(root.transform);
			Transform target = Build.Object("Target", root.transform).transform;
			Choosers(root.transform, new Vector3(0f, -2f, 0f));
			// Below the puppet's handles (Rig.PullPriority), which swallow the touches they grab.
			Build.Add<PuppetSetupSceneController>(root, c => {
				c.IsTouchEnabled = true;
				c.TouchPriority = 0;
				c.ActiveBabyForTesting = BabyName.Harvey;
				c.Camera = camera;
				c.Target = target;
			});
			Build.Add<BabyShaker>(root);
		}
	}
}
