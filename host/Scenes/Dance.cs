// Dance: a toy comes out of each stash; grabbing, shaking or dropping one plays its notes and blows bubbles, and the
// notes warm the baby up until it dances the moves of its move controller, each made of poses. A toy left out of view
// is swapped for the stash's next one. The poses and moves are built by helpers that other scenes' builders share.
using Babies.Dance;
using BabyPuppet;
using MelvoRo;
using SagoAudio;
using SagoTouch;
using TalveLio;
using UnityEngine;

namespace Host {
	public static partial class Scenes {
		static void Dance() {
			Services();
			GameObject root = Build.Object("Dance");
			Build.Camera(root.transform);
			Choosers(root.transform, new Vector3(0f, -2.2f, 0f), ("Cooldown", typeof(DanceFaceBehaviour)), ("Warmup", typeof(DanceFaceBehaviour)),
				("Dance", typeof(DanceFaceBehaviour)));
			foreach (DanceFaceBehaviour face in root.GetComponentsInChildren<DanceFaceBehaviour>(true)) face.MinExpressionDuration = 0.5f;
			Build.Add<DanceSceneController>(root, c => c.ActiveBabyForTesting = BabyName.Harvey);

			// The moves the baby dances, and the band that plays along once a move is fully in.
			GameObject moves = Build.Object("Moves", root.transform);
			Build.Add<PoseAdapter>(moves, p => p.ClampLook = 0.5f);
			Build.Add<DanceItemInstrument>(moves, i => i.Score = Score("Band", new[] { "Band Boom" }, new[] { "Band Clap" }, new[] { "Band Boom" }, new[] { "Band Clap", "Band Horn" }));
			Build.Add<DanceMoveController>(moves);
			Move(moves.transform, "Wave", 8, Pose("Wave Left", 0.3f, 0.2f, 0.2f, 0.9f, -0.2f, 0.1f, -0.1f, 0.1f, 0.5f),
				Pose("Wave Right", -0.3f, 0.2f, -0.2f, 0.2f, -0.9f, 0.1f, -0.1f, -0.1f, 0.5f));
			Move(moves.transform, "Bounce", 8, Pose("Squat", 0f, -0.8f, 0f, 0.4f, -0.4f, 0.5f, -0.5f, 0f, 0.3f),
				Pose("Reach Up", 0f, 0.8f, 0f, 1f, -1f, 0f, 0f, 0f, 0.8f));
			Move(moves.transform, "Twist", 4, Pose("Twist Left", 0.5f, 0f, 0.6f, 0.5f, 0.5f, 0.3f, 0.3f, 0.2f, 0.5f),
				Pose("Twist Right", -0.5f, 0f, -0.6f, -0.5f, -0.5f, -0.3f, -0.3f, -0.2f, 0.5f));

			// The toys' bubbles, stacked in depth in front of the toys.
			GameObject bubbles = Build.Object("Bubbles", root.transform, new Vector3(0f, 0f, -2f));
			Build.Add<DepthGroup>(bubbles);
			GameObject pool = Build.Object("Pool", bubbles.transform);
			Build.Add<DanceBubblePool>(pool);
			MeshAnimator bubble = Build.Animator(pool.transform, "Bubble", 0.3f, 0.3f, 4, 12, true, true);
			Build.Add<DanceBubble>(bubble.gameObject, b => { b.Scale = 1f; b.ScaleResponse = 0.2f; b.Drag = 0.02f; b.Rise = 0.0005f; b.Duration = 1.5f; });
			DanceBubbleController bubbleController = Build.Add<DanceBubbleController>(bubbles);

			GameObject drums = Build.Object("Drums", root.transform, new Vector3(-3.5f, -2.5f, -1f));
			Build.Add<DanceItemStash>(drums);
			DanceItem(drums.transform, "Drum", bubbleController, DanceItemInstrument.PlaybackMode.Cycle, 2, new[] { "Drum Boom" }, new[] { "Drum Tap" }, new[] { "Drum Boom", "Drum Tap" });
			DanceItem(drums.transform, "Tambourine", bubbleController, DanceItemInstrument.PlaybackMode.Random, 1, new[] { "Jingle" }, new[] { "Jingle", "Tambourine Slap" });
			GameObject keys = Build.Object("Keys", root.transform, new Vector3(3.5f, -2.5f, -1f));
			Build.Add<DanceItemStash>(keys);
			DanceItem(keys.transform, "Xylophone", bubbleController, DanceItemInstrument.PlaybackMode.Cycle, 3, new[] { "Xylophone C" }, new[] { "Xylophone E" }, new[] { "Xylophone G" }, new[] { "Xylophone C", "Xylophone G" });
			DanceItem(keys.transform, "Horn", bubbleController, DanceItemInstrument.PlaybackMode.Random, 1, new[] { "Horn Toot" }, new[] { "Horn Honk" });
		}

		// A toy at its stash: blank art on its squishing content, grabbed through its touch area (above the babies'
		// handles), playing its score, with bubble emitters spread over its top.
		static void DanceItem(Transform stash, string name, DanceBubbleController bubbles, DanceItemInstrument.PlaybackMode mode, int emitters, params string[][] score) {
			GameObject go = Build.Object(name, stash);
			Build.Add<DanceItemContent>(Build.Quad(Build.Object("Content", go.transform), 1f, 1f));
			for (int i = 0; i < emitters; i++) {
				float angle = emitters == 1 ? 0f : 40f - 80f * i / (emitters - 1);
				GameObject emitter = Build.Object("Emitter", go.transform, Quaternion.Euler(0f, 0f, angle) * new Vector3(0f, 0.5f, 0f));
				emitter.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
				Build.Add<DanceBubbleEmitter>(emitter);
			}
			Build.Add<TouchArea>(go, t => t.Priority = 20);
			Build.Add<DanceItemInstrument>(go, i => { i.Mode = mode; i.Score = Score(name + " Score", score); });
			Build.Add<DanceItem>(go, i => i.BubbleController = bubbles);
		}

		// A score: on each frame, the notes (silent clips by name) that sound together.
		static AudioAnimation Score(string name, params string[][] frames) {
			var score = ScriptableObject.CreateInstance<AudioAnimation>();
			score.name = name;
			foreach (string[] notes in frames)
				score.Frames.Add(new AudioAnimation.Frame { Elements = System.Array.ConvertAll(notes, n => new AudioAnimationElement { AudioClip = Build.Clip(n, 0.3f) }) });
			return score;
		}

		/// <summary>A move under parent: its poses in order, lasting a number of steps.</summary>
		public static DanceMove Move(Transform parent, string name, int steps, params Pose[] poses) {
			return Build.Add<DanceMove>(Build.Object(name, parent), m => { m.DurationInSteps = steps; m.Poses = new System.Collections.Generic.List<Pose>(poses); });
		}

		/// <summary>A Pose asset as the editor saved it and the engine loads it: the amount (-1..1) of each body motion
		/// and the look offset (fractions of a half turn and of the puppet's reach) in its fields, then its
		/// OnEnable.</summary>
		public static Pose Pose(string name, float head, float stretch, float torso, float armLeft, float armRight, float legLeft, float legRight,
			float lookAngle, float lookDistance) {
			var pose = new Pose {
				name = name,
				Head = new PoseBodyParameter { Amount = head },
				Stretch = new PoseBodyParameter { Amount = stretch },
				Torso = new PoseBodyParameter { Amount = torso },
				ArmLeft = new PoseBodyParameter { Amount = armLeft },
				ArmRight = new PoseBodyParameter { Amount = armRight },
				LegLeft = new PoseBodyParameter { Amount = legLeft },
				LegRight = new PoseBodyParameter { Amount = legRight },
				LookOffset = new PoseLookOffset { Angle = lookAngle, Distance = lookDistance }
			};
			Player.SendMessage(pose, "OnEnable");
			return pose;
		}
	}
}
