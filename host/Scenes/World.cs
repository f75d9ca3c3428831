// World: the hub where the chosen baby crawls about. The babies (mesh animations, not puppets) sit on a floor
// that wraps around every 113.6 m, with parallax hills and drifting clouds; along it an activity trigger with its
// hint for each activity, a sleeping area, the props and music regions; the camera holds the Home button and the
// finger hint.
using System.Collections.Generic;
using System.Linq;
using Babies.World;
using BabyPuppet;
using MelvoRo;
using SagoApp;
using SagoAudio;
using SagoNavigation;
using SagoTouch;
using TalveLio;
using UnityEngine;
using UnityEngine.Events;
using Track = Babies.World.WorldMusic.MusicTrackId;

namespace Host {
	public static partial class Scenes {
		// Each activity's trigger, by scene name and x along the world.
		static readonly (string Scene, float X)[] s_Activities = {
			("Bath", 7.5f), ("Diaper", 26f), ("Dress", 34f), ("Food", 42f), ("Drink", 50f), ("Dance", 64f), ("Play", 76f), ("Swing", 88f), ("Birthday", 100f)
		};

		// The babies' animations, each with a left and a right one when its name has {0}; the loops first.
		static readonly string[] s_BabyLoops = { "Sitting", "Standing", "Crawling{0}", "FastCrawling{0}", "Drop{0}", "PickedUp{0}", "Sleep{0}" };
		static readonly string[] s_BabyClips = {
			"Happy", "DropShakeOff", "Crawling{0}ToSitting", "Crawling{0}ToPickup", "Drop{0}HitFloor", "SittingToCrawling{0}",
			"SittingToPickup{0}", "SleepToCrawling{0}", "SittingToSleep{0}", "Sleep{0}ToSitting", "SleepToPickup{0}"
		};

		static void World() {
			Services();
			GameObject root = Build.Object("World");
			Build.Add<WorldSceneController>(root);
			// The world's height in view; at y 0 the floor (-2.6) is near the bottom.
			Camera camera = Build.Camera(root.transform, 3.2f);
			Build.Add<CameraController>(camera.gameObject);
			GameObject home = Build.Quad(Build.Object("Home Button", camera.transform, new Vector3(-3.8f, 2.6f, 10f)), 0.8f, 0.8f);
			Build.Add<HomeButton>(home);
			home.GetComponent<TouchArea>().Priority = 100;
			FingerHint(camera.transform);

			Transform world = Build.Add<WrapController>(Build.Object("Wrap Controller", root.transform)).transform;
			Baby(world, BabyName.Robin, 5.5f);
			Baby(world, BabyName.Harvey, 9f);
			Transform hills = Build.Add<ParallaxLayer>(Build.Object("Hills", world, new Vector3(0f, 0f, 5f)), l => Build.Set(l, ("m_MoveFactor", 0.5f))).transform;
			for (int i = 0; i < 5; i++) Build.Quad(Prop(hills, "Hill", new Vector3(i * 22.7f, -1f, 0f)), 12f, 3f);
			Transform clouds = Build.Add<CloudManager>(Build.Object("Clouds", world, new Vector3(0f, 0f, 8f)), l => Build.Set(l, ("m_MoveFactor", 0.75f))).transform;
			for (int i = 0; i < 4; i++) Build.Quad(Prop(clouds, "Cloud", new Vector3(10f + i * 30f, 2.4f, 0f)), 3f, 1f);
			foreach (var (scene, x) in s_Activities) Trigger(world, scene, x);
			Props(world);

			// The home theme wraps around the world's seam (its left edge lies right of its right edge).
			MusicRegion(root.transform, "Home Music", 104f, 12f, new WorldMusic.MusicTrackSetting(Track.Main, 1f));
			MusicRegion(root.transform, "Garden Music", 16f, 56f, new WorldMusic.MusicTrackSetting(Track.Outdoor, 1f));
			MusicRegion(root.transform, "Disco Music", 60f, 68f, new WorldMusic.MusicTrackSetting(Track.Dance, 1f));
		}

		// A baby on the floor: its animations (one shown at a time, each with a collider the size of its art), the
		// carry diaper that stretches from its anchor toward the finger, the point the finger holds, and its shadow.
		static void Baby(Transform parent, BabyName baby, float x) {
			GameObject go = Build.Object(baby.ToString(), parent, new Vector3(x, -2.6f, 0f));
			GameObject mux = Build.Object("Animations", go.transform);
			foreach (string name in s_BabyLoops.Concat(s_BabyClips))
				foreach (string side in name.Contains("{0}") ? new[] { "Left", "Right" } : new[] { "" }) {
					MeshAnimator animator = Build.Animator(mux.transform, string.Format(name, side), 1.2f, 1.2f, 8, s_BabyLoops.Contains(name) ? 12 : 24, s_BabyLoops.Contains(name), false);
					animator.transform.localPosition = new Vector3(0f, 0.6f, 0f);
					Build.Add<BoxCollider2D>(animator.gameObject, c => c.size = new Vector2(1.2f, 1.2f));
				}
			Build.Add<MeshAnimatorMultiplexer>(mux);
			// The sitting loop's voice, the next one each time it starts; off screen it fades with the distance.
			Build.Add<WorldBabyAudio>(mux.transform.Find("Sitting").gameObject, a => a.Audio = new List<AudioAnimation> { Score(baby + " Coo", new[] { baby + " Coo" }), Score(baby + " Babble", new[] { baby + " Babble" }) });
			GameObject diaper = Build.Object("Carry Diaper", go.transform, new Vector3(0f, 0.9f, 0f));
			Build.Quad(Build.Object("Strap", diaper.transform, new Vector3(0f, 0.5f, 0f)), 0.2f, 1f);
			GameObject offset = Build.Object("Carry Offset", go.transform, new Vector3(0f, 1.4f, 0f));
			Build.Add<BlobShadow>(Build.Quad(Build.Object("Shadow", go.transform, new Vector3(0f, 0f, 0.1f)), 1f, 0.3f));
			Build.Add<Wrap>(go);
			Build.Add<WorldBaby>(go, b => {
				Build.Set(b, ("m_BabyName", baby), ("m_CarryDiaperObject", diaper), ("m_CarryOffset", offset));
			});
		}

		// An activity: the trigger (tapped on its art, or a baby dropped above it) and its hint above, which shows
		// when the hero is near.
		static void Trigger(Transform parent, string scene, float x) {
			GameObject group = Prop(parent, scene, new Vector3(x, 0f, 0f));
			GameObject trigger = Build.Quad(Build.Object(scene + " Trigger", group.transform, new Vector3(0f, -1.2f, 0f)), 1.6f, 1.6f);
			Build.Add<BoxCollider2D>(trigger, c => c.size = new Vector2(1.6f, 1.6f));
			BoxCollider2D drop = Build.Add<BoxCollider2D>(Build.Object("Drop Area", trigger.transform, new Vector3(0f, 0.2f, 0f)), c => c.size = new Vector2(2f, 3.6f));
			var reference = ScriptableObject.CreateInstance<SceneReference>();
			reference.name = reference.LevelName = scene;
			Build.Add<ActivityTrigger>(trigger, t => {
				Build.Set(t, ("m_ActivityScene", reference), ("m_DropCollider", drop));
				// The activity keeps some music going while the World is away.
				Build.Set(t, ("m_MusicSettings", new List<WorldMusic.MusicTrackSetting> { new WorldMusic.MusicTrackSetting(scene == "Dance" ? Track.Dance : Track.Main, 0.6f) }));
				if (scene == "Bath" || scene == "Diaper") Build.Set(t, ("m_AnimationSequences", Sequences(trigger.transform, scene)));
			});
			GameObject hint = Build.Quad(Build.Object(scene + " Hint", group.transform, new Vector3(0f, 0.6f, 0f)), 0.8f, 0.8f);
			Build.Add<AudioSet>(hint, s => Build.Sound(s, "Hint", scene + " Hint"));
			Build.Add<ActivityHint>(hint);
		}

		// A trigger's animations: an idle that, after its time, turns (the next-sequence clip) to a second idle that
		// waits for the hint, then turns back; a tap plays the selected loop from frame 4 of the first idle (or 0 of
		// the second).
		static ActivityTrigger.AnimationSequence[] Sequences(Transform trigger, string scene) {
			Transform mux = Build.Object(scene + " Animations", trigger).transform;
			MeshAnimator idle = Build.Animator(mux, scene + " Idle", 1.6f, 1.6f, 8, 12, true, false), waiting = Build.Animator(mux, scene + " Waiting", 1.6f, 1.6f, 8, 12, true, false);
			MeshAnimator turn = Build.Animator(mux, scene + " Turn", 1.6f, 1.6f, 6, 12, false, false), selected = Build.Animator(mux, scene + " Selected", 1.6f, 1.6f, 8, 12, true, false);
			Build.Add<MeshAnimatorMultiplexer>(mux.gameObject);
			return new[] {
				new ActivityTrigger.AnimationSequence { IdleAnimator = idle, IdleExitFrames = new List<int> { 4 }, NextSequenceAnimator = turn, SelectedAnimator = selected },
				new ActivityTrigger.AnimationSequence { IdleAnimator = waiting, IdleExitMode = ActivityTrigger.AnimationSequenceMode.Hint, NextSequenceAnimator = turn, SelectedAnimator = selected }
			};
		}

		static void Props(Transform world) {
			// A ladle hanging low enough for a crawling baby to bump.
			GameObject ladle = Prop(world, "Ladle", new Vector3(2f, 0f, 0f));
			GameObject art = Build.Quad(Build.Object("Ladle Art", ladle.transform, new Vector3(0f, -0.9f, 0f)), 0.3f, 1.8f);
			Build.Add<BoxCollider2D>(art, c => { c.size = new Vector2(0.3f, 1.8f); c.isTrigger = true; });
			Build.Add<Rigidbody2D>(ladle, r => r.isKinematic = true);
			Build.Add<AudioSet>(ladle, s => Build.Sound(s, "Utensil Sound", "Ladle Clank"));
			Build.Add<Utensil>(ladle);

			// A gate on the floor that toggles its flower when a baby comes through, at most every 2 s.
			Flower gateFlower = Flower(world, "Gate Flower", new Vector3(3.5f, -1.2f, 0f));
			Build.Add<SimpleSensor>(Prop(world, "Gate", new Vector3(3.5f, -2f, 0f)), s => {
				Build.Set(s, ("m_MinTimeInterval", 2f), ("m_Events", new[] { Event(gateFlower.Toggle) }));
			});

			// A watering can whose taps bloom and wilt the flower in turn.
			Flower flower = Flower(world, "Flower", new Vector3(13f, -2.2f, 0f));
			GameObject can = Build.Quad(Prop(world, "Watering Can", new Vector3(11.8f, -0.6f, 0f)), 0.8f, 0.8f);
			Build.Add<BoxCollider2D>(can, c => c.size = new Vector2(0.8f, 0.8f));
			Build.Add<SimpleTouchable>(can, t => Build.Set(t, ("m_TouchEvents", new[] { Event(flower.Activate), Event(flower.Deactivate) })));

			// Two beds (local x -1 and 1, 1.5 m wide) between the edges.
			GameObject area = Prop(world, "Sleeping Area", new Vector3(15.5f, -2.6f, 0f));
			GameObject left = Build.Object("Left Edge", area.transform, new Vector3(-2.5f, 0f, 0f)), right = Build.Object("Right Edge", area.transform, new Vector3(2.5f, 0f, 0f));
			Build.Add<SleepingArea>(area, a => {
				Build.Set(a, ("m_LeftEdgeObject", left), ("m_RightEdgeObject", right), ("m_SleepingSpots", new List<SleepingArea.SleepingSpot> { Spot(-1f, 1.5f), Spot(1f, 1.5f) }));
			});

			GameObject ball = Build.Quad(Prop(world, "Mirrorball", new Vector3(14f, 2f, 0f)), 1.1f, 1.1f);
			Build.Add<Mirrorball>(ball, m => Build.Set(m, ("m_ShinyPrefab", Resources.Load<GameObject>("World/Shiny"))));

			// A painting loaded from its resource while in view; the placeholder shows otherwise.
			GameObject gallery = Prop(world, "Gallery", new Vector3(16f, 0.5f, 0f));
			GameObject placeholder = Build.Quad(Build.Object("Gallery Placeholder", gallery.transform), 2f, 1.5f);
			var painting = ScriptableObject.CreateInstance<ResourceReference>();
			painting.ResourcePath = "World/Painting";
			Build.Add<LoadOnDemand>(Build.Quad(Build.Object("Gallery Marker", gallery.transform), 2f, 1.5f), l => {
				Build.Set(l, ("m_Placeholder", placeholder), ("m_ResourcePrefab", painting));
			});

			foreach (BabyName baby in System.Enum.GetValues(typeof(BabyName))) {
				GameObject frame = Prop(world, baby + " Frame", new Vector3(21.5f + 1.5f * (int)baby, 0.5f, 0f));
				GameObject defaultPicture = Build.Quad(Build.Object(baby + " Default Picture", frame.transform), 1f, 1.2f);
				GameObject photo = Build.Quad(Build.Object(baby + " Photo", frame.transform), 1f, 1.2f);
				Build.Add<BabyPhoto>(frame, p => {
					Build.Set(p, ("m_BabyName", baby), ("m_DefaultObject", defaultPicture), ("m_PhotoObject", photo));
				});
			}
		}

		// An object placed along the world, displayed at its copy nearest the camera.
		static GameObject Prop(Transform parent, string name, Vector3 position) {
			GameObject go = Build.Object(name, parent, position);
			Build.Add<Wrap>(go);
			return go;
		}

		static Flower Flower(Transform parent, string name, Vector3 position) {
			GameObject go = Prop(parent, name, position);
			Transform visuals = Build.Quad(Build.Object(name + " Bloom", go.transform), 0.6f, 0.8f).transform;
			return Build.Add<Flower>(go, f => Build.Set(f, ("m_Visuals", visuals)));
		}

		static SleepingArea.SleepingSpot Spot(float center, float width) {
			var spot = new SleepingArea.SleepingSpot();
			Build.Set(spot, ("m_Center", center), ("m_Width", width));
			return spot;
		}

		// A scene's event with one persistent call.
		static UnityEvent Event(UnityAction call) {
			var e = new UnityEvent();
			e.AddListener(call);
			return e;
		}

		// A hand that fades in on screen when the player has not touched for a while.
		static void FingerHint(Transform camera) {
			var material = new Material(Shader.Find("Finger Hint"));
			GameObject hint = Build.Object("Finger Hint", camera, new Vector3(0f, -1f, 10f));
			Build.Quad(Build.Object("Finger", hint.transform), 0.8f, 1f).GetComponent<MeshRenderer>().sharedMaterial = material;
			Build.Add<MovementHintController>(hint, h => Build.Set(h, ("m_Material", material)));
		}

		static void MusicRegion(Transform parent, string name, float left, float right, params WorldMusic.MusicTrackSetting[] settings) {
			GameObject go = Build.Object(name, parent);
			Transform l = Build.Object("Left Edge", go.transform, new Vector3(left, 0f, 0f)).transform, r = Build.Object("Right Edge", go.transform, new Vector3(right, 0f, 0f)).transform;
			Build.Add<WorldMusicRegion>(go, m => {
				Build.Set(m, ("m_LeftEdge", l), ("m_RightEdge", r), ("m_MusicSettings", settings.ToList()));
			});
		}

		// The "World/Music" prefab: the three looping tracks.
		static Object Music() {
			GameObject go = Build.Object("Music");
			Build.Add<WorldMusic>(go, m => Build.Set(m, ("m_MusicTracks", new List<WorldMusic.MusicTrackMapping> {
				new WorldMusic.MusicTrackMapping { TrackId = Track.Main, AudioClip = Build.Clip("World Main Theme", 60f) },
				new WorldMusic.MusicTrackMapping { TrackId = Track.Outdoor, AudioClip = Build.Clip("World Outdoor Theme", 60f) },
				new WorldMusic.MusicTrackMapping { TrackId = Track.Dance, AudioClip = Build.Clip("World Dance Theme", 60f) },
			})));
			return go;
		}

		// The mirrorball's reflection: a spot of light thrown on the wall.
		static Object Shiny() {
			GameObject go = Build.Object("Shiny");
			Transform visuals = Build.Quad(Build.Object("Visuals", go.transform), 0.3f, 0.3f).transform;
			Build.Add<MirrorballProjection>(go, p => Build.Set(p, ("m_Visuals", visuals)));
			return go;
		}

		static Object Painting() { return Build.Quad(Build.Object("Painting"), 2f, 1.5f); }
	}
}
