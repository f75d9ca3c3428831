// What every activity scene shares: the babies' choosers, and the Continue button, loaded from its resource when a
// scene holds none.
using Babies.Activity;
using BabyPuppet;
using SagoApp;
using SagoLayout;
using SagoTouch;
using UnityEngine;

namespace Host {
	public static partial class Scenes {
		/// <summary>An activity's babies: a chooser per baby under parent, at a local position, each holding that baby's
		/// puppet with the scene's face behaviours; the activity keeps the active baby's chooser on.</summary>
		static void Choosers(Transform parent, Vector3 position, params (string Name, System.Type Type)[] faces) {
			foreach (BabyName baby in System.Enum.GetValues(typeof(BabyName))) {
				GameObject chooser = Build.Object(baby + " Chooser", parent, position);
				Build.Add<ActivityBabyChooser>(chooser, c => c.Name = baby);
				Puppet(chooser.transform, baby, Vector3.zero, faces);
			}
		}

		/// <summary>The "Activity/Continue Button" prefab: hidden until a scene has come in, at the bottom right.</summary>
		static Object ContinueButton() {
			GameObject root = Build.Object("Continue Button");
			GameObject artboard = Build.Object("Artboard", root.transform);
			// Its own camera, not the main one, far from the scenes.
			Camera camera = Build.Add<Camera>(Build.Object("Camera", artboard.transform, new Vector3(0f, 0f, -10f)), c => c.orthographicSize = 3.84f);
			Build.Add<Artboard>(artboard, a => a.Camera = camera);
			root.transform.position = new Vector3(1000f, 0f, 0f);
			GameObject meshes = Build.Object("Meshes", artboard.transform, new Vector3(4.3f, -3f, 0f));
			Build.Add<TouchArea>(meshes, t => t.Priority = 100);
			Build.Add<TouchAreaObserver>(meshes);
			foreach (string name in new[] { "Continue", "Confirm" })
				Build.Add<BounceScaleBehaviour>(Build.Quad(Build.Object(name, meshes.transform), 1.2f, 1.2f));
			Build.Add<ContinueButton>(root, b => b.StartHidden = true);
			return root;
		}
	}
}
