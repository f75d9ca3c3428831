// Play: toys hang on two ropes at the top of the view, and two more lie on the floor; the child plucks them,
// drags and throws them, and hands them to the baby, who holds one in each hand. The toys are a block, a
// ball, a cannon that fires its two balls in turn and a bomb that pops its top.
using System.Linq;
using Babies.Activity;
using Babies.Play;
using Babies.Utils;
using BabyPuppet;
using SagoAudio;
using UnityEngine;

namespace Host {
	public static partial class Scenes {
		static void Play() {
			Services();
			// Project settings: a cannon's ball leaves the barrel on IgnoreCannon, which passes through toys.
			int toyLayer = LayerMask.NameToLayer("Toy"), ignoreCannon = LayerMask.NameToLayer("IgnoreCannon");
			Physics2D.IgnoreLayerCollision(ignoreCannon, toyLayer);
			GameObject root = Build.Object("Play");
			Build.Add<PlaytimeSceneController>(root, c => c.ToyLimit = 10);
			// The view is 6.4 x 4.8 units; the zoom keeps its bottom edge where it is.
			Build.Add<CameraController>(Build.Camera(root.transform, 2.4f).gameObject);

			// The baby sits on the floor; each baby's chooser holds its arms' overlays, whose hands take toys.
			Choosers(root.transform, new Vector3(0f, -1.4f, 0f), System.Enum.GetNames(typeof(PlaytimeEvent)).Select(n => (n, typeof(FollowFaceBehaviour))).ToArray());
			foreach (ActivityBabyChooser chooser in root.GetComponentsInChildren<ActivityBabyChooser>(true)) {
				Transform body = chooser.transform.Find(chooser.Name + "/Body");
				ArmOverlay left = Overlay(chooser.transform, body.Find("ArmLeft").GetComponent<Arm>());
				ArmOverlay right = Overlay(chooser.transform, body.Find("ArmRight").GetComponent<Arm>());
				Build.Add<PuppetContainer>(chooser.gameObject, c => { c.LeftArm = left; c.RightArm = right; });
			}

			Transform pool = Build.Object("Toy Pool", root.transform, new Vector3(0f, 10f, 0f)).transform;
			Build.Add<ToyPool>(pool.gameObject);
			ToyTemplate<Toy>(pool, "Block", new Vector2(0.6f, 0.6f), false).AllowMultipleInstances = true;
			ToyTemplate<Toy>(pool, "Ball", new Vector2(0.5f, 0.5f), true);
			CannonTemplate(pool, ignoreCannon);
			BombTemplate(pool);
			Build.Add<ToyContainer>(Build.Object("Toy Container", root.transform));
			foreach (float x in new[] { -1.2f, 1.2f }) Build.Add<ToySpawner>(Build.Object("Toy Spawner", root.transform, new Vector3(x, -1.5f, 0f)));
			Rope(root.transform, "Left Rope", -2.4f);
			Rope(root.transform, "Right Rope", 2.4f);

			// The floor's top is 0.3 above the bottom of the view; it runs on 50,000 units past both sides and 100 down, so
			// even a flick across the screen in one physics step lands on it (within 33,000) and does not fall through.
			GameObject floor = Build.Object("Floor", root.transform, new Vector3(0f, -2.6f, 0f));
			floor.tag = "Floor";
			Build.Add<BoxCollider2D>(floor, b => { b.size = new Vector2(100000f, 100f); b.offset = new Vector2(0f, -49.5f); });

			GameObject sound = Build.Object("Sound", root.transform);
			Build.Add<PlaySoundController>(sound);
			Build.Add<AudioSet>(sound, s => { foreach (string name in new[] { "Bomb", "Cannonball Fired", "Cannonball Exploded", "Pluck", "Impact", "Hit Floor" }) Build.Sound(s, name); });
		}

		// An overlay that follows an arm, with the hand at the arm's end.
		static ArmOverlay Overlay(Transform parent, Arm arm) {
			GameObject go = Build.Object(arm.name + " Overlay", parent, new Vector3(0f, 0f, -0.1f));
			Build.Add<HandOverlay>(Build.Object(arm.name == "ArmLeft" ? "Left Hand" : "Right Hand", go.transform, arm.LocalEndPoint));
			return Build.Add<ArmOverlay>(go, a => a.BodyPart = arm);
		}

		// A toy template: a body the finger drags, and a shape tagged "Toy" with its collider and blank art.
		static T ToyTemplate<T>(Transform pool, string name, Vector2 size, bool round) where T : Toy {
			GameObject go = Build.Object(name, pool);
			Build.Add<Rigidbody2D>(go);
			Build.Add<RigidbodyDrag2D>(go);
			GameObject shape = Build.Quad(Build.Object(name + " Shape", go.transform), size.x, size.y);
			shape.tag = "Toy";
			shape.layer = LayerMask.NameToLayer("Toy");
			if (round) Build.Add<CircleCollider2D>(shape, c => c.radius = size.x / 2f);
			else Build.Add<BoxCollider2D>(shape, c => c.size = size);
			Build.Add<ToyShape>(shape);
			return Build.Add<T>(go);
		}

		// The cannon: its body's frames (0 rest, 1 left shot, 2 right shot), a ball each side, the burst's
		// particles and the barrel, a trigger the balls leave on their way out.
		static void CannonTemplate(Transform pool, int ignoreCannon) {
			CannonToy cannon = ToyTemplate<CannonToy>(pool, "Cannon", new Vector2(0.8f, 0.4f), false);
			Build.Animator(cannon.transform, "Cannon Body", 0.8f, 0.4f, 3, 12, false, false);
			foreach (int side in new[] { -1, 1 }) {
				GameObject go = Build.Quad(Build.Object(side < 0 ? "Left Ball" : "Right Ball", cannon.transform, new Vector3(0.2f * side, 0f, 0f)), 0.2f, 0.2f);
				go.layer = ignoreCannon;
				Build.Add<Rigidbody2D>(go, b => b.isKinematic = true);
				Build.Add<CircleCollider2D>(go, c => c.radius = 0.1f);
				CannonBall ball = Build.Add<CannonBall>(go, b => b.Direction = side);
				if (side < 0) cannon.LeftBall = ball; else cannon.RightBall = ball;
			}
			GameObject particles = Build.Object("Cannon Particles", cannon.transform);
			Build.Add<ParticleSystem>(particles);
			Build.Add<CannonParticleSystem>(particles);
			GameObject exit = Build.Object("Cannon Exit", cannon.transform);
			Build.Add<BoxCollider2D>(exit, c => { c.isTrigger = true; c.size = new Vector2(0.8f, 0.4f); });
			Build.Add<CannonExit>(exit);
		}

		// The bomb: lights on its bottom (frames 0 to 3), a middle stretched to the top, and a light top that
		// rests on the bomb, held on its axis by a slider and pulled toward a point inside the bomb by a spring;
		// lengthening the spring pushes it out.
		static void BombTemplate(Transform pool) {
			BombToy bomb = ToyTemplate<BombToy>(pool, "Bomb", new Vector2(0.5f, 0.5f), true);
			Rigidbody2D body = bomb.GetComponent<Rigidbody2D>();
			GameObject bottom = Build.Object("Bomb Bottom", bomb.transform, new Vector3(0f, -0.15f, 0f));
			Build.Add<BombBottom>(bottom);
			Build.Animator(bottom.transform, "Bomb Lights", 0.4f, 0.1f, 4, 12, false, false);
			Build.Add<BombMiddle>(Build.Quad(Build.Object("Bomb Middle", bomb.transform), 0.15f, 1f));
			GameObject top = Build.Quad(Build.Object("Bomb Top", bomb.transform, new Vector3(0f, 0.3f, 0f)), 0.3f, 0.1f);
			Build.Add<Rigidbody2D>(top, b => b.mass = 0.1f);
			Build.Add<BoxCollider2D>(top, c => c.size = new Vector2(0.3f, 0.1f));
			Build.Add<SpringJoint2D>(top, j => { j.connectedBody = body; j.connectedAnchor = new Vector2(0f, 0.2f); j.distance = 0f; j.frequency = 5f; j.dampingRatio = 0.5f; });
			Build.Add<SliderJoint2D>(top, j => { j.connectedBody = body; j.angle = 90f; });
			Build.Add<BombTop>(top);
		}

		// A rope hanging from a point at the top of the view: a still start, an end on a spring under it, the
		// rope's art, and the sound of a toy coming down it.
		static void Rope(Transform parent, string name, float x) {
			GameObject go = Build.Object(name, parent, new Vector3(x, 2.4f, 0f));
			Build.Add<AudioSource>(go, a => a.clip = Build.Clip("Rope Down"));
			Build.Add<RopeToySpawner>(go);
			Build.Quad(Build.Object(name + " Art", go.transform, new Vector3(0f, -0.3f, 0f)), 0.05f, 0.6f);
			GameObject start = Build.Object(name + " Start", go.transform);
			Rigidbody2D startBody = Build.Add<Rigidbody2D>(start, b => b.isKinematic = true);
			Build.Add<RopeStart>(start);
			GameObject end = Build.Object(name + " End", go.transform, new Vector3(0f, -0.6f, 0f));
			Build.Add<Rigidbody2D>(end);
			Build.Add<SpringJoint2D>(end, j => { j.connectedBody = startBody; j.distance = 0.6f; j.frequency = 2f; j.dampingRatio = 1f; });
			Build.Add<RopeEnd>(end);
		}
	}
}
