// Stand-in for the native business bridge (CalterelBiz), written from the game's one caller: the controller
// and what the device says of itself through it.
using UnityEngine;

namespace CalterelBiz {
	// The app's one bridge to the native side, when the app has placed it (none unless the host does).
	public class Controller : MonoBehaviour {
		static Controller s_Instance;

		public static Controller Instance {
			get {
				if (!s_Instance) s_Instance = FindObjectOfType<Controller>();
				return s_Instance;
			}
		}

		public Native Native = new Native();
	}

	// What the device reports, as the host sets it.
	public class Native {
		public string OperatingSystemVersion;
	}
}
