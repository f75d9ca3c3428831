// Bath: the baby sits in the tub. The sponge lathers its head, the hose rinses it, a toy floats in the water; an item
// pushed out of view comes back. The sponge, the stream's drops and the lather on the babies' heads share the Water
// layer, the only layer the lather is looked for on.
using Babies.Bath;
using BabyPuppet;
using SagoAudio;
using SagoTouch;
using UnityEngine;

namespace Host {
	public static partial class Scenes {
		const int WaterLayer = 4;
		const float Surface = -1.5f; // the water's height
		// Items fall and float by these (per frame): resting, an item's bottom is Gravity (1 - Resistance) / Buoyancy under
		// the surface.
		const float ItemGravity = 0.005f, Buoyancy = 0.02f, Resistance = 0.1f, Afloat = Surface - 0.225f;

		static void Bath() {
			Services();
			GameObject root = Build.Object("Bath");
			Build.Camera(root.transform);
			const BabyName shown = BabyName.Robin;
			Choosers(root.transform, new Vector3(0f, -2.4f, 0f), ("OnGrabItem", typeof(FollowFaceBehaviour)), ("OnSplashItem", typeof(FollowFaceBehaviour)),
				("OnWash", typeof(AvoidFaceBehaviour)), ("OnWashEnd", typeof(FollowFaceBehaviour)), ("OnPoke", typeof(ForwardFaceBehaviour)));
			Build.Add<BathBehaviourController>(root, b => { b.MinExpressionDuration = 0.5f; b.WinceDuration = 1f; b.TimeUntilBored = 3f; });
			Build.Add<BathSceneController>(root, c => c.ActiveBabyForTesting = shown);
			// Lather on each baby's head, over its art.
			foreach (Head head in root.GetComponentsInChildren<Head>(true)) {
				GameObject lather = Build.Object("Lather", head.transform, new Vector3(0f, 0.7f, -0.02f));
				lather.layer = WaterLayer;
				Build.Add<CircleCollider2D>(lather, c => c.radius = 0.7f);
				GameObject foam = Build.Quad(Build.Object("Foam", lather.transform), 1.2f, 1.2f);
				Build.Add<LatherPatch>(lather, l => { l.Foam = foam.GetComponent<Renderer>(); l.BubblesPerRinse = 1; });
			}

			GameObject tub = Build.Quad(Build.Object("Tub", root.transform, new Vector3(0f, Surface, 0f)), 10.24f, 0.1f);
			Build.Add<Tub>(tub, t => { t.SplashBubbles = 3; t.SplashVelocityTransfer = 0.5f; });
			TubBubbleController bubbles = Pooled<TubBubbleController, TubBubblePool, TubBubble>(tub.transform, "Bubbles", "Bubble", 0.3f, b => {
				b.Scale = 1f;
				b.ScaleResponse = 0.2f;
				b.Drag = 0.05f;
				b.Rise = 0.001f;
				b.Duration = 2f;
			});

			BathItem(Build.Object("Sponge", root.transform, new Vector3(3f, Afloat + 0.3f, -1f)), WaterLayer, 1f, 0.6f, (BathSponge s) => {
				s.BubbleSpacing = 0.3f;
				s.BubbleScale = 1f;
				s.BubbleVelocityTransfer = 0.2f;
			});
			GameObject toys = Build.Object("Toys", root.transform, new Vector3(-3f, Afloat + 0.4f, -1f));
			Build.Add<BathToyStash>(toys);
			foreach (string toy in new[] { "Duck", "Boat" }) BathItem<BathToy>(Build.Object(toy, toys.transform), 0, 0.8f, 0.8f);

			// The hose hangs from its anchor at the top; the stream, spray and splash come from its nozzle.
			Transform hose = Build.Object("Hose", root.transform).transform;
			HoseAnchor anchor = Build.Add<HoseAnchor>(Build.Object("Hose Anchor", hose, new Vector3(2.5f, 3.6f, -1f)), a => {
				a.Damping = 0.05f;
				a.Strength = 0.01f;
				a.RestingLength = 0.8f;
			});
			GameObject end = Build.Object("Nozzle", hose, new Vector3(2.5f, 2.6f, -1f));
			GameObject rope = Build.Object("Rope", hose);
			Build.Add<LineRenderer>(rope, l => l.SetWidth(0.1f, 0.1f));
			RopeDrawer drawer = Build.Add<RopeDrawer>(rope, r => { r.From = anchor.transform; r.To = end.transform; r.Segments = 8; r.Length = 1.5f; });
			HoseNozzle nozzle = BathItem(end, 0, 0.4f, 0.8f, (HoseNozzle n) => { n.Gravity = 0.002f; n.Anchor = anchor; n.Rope = drawer; });
			HoseSplashController splash = Pooled<HoseSplashController, HoseSplashParticlePool, HoseSplashParticle>(hose, "Splash", "Splash Drop", 0.3f, p => {
				p.Scale = 1f;
				p.Floor = -5f;
			});
			splash.SpreadX = splash.SpreadY = 0.1f;
			HoseSprayController spray = Pooled<HoseSprayController, HoseSprayParticlePool, HoseSprayParticle>(hose, "Spray", "Spray Drop", 0.05f, p => {
				p.Scale = 1f;
				p.Gravity = 0.003f;
				p.Floor = Surface;
				p.StartSpeed = 0.04f;
			});
			spray.Nozzle = nozzle;
			spray.TriggerResponse = 0.1f;
			spray.TriggerThreshold = 0.5f;
			spray.FramesBetweenParticles = 2;
			spray.SpreadAngle = 15f;
			spray.SpreadDistance = 0.1f;
			HoseStreamController stream = Pooled<HoseStreamController, HoseStreamParticlePool, HoseStreamParticle>(hose, "Stream", "Drop", 0.1f, p => {
				p.gameObject.layer = WaterLayer;
				p.Scale = 1f;
				p.ScaleDeviation = 0.2f;
				p.GrowthRate = 1.01f;
				p.StartSpeed = 0.05f;
				p.Gravity = 0.005f;
				p.Floor = Surface;
			});
			stream.Nozzle = nozzle;
			stream.SplashController = splash;
			stream.SprayController = spray;
			stream.BubbleController = bubbles;
			stream.FramesBetweenParticles = 2;
			stream.SecondsBetweenBubbles = 0.3f;
			stream.BubbleProbability = 0.5f;
			// The collider the stream hits follows the head of the baby the scene shows.
			GameObject headCollider = Build.Object("Head Collider", hose);
			Build.Add<CircleCollider2D>(headCollider, c => { c.radius = 0.7f; c.offset = new Vector2(0f, 0.7f); });
			Build.Add<HeadColliderOverlay>(headCollider, o => o.BodyPart = root.transform.Find(shown + " Chooser/" + shown).GetComponentInChildren<Head>());

			GameObject sound = Build.Object("Sound", root.transform);
			Build.Add<BathSoundController>(sound);
			Build.Add<AudioSet>(sound, s => {
				foreach (string name in new[] { "Pick Up Sponge", "Pick Up Toy", "Drop Toy", "Toy Emerge" }) Build.Sound(s, name);
				foreach (string name in new[] { "Scrub", "Hose Spray" }) {
					Build.Sound(s, name);
					s.Entries[s.Entries.Count - 1].Loop = true;
				}
			});
		}

		// An item of the bath: blank art of a size, grabbed through its touch area (above the babies' handles), with
		// its bottom marker; it falls, floats and follows the finger by the scene's numbers.
		static T BathItem<T>(GameObject go, int layer, float width, float height, System.Action<T> set = null) where T : BathItem {
			go.layer = layer;
			Build.Quad(go, width, height);
			Build.Add<TouchArea>(go, t => t.Priority = 20);
			Build.Add<BathItemBottomMarker>(Build.Object("Bottom", go.transform, new Vector3(0f, -height / 2f, 0f)));
			return Build.Add<T>(go, i => {
				i.DragResponse = 0.3f;
				i.Gravity = ItemGravity;
				i.Buoyancy = Buoyancy;
				i.Resistance = Resistance;
				set?.Invoke(i);
			});
		}

		// A controller with its pool on a child, holding the template element: a blank quad of a size.
		static C Pooled<C, P, E>(Transform parent, string name, string element, float size, System.Action<E> set) where C : Component where P : Component where E : Component {
			GameObject go = Build.Object(name, parent);
			GameObject pool = Build.Object("Pool", go.transform);
			Build.Add<P>(pool);
			Build.Add<E>(Build.Quad(Build.Object(element, pool.transform), size, size), set);
			return Build.Add<C>(go);
		}
	}
}
