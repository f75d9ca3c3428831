// Birthday: wrapped gifts drop onto the table one at a time; handed to the baby, a gift is unwrapped and opened and the
// baby dances; thrown out of view, it is gone. The baby, in a party hat, sits at the left of the table, whose top
// runs from the left edge to its corner right of the centre; past the corner a gift falls out of view.
using Babies.Birthday;
using BabyPuppet;
using SagoAudio;
using SagoTouch;
using UnityEngine;

namespace Host {
	public static partial class Scenes {
		static void Birthday() {
			Services();
			GameObject root = Build.Object("Birthday");
			Build.Camera(root.transform);
			Build.Add<BirthdaySceneController>(root);

			GameObject master = Build.Object("PuppetMaster", root.transform);
			Build.Add<PuppetMaster>(master);
			Choosers(master.transform, new Vector3(-2.5f, -1.5f, 0f), ("Idle", typeof(FollowFaceBehaviour)), ("OnNewGift", typeof(FollowFaceBehaviour)),
				("OnGrabGift", typeof(FollowFaceBehaviour)), ("OnDiscardGift", typeof(FollowFaceBehaviour)), ("OnUnwrapGift", typeof(FollowFaceBehaviour)),
				("OnUnwrapGiftLookUp", typeof(ForwardFaceBehaviour)), ("OnOpenGift", typeof(OpenGiftFaceBehaviour)), ("OnEat", typeof(ForwardFaceBehaviour)),
				("OnBalloonPopScared", typeof(FollowFaceBehaviour)), ("OnBalloonPopHappy", typeof(FollowFaceBehaviour)), ("OnCantReachGift", typeof(ForwardFaceBehaviour)));
			// Each baby's party hats on its head, hidden until the hat controller shows one.
			foreach (Head head in master.GetComponentsInChildren<Head>(true)) {
				GameObject hats = Build.Object("Hats", head.transform, new Vector3(0f, 1.5f, -0.1f));
				Build.Add<HatController>(hats);
				foreach (string name in new[] { "Cone Hat", "Crown" }) Build.Quad(Build.Object(name, hats.transform), 0.6f, 0.6f).SetActive(false);
			}

			// The table's top right corner; the table is in front of the baby and behind the gifts.
			GameObject table = Build.Object("Table", root.transform, new Vector3(1.5f, -1.5f, -0.5f));
			Build.Add<Table>(table);
			Build.Quad(Build.Object("Table Art", table.transform, new Vector3(-3.3f, -1.2f, 0f)), 6.6f, 2.4f);

			// The baby dances an opened gift's move, named after the gift's type.
			GameObject animator = Build.Object("Open Gift Animator", root.transform);
			Build.Add<Babies.Dance.PoseAdapter>(animator, p => p.ClampLook = 0.5f);
			// Added without the editor's Reset: on an OpenGiftAnimator that is the game's own, which needs the puppet.
			animator.AddComponent<OpenGiftAnimator>();
			Move(animator.transform, "Animation", 4, Pose("Arms Up", 0f, 0.6f, 0f, 1f, -1f, 0f, 0f, 0f, 0.6f),
				Pose("Sway Left", 0.3f, 0f, 0.4f, 0.6f, 0.2f, 0.2f, 0f, 0.1f, 0.5f), Pose("Sway Right", -0.3f, 0f, -0.4f, -0.2f, -0.6f, 0f, -0.2f, -0.1f, 0.5f));

			// New gifts appear above the table, out of the baby's reach, and drop onto it: two categories of gifts, the
			// boxes to wrap them in.
			GameObject gifts = Build.Object("Gift Controller", root.transform, new Vector3(0f, 4.5f, -1f));
			Build.Add<GiftController>(gifts);
			Build.Add<AudioSet>(Build.Object("Sound", gifts.transform), s => Build.Sound(s, "New Gift"));
			GiftCategory(gifts.transform, "Toys", "Teddy", "Blocks");
			GiftCategory(gifts.transform, "Music", "Drum", "Horn");
			GameObject boxes = Build.Object("Boxes", gifts.transform);
			Build.Add<BoxList>(boxes);
			foreach (string name in new[] { "Red Box", "Blue Box" }) {
				GameObject box = Build.Object(name, boxes.transform);
				Build.Quad(Build.Object("Box", box.transform), 1f, 1f);
				Build.Animator(box.transform, "Particles", 1.5f, 1.5f, 12, 12, false, true).gameObject.SetActive(false);
				Build.Add<Giftbox>(box);
			}
		}

		// A category of gifts: each its contents (blank art), its sounds, grabbed through its touch area (above the
		// babies' handles).
		static void GiftCategory(Transform parent, string name, params string[] gifts) {
			GameObject list = Build.Object(name, parent);
			Build.Add<GiftList>(list);
			foreach (string gift in gifts) {
				GameObject go = Build.Object(gift, list.transform);
				Build.Quad(Build.Object("Contents", go.transform), 0.8f, 0.8f);
				Build.Add<AudioSet>(Build.Object("Sound", go.transform), s => { Build.Sound(s, "Pickup"); Build.Sound(s, "Land"); });
				Build.Add<TouchArea>(go, t => t.Priority = 20);
				Build.Add<Gift>(go);
			}
		}
	}
}
