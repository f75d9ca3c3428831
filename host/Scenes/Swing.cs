// Swing: the baby rides a swing on bungee ropes through a garden: scenery that plays when the swing passes
// or is tapped, a pinecone and a squirrel to knock off, balloons rising from the fence, peek-a-boo eyes.
using System.Linq;
using Babies.Swing;
using BabyPuppet;
using MelvoRo;
using SagoAudio;
using SagoTouch;
using UnityEngine;
using SwingBehaviour = Babies.Swing.Swing;

namespace Host {
	public static partial class Scenes {
		/// <summary>
		/// Builds the scene in an order later steps depend on: the beam exists before the swing
		/// that names it as its attachment point, and the swing and its behaviour exist before the
		/// ropes that end on it and the shadow that reads it.
		/// </summary>
		static void Swing() {
			Services();
			GameObject root = Build.Object("Swing Scene");
			// At size 3.2 the view is 6.4 units high, going by the Play scene's 2.4 for 4.8.
			Camera camera = Build.Camera(root.transform, 3.2f);
			// Lifted to y 3, the background's centre, so the 14-unit-high background spans y -4 to
			// 10 around the view.
			camera.transform.localPosition = new Vector3(0f, 3f, -10f);
			Build.Add<SwingCamera>(camera.gameObject);
			Build.Add<SwingSceneController>(root, c => { c.ActiveBabyForTesting = BabyName.Harvey; c.TimeToWaitBetweenTriggers = 1f; });
			Build.Add<SwingBackground>(Build.Quad(Build.Object("Background", root.transform, new Vector3(0f, 3f, 1f)), 26f, 14f));
			Build.Add<SwingFence>(Build.Quad(Build.Object("Fence", root.transform, new Vector3(-2f, 0f, 0.5f)), 2f, 1f));

			// The beam the ropes hang from, and the swing on them: its seat takes the touches.
			Transform beam = Build.Quad(Build.Object("Beam", root.transform, new Vector3(0f, 4.5f, 0f)), 3f, 0.2f).transform;
			// The swing hangs at y 1, 3.5 below the beam at 4.5; RestingDistance 3 is the bungee's
			// own rest length.
			GameObject swing = Build.Object("Swing", root.transform, new Vector3(0f, 1f, 0f));
			Build.Quad(Build.Object("Seat", swing.transform, new Vector3(0f, -0.15f, 0f)), 1.6f, 0.3f);
			// AttachmentPoint is the beam's transform, so the bungee pulls toward the beam's
			// centre.
			Build.Add<SwingBehaviour>(swing, s => { s.AttachmentPoint = beam; s.RestingDistance = 3f; s.Gravity = 0.01f; s.BungeeStrength = 0.02f; s.BungeeDamping = 0.02f; });
			// The touch bounds centre on the seat (y -0.15) and are larger than its 1.6 x 0.3
			// quad, 1.8 x 0.6, so a touch a little off the seat still lands.
			Build.Add<TouchArea>(swing, t => { t.Camera = camera; t.LocalBounds = new Bounds(new Vector3(0f, -0.15f, 0f), new Vector3(1.8f, 0.6f, 0f)); });
			// The trigger reaches from y -0.2 to 1.8 above the swing's origin, covering the seat
			// and the riding baby, so passing scenery is hit by either.
			Build.Add<BoxCollider2D>(swing, b => { b.isTrigger = true; b.size = new Vector2(1.6f, 2f); b.offset = new Vector2(0f, 0.8f); });
			// A 2D trigger needs a Rigidbody2D on one side of the contact; the scenery has none,
			// so the swing carries a kinematic one that physics does not move.
			Build.Add<Rigidbody2D>(swing, b => b.isKinematic = true);
			// The baby rides the swing, with a face for each swing event.
			Choosers(swing.transform, Vector3.zero, new[] { "Idle" }.Concat(System.Enum.GetNames(typeof(SwingEvent))).Select(n => (n, typeof(SwingFaceBehaviour))).ToArray());

			// Both ropes share this one physics controller and its 0.9 damping.
			SagoPhysics ropes = Build.Add<SagoPhysics>(Build.Object("Ropes", root.transform), p => p.Damping = 0.9f);
			foreach (float x in new[] { -0.7f, 0.7f }) {
				// Hook and rope end share x, ±0.7, so each rope hangs straight from beam to swing.
				Transform hook = Build.Object(x < 0f ? "Left Hook" : "Right Hook", beam, new Vector3(x, 0f, 0f)).transform;
				Transform end = Build.Object(x < 0f ? "Left End" : "Right End", swing.transform, new Vector3(x, 0f, 0f)).transform;
				// CreateAnchoredRope runs on the returned creator, after the lambda has set its
				// controller and both transforms.
				Build.Add<RopeCreator>(Build.Object(x < 0f ? "Left Rope" : "Right Rope", root.transform), r => {
					r.PhysicsController = ropes;
					r.StartTransform = hook;
					r.TargetTransform = end;
					r.AttachEndpoint = true;
				}).CreateAnchoredRope();
			}
			// m_Swing is read with GetComponent, so the swing behaviour must already be added; the
			// shadow sits below the seat at y -1.
			Build.Set(Build.Add<SwingShadow>(Build.Quad(Build.Object("Shadow", root.transform, new Vector3(0f, -1f, 0.2f)), 2f, 0.5f)), ("m_Swing", swing.GetComponent<SwingBehaviour>()));

			// Each scenery object gets its Idle loop plus one pooled animator for each name given
			// here.
			SwingScenery(root.transform, "Flower", new Vector3(-4f, 0.5f, 0f), "Wiggle", "Bloom");
			SwingScenery(root.transform, "Birdhouse", new Vector3(4.5f, 4.5f, 0f), "Bird", "Peek");

			// The pinecone in the tree and the squirrel on the ground.
			GameObject seed = Build.Animator(root.transform, "Pinecone", 0.4f, 0.5f, 1, 12, true, true).gameObject;
			// The pinecone sits up in the tree at (2.8, 5.2), above the birdhouse's height.
			seed.transform.localPosition = new Vector3(2.8f, 5.2f, 0f);
			Build.Add<Rigidbody2D>(seed, b => b.isKinematic = true);
			Build.Add<CircleCollider2D>(seed, c => { c.isTrigger = true; c.radius = 0.25f; });
			Build.Add<SwingSeed>(seed);
			GameObject squirrel = Build.Object("Squirrel", root.transform, new Vector3(4f, 0.4f, 0f));
			Build.Add<MeshAnimatorMultiplexer>(squirrel);
			Build.Animator(squirrel.transform, "Idle", 0.6f, 0.6f, 6, 12, true, true);
			// Hit starts inactive so only Idle shows; the multiplexer has both as children.
			Build.Animator(squirrel.transform, "Hit", 0.6f, 0.6f, 6, 12, true, true).gameObject.SetActive(false);
			Build.Add<Rigidbody2D>(squirrel, b => b.isKinematic = true);
			Build.Add<BoxCollider2D>(squirrel, b => { b.isTrigger = true; b.size = new Vector2(0.6f, 0.6f); });
			Build.Add<SwingSquirrel>(squirrel);

			// A balloon rising from the fence, with an idle and a popping animation per colour.
			GameObject balloon = Build.Object("Balloon", root.transform);
			// The trigger, 1.2 x 0.8, is wider than the 0.6 x 0.8 balloon art.
			Build.Add<BoxCollider2D>(balloon, b => { b.isTrigger = true; b.size = new Vector2(1.2f, 0.8f); });
			GameObject shape = Build.Object("Shape", balloon.transform);
			Build.Add<MeshAnimatorMultiplexer>(shape);
			Build.Animator(shape.transform, "Idle", 0.6f, 0.8f, 6, 12, true, false);
			Build.Animator(shape.transform, "Hit", 0.6f, 0.8f, 4, 12, false, false).gameObject.SetActive(false);
			// Each colour's Idle has 6 frames and Hit 4, the same counts as the Idle and Hit
			// animators on the shape.
			Build.Set(Build.Add<SwingBalloon>(balloon), ("m_Colors", System.Array.ConvertAll(new[] { "Red", "Yellow", "Blue" },
				color => new SwingBalloonColor { Idle = BalloonAnimation(color + " Idle", 6), Hit = BalloonAnimation(color + " Hit", 4) })));

			// Two eyes peeking out of the bush.
			GameObject eyes = Build.Object("Eyes", root.transform, new Vector3(-4.5f, 4.5f, 0f));
			// One trigger covers both eyes, whose centres sit 0.8 apart.
			Build.Add<BoxCollider2D>(eyes, b => { b.isTrigger = true; b.size = new Vector2(2f, 1.2f); });
			Build.Add<SwingEyes>(eyes);
			foreach (float x in new[] { -0.4f, 0.4f }) {
				GameObject eye = Build.Object(x < 0f ? "Eye Left" : "Eye Right", eyes.transform, new Vector3(x, 0f, 0f));
				Build.Quad(Build.Object("Shape", eye.transform), 0.5f, 0.5f);
				// The pupil is 0.01 nearer the camera than the eye shape, so it draws over it.
				Build.Quad(Build.Object("Pupil", eye.transform, new Vector3(0f, 0f, -0.01f)), 0.2f, 0.2f);
				Build.Add<SwingEye>(eye);
			}

			GameObject sound = Build.Object("Sound", root.transform);
			Build.Add<SwingSoundController>(sound);
			Build.Add<AudioSet>(sound, s => { foreach (string name in new[] { "Swish", "Eye Appear", "Eye Disappear", "Pinecone Hit" }) Build.Sound(s, name); });
		}

		/// <summary>Scenery that plays one of its animations when the swing passes or a finger taps it.</summary>
		static void SwingScenery(Transform parent, string name, Vector3 position, params string[] animations) {
			// Scenery has a trigger collider but no rigidbody; it is hit by the swing's kinematic
			// body.
			GameObject go = Build.Object(name, parent, position);
			Build.Add<BoxCollider2D>(go, b => { b.isTrigger = true; b.size = new Vector2(1.2f, 1.2f); });
			Build.Add<MeshAnimatorMultiplexer>(go);
			Build.Animator(go.transform, "Idle", 1.2f, 1.2f, 6, 12, true, false);
			MeshAnimator[] pool = System.Array.ConvertAll(animations, a => Build.Animator(go.transform, a, 1.2f, 1.2f, 6, 12, false, false));
			// Only Idle stays active at first; the pooled animations wait inactive until played.
			foreach (MeshAnimator a in pool) a.gameObject.SetActive(false);
			Build.Add<MeshAnimatorPool>(go, p => p.AllAnimators = pool);
			Build.Add<SwingTrigger>(go);
		}

		/// <summary>
		/// Builds a named animation whose frames are all blank: for "Red Idle", 6 new frames.
		/// </summary>
		static MeshAnimation BalloonAnimation(string name, int frames) {
			var animation = ScriptableObject.CreateInstance<MeshAnimation>();
			animation.name = name;
			animation.Frames = new MeshAnimationFrame[frames];
			for (int i = 0; i < frames; i++) animation.Frames[i] = new MeshAnimationFrame();
			return animation;
		}

		/// <summary>The "PointMass" prefab the rope builder makes its masses from.</summary>
		static Object RopePointMass() {
			GameObject go = Build.Object("PointMass");
			// The only component a mass needs; the rope builder positions and links the copies.
			Build.Add<SagoPointMass>(go);
			return go;
		}

		/// <summary>The "Link" prefab: a rope link drawn by its line.</summary>
		static Object RopeLink() {
			GameObject go = Build.Object("Link");
			// Two vertices, one for each end of the link, and an even 0.05 width along it.
			LineRenderer line = Build.Add<LineRenderer>(go, l => { l.SetVertexCount(2); l.SetWidth(0.05f, 0.05f); });
			Build.Add<SagoLink>(go, l => l.EditorLineRenderer = line);
			return go;
		}
	}
}
