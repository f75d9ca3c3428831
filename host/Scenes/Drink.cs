// Drink: Dennis, a many-armed creature, holds out bottles of milk (and now and then a toy); the child takes one
// and gives it to the baby, who drinks the milk it likes. Each arm's "NewBottle" animation brings a bottle by its
// SpawnBottle event. Milk colliders are on layer 4 (Water), the layer the bottles' milk mask names.
using System.Collections.Generic;
using Babies.Drink;
using BabyPuppet;
using SagoAudio;
using TalveLio;
using UnityEngine;

namespace Host {
	public static partial class Scenes {
		static void Drink() {
			Services();
			GameObject root = Build.Object("Drink");
			Build.Camera(root.transform);

			GameObject master = Build.Object("PuppetMaster", root.transform);
			// The give-bottle area, around the baby's head.
			Build.Add<BoxCollider2D>(master, c => { c.isTrigger = true; c.offset = new Vector2(0f, -0.2f); c.size = new Vector2(2.4f, 2.2f); });
			Transform focus = Build.Object("Drink Focus", master.transform, new Vector3(0f, 2f, 0f)).transform;
			Build.Add<PuppetMaster>(master, m => Build.Set(m, ("m_DrinkFocus", focus), ("m_TimeUntilBored", 3f), ("m_PanicResponse", 0.1f), ("m_PanicFalloff", 0.3f),
				// How much of a bottle the baby drinks, and in how long, by how much it likes the milk.
				("m_DrinkAmounts", new List<PuppetMaster.DrinkAppealData> {
					new(MoodKey.VeryLow, 0.1f, 1f), new(MoodKey.Low, 0.25f, 1.5f), new(MoodKey.Neutral, 0.4f, 2f),
					new(MoodKey.High, 0.7f, 2.5f), new(MoodKey.VeryHigh, 1f, 3f) }),
				("m_CustomPuppetSettings", new List<PuppetMaster.CustomPuppetData> {
					new(BabyName.Robin) { MouthOffset = new Vector2(0f, -0.05f) }, new(BabyName.Harvey) { MouthOffset = new Vector2(0f, 0.05f) } })));
			Choosers(master.transform, new Vector3(0f, -2f, 0f), ("Idle", typeof(DrinkFaceBehaviour)),
				("OnGiveBottle", typeof(DrinkFaceBehaviour)), ("OnDrink", typeof(DrinkFaceBehaviour)), ("OnDrinkEndByEmpty", typeof(DrinkFaceBehaviour)),
				("OnDrinkEndByBaby", typeof(DrinkFaceBehaviour)), ("OnDrinkEndByPlayer", typeof(DrinkFaceBehaviour)), ("OnDropBottle", typeof(DrinkFaceBehaviour)),
				("OnPoke", typeof(DrinkFaceBehaviour)), ("OnBored", typeof(DrinkFaceBehaviour)));
			foreach (FaceBehaviour b in master.GetComponentsInChildren<FaceBehaviour>(true))
				if (b.name == "OnPoke") // a single take: a wince that plays once, then back to Idle
					foreach (FaceExpression e in b.Expressions) { e.IsLoop = false; e.name += " Wince"; }

			// Dennis's arms: each from its base off screen to the tip that holds a bottle.
			DrinkArm(root.transform, Tentacle.TentacleId.UpperLeft, new Vector2(-3.2f, 1.9f), new Vector2(-6f, 4.5f), false);
			DrinkArm(root.transform, Tentacle.TentacleId.UpperRight, new Vector2(3.2f, 1.9f), new Vector2(6f, 4.5f), true);
			DrinkArm(root.transform, Tentacle.TentacleId.LowerLeft, new Vector2(-3.9f, -0.5f), new Vector2(-6.5f, -1.5f), false);
			DrinkArm(root.transform, Tentacle.TentacleId.LowerRight, new Vector2(3.9f, -0.5f), new Vector2(6.5f, -1.5f), true);

			// The floor the bottles fall on, as wide as the view: a bottle thrown past its edge falls out of view.
			GameObject floor = Build.Object("Floor", root.transform, new Vector3(0f, -3.1f, 0f));
			Build.Add<Floor>(floor);
			Build.Add<BoxCollider2D>(floor, c => c.size = new Vector2(10.4f, 1f));
			DepthGroup dropped = Build.Add<DepthGroup>(Build.Object("Dropped Bottles", root.transform, new Vector3(0f, 0f, -1f)));
			DepthGroup dragging = Build.Add<DepthGroup>(Build.Object("Dragged Bottles", root.transform, new Vector3(0f, 0f, -2f)));

			GameObject sound = Build.Object("Sound", root.transform);
			Build.Add<DrinkSoundController>(sound);
			Build.Add<AudioSet>(sound, s => {
				foreach (string name in new[] { "Dennis In", "Dennis Pickup", "Grab Bottle", "Squirt", "Hit Floor", "Throw Away" }) Build.Sound(s, name);
			});

			var sets = new DrinkSceneController.MilkMaterialSet[8];
			for (int i = 0; i < sets.Length; i++)
				sets[i] = new DrinkSceneController.MilkMaterialSet { Milk = new Material(Shader.Find("Milk")), Stencil = new Material(Shader.Find("Milk Stencil")) };
			Build.Add<DrinkSceneController>(root, c => Build.Set(c, ("m_BottlePrefabs", new[] { Player.Asset(() => DrinkBottle("Bottle", true)) }),
				("m_NonBottlePrefabs", new[] { Player.Asset(() => DrinkBottle("Toy", false)) }), ("m_NonBottleProbability", 0.3f), ("m_MinRealBottlesBeforeNon", 2),
				("m_MilkMaterialSets", sets), ("m_DepthGroupDropped", dropped), ("m_DepthGroupDragging", dragging)));
		}

		// An arm: the tip (start point) where the bottle hangs, control points, the base (end point), its own joint and
		// segment templates, and an animator whose "NewBottle" clip brings a bottle halfway through.
		static void DrinkArm(Transform parent, Tentacle.TentacleId id, Vector2 tip, Vector2 end, bool flipped) {
			GameObject go = Build.Object(id.ToString(), parent);
			float side = flipped ? 1f : -1f;
			Transform start = Build.Object(id + " Tip", go.transform, tip).transform;
			Transform a = Build.Object("Control A", go.transform, tip + new Vector2(side * 0.5f, 1.2f)).transform;
			Transform b = Build.Object("Control B", go.transform, end + new Vector2(-side * 0.5f, -1.5f)).transform;
			Transform endPoint = Build.Object("End", go.transform, end).transform;
			GameObject joint = Build.Object("Joint", go.transform);
			Build.Add<TentacleJoint>(joint);
			Build.Quad(Build.Object("Art", joint.transform), 1f, 1f);
			GameObject segment = Build.Object("Segment", go.transform);
			Build.Add<TentacleSegment>(segment);
			var clip = new AnimationClip { name = "NewBottle", length = 1f, events = new[] { new AnimationEvent { time = 0.5f, functionName = "SpawnBottle" } } };
			Build.Add<Animator>(go, an => an.runtimeAnimatorController = new RuntimeAnimatorController { name = "Tentacle", animationClips = new[] { clip } });
			Build.Add<Tentacle>(go, t => {
				Build.Set(t, ("m_TentacleIdentifier", id), ("m_AttachOffset", new Vector3(0f, -0.8f, 0f)), ("m_EndPoint", endPoint), ("m_ControlPointA", a),
					("m_ControlPointB", b), ("m_Joint", joint), ("m_Segment", segment), ("m_NumberOfJoints", 12), ("m_StartSize", 0.3f), ("m_EndSize", 0.7f));
				t.m_StartPoint = start;
				t.m_Flipped = flipped;
			});
		}

		// A bottle prefab: the bottle's art (its first renderer) that tilts, with a touch area; with milk, also a nipple,
		// a stencil, the milk mesh (vertices 1-13 its surface), a milk collider and squirt particles. It starts kinematic.
		static GameObject DrinkBottle(string name, bool milk) {
			GameObject go = Build.Object(name);
			Build.Add<Rigidbody2D>(go, r => r.isKinematic = true);
			BoxCollider2D physics = Build.Add<BoxCollider2D>(go, c => c.size = new Vector2(0.6f, 1.2f));
			GameObject body = Build.Quad(Build.Object("Body", go.transform), 0.6f, 1.2f);
			BoxCollider2D touch = Build.Add<BoxCollider2D>(body, c => { c.isTrigger = true; c.size = new Vector2(1f, 1.6f); });
			Build.Add<Bottle>(go, bottle => Build.Set(bottle, ("m_BottleTransform", body.transform), ("m_TouchCollider", touch), ("m_PhysicsCollider", physics)));
			if (!milk) return go;

			Transform nipple = Build.Object("Nipple", body.transform, new Vector3(0f, 0.75f, 0f)).transform;
			MeshRenderer stencil = Build.Quad(Build.Object("Stencil", body.transform), 0.5f, 1.1f).GetComponent<MeshRenderer>();
			GameObject milkCollider = Build.Object("Milk Collider", body.transform);
			milkCollider.layer = 4;
			BoxCollider2D inside = Build.Add<BoxCollider2D>(milkCollider, c => { c.isTrigger = true; c.size = new Vector2(0.5f, 1.1f); });
			GameObject milkGo = Build.Object("Milk", go.transform);
			var vertices = new Vector3[15];
			vertices[0] = new Vector3(-0.25f, -0.55f);
			for (int i = 1; i <= 13; i++) vertices[i] = new Vector3(-0.25f + (i - 1) * 0.5f / 12f, 0.4f);
			vertices[14] = new Vector3(0.25f, -0.55f);
			var triangles = new List<int>();
			for (int i = 1; i <= 13; i++) triangles.AddRange(new[] { 0, i, i + 1 });
			Build.Add<MeshFilter>(milkGo).sharedMesh = new Mesh { name = "Milk", vertices = vertices, triangles = triangles.ToArray() };
			Build.Add<MeshRenderer>(milkGo);
			Build.Add<Milk>(milkGo);
			GameObject particles = Build.Object("Milk Particles", go.transform);
			Build.Add<ParticleSystem>(particles);
			Build.Add<MilkParticles>(particles);
			Build.Set(go.GetComponent<Bottle>(), ("m_Nipple", nipple), ("m_StencilRenderer", stencil), ("m_MilkCollider", inside), ("m_MilkMask", (LayerMask)(1 << 4)),
				("m_MilkLevelMin", -0.45f), ("m_MilkLevelMax", 0.35f));
			return go;
		}
	}
}
