// Food: bowls slide onto the table and their food drops in; the child feeds the baby blobs with a finger, or
// splats them on its face and wipes them off with a towel torn from the dispenser at the right edge.
using System.Collections.Generic;
using Babies.Food;
using BabyPuppet;
using SagoAudio;
using SagoTouch;
using UnityEngine;

namespace Host {
	public static partial class Scenes {
		/// <summary>
		/// Builds the scene under a Food root. The face overlay is made before the scene
		/// controller, and the splats controller, bowl slots and dispenser are then each wired to
		/// that controller.
		/// </summary>
		static void Food() {
			Services();
			GameObject root = Build.Object("Food");
			Build.Camera(root.transform);

			// The babies sit behind the table, their faces near (0, 0.7); the scene file's overlay follows the
			// testing baby's face.
			GameObject master = Build.Object("Puppet Master", root.transform);
			Build.Add<PuppetMaster>(master);
			System.Type follow = typeof(FollowFaceBehaviour);
			Choosers(master.transform, new Vector3(0f, -1.2f, 0f), ("Idle", follow), ("Interested", follow), ("WantFood", follow),
				("AvoidFood", typeof(AvoidFaceBehaviour)), ("Chew", follow), ("FedReaction", follow), ("OnFaceSplat", follow),
				("OnBlobDiscard", follow), ("OnClean", follow), ("OnFinishedFood", follow), ("OnPoke", follow), ("OnNeglect", follow));
			// Matches by GameObject name, so it relies on each behaviour's object being named
			// after its key, as "Chew" is in the list above.
			foreach (FaceBehaviour b in master.GetComponentsInChildren<FaceBehaviour>(true))
				if (b.name == "Chew") // a mouthful, then back to the first behaviour
					foreach (FaceExpression e in b.Expressions) { e.IsLoop = false; e.SkipOut = true; }
			// One constant feeds both the face the overlay follows and ActiveBabyForTesting, so
			// changing it moves both together.
			const BabyName testing = BabyName.Harvey;
			// Passing true also searches inactive children, so the face is found even if the
			// chooser has not shown it yet.
			Face face = master.transform.Find(testing + " Chooser").GetComponentInChildren<Face>(true);
			GameObject sparkle = Build.Object("Sparkle", master.transform, new Vector3(0f, 0.7f, -1f));
			Build.Add<ParticleSystem>(sparkle);

			GameObject overlay = Build.Object("Face Food Overlay", root.transform, new Vector3(0f, 0f, -0.1f));
			Transform sockets = Build.Object("Sockets", overlay.transform).transform;
			// z = √(0.6² − 0.3²) = √0.27 ≈ 0.52, so the mouth socket sits exactly 0.6 from the
			// overlay's origin, 0.3 of it downward.
			FacePartSocket mouth = Build.Add<FacePartSocket>(Build.Object("MouthSocket", sockets, new Vector3(0f, -0.3f, Mathf.Sqrt(0.6f * 0.6f - 0.3f * 0.3f))));
			FaceFoodOverlay faceOverlay = Build.Add<FaceFoodOverlay>(overlay, o => { o.Face = face; o.Sockets = sockets; o.MouthSocket = mouth; });

			FoodSceneController scene = Build.Add<FoodSceneController>(root, c => c.ActiveBabyForTesting = testing);
			GameObject splats = Build.Object("Food Splats", root.transform);
			FoodSplatsController splatsController = Build.Add<FoodSplatsController>(splats, c => {
				c.SceneController = scene;
				c.FaceFoodOverlay = faceOverlay;
				c.PuppetHolder = master;
				c.MainSplatMeshes = new List<Mesh> { Build.QuadMesh(0.5f, 0.5f) };
				c.SecondarySplatMeshes = new List<Mesh> { Build.QuadMesh(0.2f, 0.2f) };
			});

			// Three slots on the table, each bowl coming up from below the screen.
			Transform slots = Build.Object("Bowl Slots", root.transform).transform;
			var bowlSlots = new BowlSlot[3];
			for (int i = 0; i < 3; i++) {
				// With i = 0, 1, 2 this gives x = -3, 0 and 3, so the middle bowl sits under the
				// baby.
				float x = (i - 1) * 3f;
				// Each bowl moves from y -5, below the screen, up to the table at y -2.9, keeping
				// its x.
				bowlSlots[i] = new BowlSlot {
					SpawnPosition = Build.Object("Spawn " + i, slots, new Vector3(x, -5f, 0f)).transform,
					TablePosition = Build.Object("Table " + i, slots, new Vector3(x, -2.9f, 0f)).transform
				};
			}
			Transform bowls = Build.Object("Bowls", root.transform).transform;
			scene.BowlParent = bowls;
			scene.BowlSlots = bowlSlots;
			scene.BowlPrefabs = new List<GameObject>();
			// Four foods give four prefabs. Each pass of a C# foreach has its own food variable,
			// so every lambda passed to Player.Asset builds its own food's bowl.
			foreach (FoodSceneController.FoodTypes food in new[] { FoodSceneController.FoodTypes.Apple, FoodSceneController.FoodTypes.Banana, FoodSceneController.FoodTypes.Pea, FoodSceneController.FoodTypes.Carrot })
				scene.BowlPrefabs.Add(Player.Asset(() => Bowl(food)));

			// The dispenser is pinned to the right edge; its pull tab hangs left of it, torn off below Bottom.
			GameObject dispenser = Build.Object("Towel Dispenser", root.transform, new Vector3(5f, 0f, -1f));
			// Stretcher and Top share the point (-0.6, 2.5). Bottom is 2 below it at (-0.6, 0.5),
			// which gives the length of the pull.
			Transform stretcher = Build.Quad(Build.Object("Stretcher", dispenser.transform, new Vector3(-0.6f, 2.5f, 0f)), 0.8f, 1f).transform;
			Transform top = Build.Object("Top", dispenser.transform, new Vector3(-0.6f, 2.5f, 0f)).transform;
			Transform bottom = Build.Object("Bottom", dispenser.transform, new Vector3(-0.6f, 0.5f, 0f)).transform;
			GameObject towel = Build.Object("Towel", root.transform);
			// Turned off before its parts are added. The dispenser keeps it as TowelPrefab.
			towel.SetActive(false);
			Transform towelMesh = Build.Quad(Build.Object("Towel Mesh", towel.transform), 0.8f, 1f).transform;
			Transform crumple = Build.Quad(Build.Object("Crumple Mesh", towel.transform), 0.5f, 0.5f).transform;
			crumple.localScale = Vector3.zero;
			Build.Add<Towel>(towel, t => {
				t.FoodSplatsController = splatsController;
				t.TowelMesh = towelMesh;
				t.CrumpleMesh = crumple;
				t.TowelStain = Build.Quad(Build.Object("Towel Stain", towelMesh), 0.6f, 0.6f).GetComponent<MeshRenderer>();
				t.CrumpleStain = Build.Quad(Build.Object("Crumple Stain", crumple), 0.4f, 0.4f).GetComponent<MeshRenderer>();
				// The towel and the dispenser both get damping 0.8 and strength 0.2, so the
				// stretch behaves the same before and after the towel tears off.
				t.StretchDamping = 0.8f;
				t.Strength = 0.2f;
			});
			// The touch box spans x -1.4 to 0.2 and y 0 to 3 around the dispenser. That covers the
			// tab from Bottom (0.5) to Top (2.5).
			Build.Add<TouchArea>(dispenser, a => a.LocalBounds = new Bounds(new Vector3(-0.6f, 1.5f, 0f), new Vector3(1.6f, 3f, 1f)));
			Build.Add<TouchAreaObserver>(dispenser);
			Build.Add<TowelDispenser>(dispenser, d => {
				d.SceneController = scene;
				d.TowelPrefab = towel;
				d.TowelStretcher = stretcher;
				d.TopTransform = top;
				d.BottomTransform = bottom;
				d.StretchDamping = 0.8f;
				d.Strength = 0.2f;
			});

			GameObject sound = Build.Object("Sound", root.transform);
			Build.Add<FoodSoundController>(sound);
			// Unlike the other scenes, the AudioSet sits on a child named "Audio" rather than on
			// the Sound object itself.
			Build.Add<AudioSet>(Build.Object("Audio", sound.transform), s => {
				foreach (string name in new[] { "PickUp", "Splat", "GrabPaperTowel", "TowelCrumple", "BowlsIn", "BowlsOut", "Sparkle", "Hit Bowl" })
					Build.Sound(s, name);
			});
		}

		/// <summary>A bowl prefab: a cup of colliders the blobs fall into, and its blob prefab.</summary>
		static GameObject Bowl(FoodSceneController.FoodTypes food) {
			GameObject bowl = Build.Quad(Build.Object(food + " Bowl"), 1f, 0.5f);
			// Three boxes form the cup: a 0.9-wide floor spanning y -0.4 to -0.1, and two 0.1-wide
			// walls at x ±0.45 spanning y -0.3 to 0.3.
			foreach (var (offset, size) in new[] { (new Vector2(0f, -0.25f), new Vector2(0.9f, 0.3f)), (new Vector2(-0.45f, 0f), new Vector2(0.1f, 0.6f)), (new Vector2(0.45f, 0f), new Vector2(0.1f, 0.6f)) })
				Build.Add<BoxCollider2D>(bowl, c => { c.offset = offset; c.size = size; });
			Transform basePosition = Build.Object("Base", bowl.transform).transform;
			Transform container = Build.Object("Blobs", bowl.transform).transform;

			// Made with no parent, as a separate object that the bowl holds as FoodBlobPrefab.
			GameObject blob = Build.Object(food.ToString());
			Transform rotation = Build.Object("Rotation", blob.transform).transform;
			Transform meshes = Build.Object("Meshes", rotation).transform;
			GameObject mesh = Build.Quad(Build.Object("Mesh", meshes), 0.3f, 0.3f);
			Transform metaball = Build.Quad(Build.Object("Metaball", blob.transform), 0.3f, 0.3f).transform;
			// A dynamic body, unlike the tissue's kinematic one, so blobs fall under gravity and
			// settle in the cup.
			Build.Add<Rigidbody2D>(blob);
			Build.Add<CircleCollider2D>(blob, c => c.radius = 0.12f);
			Build.Add<TouchArea>(blob, a => a.UseUnboundTouches = true);
			Build.Add<FoodBlob>(blob, b => {
				b.MeshContainer = meshes;
				b.MeshFilter = mesh.GetComponent<MeshFilter>();
				b.MeshRenderer = mesh.GetComponent<MeshRenderer>();
				b.RotationParent = rotation;
				b.MetaballMeshTransform = metaball;
			});

			// Both food materials are copies of this base, named per food, for example "Apple
			// Food" and "Apple Splat".
			var blank = new Material(Shader.Find("Blank"));
			Build.Add<BowlController>(bowl, c => {
				c.FoodType = food;
				c.FoodBlobPrefab = blob;
				c.FoodBlobCount = 4;
				c.BaseBowlPosition = basePosition;
				c.BlobContainer = container;
				c.BlobMeshes = new List<Mesh> { Build.QuadMesh(0.3f, 0.3f) };
				c.BlobMaterial = new Material(blank) { name = food + " Food" };
				c.FaceSplatMaterial = new Material(blank) { name = food + " Splat" };
			});
			return bowl;
		}
	}
}
