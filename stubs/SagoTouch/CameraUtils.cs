// Stand-in for the maker's touch library (SagoTouch), written from the game's callers: turning screen
// points and touches into world points at an object's depth.
using UnityEngine;

namespace SagoTouch {
	public static class CameraUtils {
		// The first enabled camera under the transform's root, else the main camera.
		public static Camera FindRootCamera(Transform transform) {
			foreach (Camera c in transform.root.GetComponentsInChildren<Camera>()) if (c.enabled) return c;
			return Camera.main;
		}

		// The world point under a screen point, at the transform's depth in front of the camera (by default
		// the transform's root camera).
		public static Vector3 ScreenToWorldPoint(Vector3 screenPosition, Transform transform, Camera camera = null) {
			if (!camera) camera = FindRootCamera(transform);
			return ScreenToWorldPointAt(screenPosition, transform.position, camera);
		}

		public static Vector3 TouchToWorldPoint(Touch touch, Transform transform, Camera camera) {
			return ScreenToWorldPoint(touch.Position, transform, camera);
		}

		internal static Vector3 ScreenToWorldPointAt(Vector3 screenPosition, Vector3 worldPoint, Camera camera) {
			Transform t = camera.transform;
			float depth = Vector3.Dot(worldPoint - t.position, t.forward);
			return camera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, depth));
		}
	}
}
