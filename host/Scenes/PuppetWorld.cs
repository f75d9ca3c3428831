// PuppetWorld: the makers' test strip for the baby puppet. A drag scrolls an endless strip of tiles; the
// babies are dragged about, fall to the floor and snap into the sockets on some tiles.
using Babies.PuppetWorld;
using BabyPuppet;
using SagoTouch;
using UnityEngine;

namespace Host {
	public static partial class Scenes {
		static void PuppetWorld() {
			Services();
			// The view is one tile high; the camera stays put while the strip moves under it.
			Camera camera = Build.Camera(null, 3.2f);
			GameObject root = Build.Object("PuppetWorld");
			Build.Add<PuppetWorldSceneController>(root);
			Build.Add<Babies.PuppetWorld.PuppetWorld>(root, w => w.Camera = camera);
			Build.Add<PuppetWorldController>(root, c => { c.DragResponse = 0.5f; c.Friction = 0.1f; });
			// Tiles laid from the strip's origin to the right, pivot top left; a socket on every other one.
			Vector2 size = PuppetWorldTile.Size;
			for (int i = 0; i < 4; i++) {
				GameObject tile = Build.Object("Tile " + i, root.transform, new Vector3(i * size.x, -size.y / 2f, 0f));
				Build.Add<PuppetWorldTile>(tile);
				Build.Quad(Build.Object("Art", tile.transform, size / 2f), size.x, -size.y);
				if (i % 2 == 1) continue;
				GameObject socket = Build.Object("Socket " + i, tile.transform, new Vector3(2.5f, -2.7f, 0f));
				Build.Add<BabySocket>(socket, s => { s.SnapRadius = 1f; s.SnapSpeedLimit = 0.05f; });
				Build.Add<BabySocketHint>(Build.Quad(Build.Object("Hint " + i, socket.transform), 1f, 1f));
			}
			StripBaby(root.transform, camera, BabyName.Robin, -2f, 0);
			StripBaby(root.transform, camera, BabyName.Harvey, 1f, 1);
		}

		// A baby standing on the floor (its start height), in front of the tiles; its own stencil bit for its head.
		static void StripBaby(Transform strip, Camera camera, BabyName name, float x, int stencilRefBit) {
			GameObject go = Build.Object(name + " Baby", strip, new Vector3(x, -2.5f, -1f));
			// Above the puppet's handles (PuppetRig.TouchPriority), so a touch on the baby drags all of it.
			Build.Add<TouchArea>(go, t => { t.Camera = camera; t.Priority = PuppetRig.TouchPriority + 1; });
			Build.Add<BabyBehaviourController>(go);
			Build.Add<Baby>(go, b => { b.DragResponse = 0.5f; b.Friction = 0.2f; b.Gravity = 0.005f; b.StencilRefBit = stencilRefBit; });
			Puppet(go.transform, name, Vector3.zero, ("Land", typeof(FaceBehaviour)), ("Grab", typeof(FaceBehaviour)), ("Attach", typeof(FaceBehaviour)));
		}
	}
}
