/*
 * Drives the Birthday scene with scripted touches and direct calls, and checks how gifts arrive,
 * are grabbed, thrown, handed to the baby, opened and replaced. It also checks how the baby's
 * face, body, target, hats and dance poses follow. Timing is read from Player.Output, whose lines
 * begin with the game time at which they were logged. The helpers turn a logged landing into a
 * time and wait until a given game time. Gifts are compared by name with "(Clone)" removed, since
 * each gift in play is a copy.
 */
using System.Linq;
using Babies.Birthday;
using Babies.Dance;
using BabyPuppet;
using Host;
using SagoAudio;
using SagoTouch;
using UnityEngine;
using Xunit;

namespace Tests {
	// Birthday, started directly, shows Robin, sitting at (-2.5, -1.5), screen (262, 234). Screen (512, 384) is world
	// (0, 0), 100 px a unit. New gifts drop from (0, 4.5) onto the table top, y -1.5, which ends at x 1.5; "Box" as a
	// script point is the box of the gift in play.
	public class BirthdayTests {
		static Puppet Robin { get { return Play.Get<Puppet>("Robin"); } }
		static PoseAdapter Adapter { get { return Play.Get<PoseAdapter>("Open Gift Animator"); } }
		static BirthdaySceneController Controller { get { return Play.Get<BirthdaySceneController>("Birthday"); } }

		static Gift Gift { get { return Play.Active<Gift>().SingleOrDefault(); } }

		// Runs until that game time.
		static void Until(float time) {
			// time minus Time.time is the wait still needed; the invariant culture makes sure the
			// script always gets a "." decimal point, and a time already past gives a negative
			// wait.
			Play.Then("wait " + (time - Time.time).ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		// When the given gift landed by the baby.
		static float Land {
			// Single throws unless exactly one logged line ends with "sound Land"; the first
			// space-separated field of that line is the time it was logged.
			get { return float.Parse(Player.Output.ToString().Split('\n').Single(l => l.EndsWith("sound Land")).Trim().Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture); }
		}

		static string Name(Object o) { return o.name.Replace("(Clone)", ""); }

		// Holds the landed gift by the baby until it slows down, then lets go.
		const string Give = "wait 1.2\ndown Box\nmove 300 280\nwait 0.5\nup";

		[Fact]
		public void ANewGiftDropsOntoTheTableWrappedInABoxAndTheBabyLooksAtIt() {
			var events = Play.Run("Birthday", "wait 0.1");
			Gift gift = Gift;
			Giftbox box = gift.GetComponentInChildren<Giftbox>();
			Assert.NotNull(box);
			Assert.False(gift.transform.Find("Contents").gameObject.activeSelf);
			Assert.Equal("OnNewGift", Robin.FaceBehaviour.name);
			Assert.Same(gift.Transform, Robin.Target);
			// One more second lets the first gift finish its drop from (0, 4.5): it rests on the
			// table at (0, -1.5), and its arrival sound has played once.
			Play.Then("wait 1");
			Assert.Single(Player.Output.ToString().Split('\n'), l => l.EndsWith("sound New Gift"));
			Assert.Equal(new Vector2(0f, -1.5f), gift.Position);
			Assert.Same(gift, Gift);
		}

		[Fact]
		public void EachNewGiftComesFromTheOtherCategoryAndInAnotherBoxThanTheLast() {
			Play.Run("Birthday", "wait 0.1");
			string[] toys = { "Teddy", "Blocks" };
			// Prepend puts the gift already in play first, so the seven gifts are checked in the
			// order they came: alternately in and out of the Teddy/Blocks set, and never in a box
			// with the same name as the one before.
			Gift[] gifts = Enumerable.Range(0, 6).Select(i => Controller.GiftController.SpawnGift()).Prepend(Gift).ToArray();
			for (int i = 1; i < gifts.Length; i++) {
				Assert.NotEqual(toys.Contains(Name(gifts[i - 1])), toys.Contains(Name(gifts[i])));
				Assert.NotEqual(Name(gifts[i - 1].GetComponentInChildren<Giftbox>()), Name(gifts[i].GetComponentInChildren<Giftbox>()));
			}
			// One box made for each gift, beside the two in the box list.
			Assert.Equal(2 + gifts.Length, Player.LiveObjects().Count(g => g.GetComponent<Giftbox>()));
		}

		[Fact]
		public void WithOneGiftAndOneBoxTheSameComeBackAndTheControllerSaysSo() {
			Play.Run("Birthday", "wait 0.1");
			// A controller is built here with one gift in its only gift list and one box in its
			// only box list, so it has nothing else to pick.
			GameObject go = Build.Object("Lone Gifts");
			Build.Add<AudioSet>(go, a => Build.Sound(a, "New Gift"));
			GameObject gift = Build.Object("Gift", Build.Add<GiftList>(Build.Object("Only", go.transform)).transform);
			Build.Quad(gift, 1f, 1f);
			Build.Add<TouchArea>(gift);
			Build.Add<Gift>(gift);
			GameObject box = Build.Object("Box", Build.Add<BoxList>(Build.Object("Boxes", go.transform)).transform);
			Build.Animator(box.transform, "Particles", 1f, 1f, 1, 12, false, false);
			Build.Add<Giftbox>(Build.Quad(box, 1f, 1f));
			var controller = Build.Add<GiftController>(go);
			// A short wait lets the scene step with the new objects in it before SpawnGift is
			// called directly.
			Play.Then("wait 0.05");
			Assert.Equal("Gift(Clone)", controller.SpawnGift().name);
			string[] logged = Player.Output.ToString().Split('\n');
			Assert.DoesNotContain(logged, l => l.Contains("Can not get"));
			// The second call can only pick the same category and gift again; it still returns a
			// gift, and it logs both complaints, which the first call did not.
			Assert.Equal("Gift(Clone)", controller.SpawnGift().name);
			logged = Player.Output.ToString().Split('\n');
			Assert.Contains(logged, l => l.EndsWith("Can not get a new Gift category! Is there only one?"));
			Assert.Contains(logged, l => l.EndsWith("Is there only one gift for this category?"));
		}

		[Fact]
		public void AGrabbedGiftFollowsTheFingerAndLetGoFallsOntoTheTableWithASpringySquash() {
			// Screen (560, 300) is world (0.48, -0.84); the finger goes down on the box at 1.2 s,
			// after the gift has landed, and holds there for 0.5 s.
			Play.Run("Birthday", "wait 1.2\ndown Box\nmove 560 300\nwait 0.5");
			Gift gift = Gift;
			Assert.True(gift.IsGrabbed);
			// Held just under its middle, where the finger went down.
			Assert.Equal(0.48f, gift.Position.x, 1);
			// The gift's position sits 0.08 above the finger.
			Assert.Equal(-0.84f + 0.08f, gift.Position.y, 1);
			Assert.Equal("OnGrabGift", Robin.FaceBehaviour.name);
			Assert.Equal("Reach", Robin.BodyBehaviour.name);
			Assert.Same(gift.Transform, Robin.Target);
			Transform art = gift.GetComponentInChildren<Giftbox>().Renderer.transform;
			Play.Then("up");
			Assert.Equal("Idle", Robin.FaceBehaviour.name);
			// low and high start at the unsquashed height of 1 and track the art's height over the
			// 60 steps after letting go.
			float low = 1f, high = 1f;
			for (int i = 0; i < 60; i++) {
				Player.Step();
				low = Mathf.Min(low, art.localScale.y);
				high = Mathf.Max(high, art.localScale.y);
			}
			// The gift itself lands exactly on the table top, whatever the bounce in its art.
			Assert.Equal(-1.5f, gift.Position.y);
			// It squashes, springs back past its height, and settles.
			Assert.True(low < 0.95f);
			Assert.True(high > 1.01f);
			// Resting, it keeps the squash its weight gives.
			Play.Then("wait 1");
			// The resting height need not be 1; it only has to stay the same to three decimal
			// places over 0.1 s.
			float rest = art.localScale.y;
			Play.Then("wait 0.1");
			Assert.Equal(rest, art.localScale.y, 3);
		}

		[Fact]
		public void AGiftLetGoSlowlyByTheBabyArcsToItLandsAndItsBoxOpensAway() {
			// Give lets go at screen (300, 280), world (-2.12, -1.04), beside Robin at (-2.5,
			// -1.5).
			Play.Run("Birthday", Give);
			Gift gift = Gift;
			Giftbox box = gift.GetComponentInChildren<Giftbox>();
			Assert.False(gift.GetComponent<TouchArea>().enabled);
			// Once the baby has been given it, the gift can no longer be touched, and it starts
			// upward into its arc.
			Assert.True(gift.Velocity.y > 0f);
			Play.Then("wait 1.4");
			// The landing time comes from the log; the box's particles are on 0.55 s after it, and
			// 0.5 s later the box art has shrunk to nothing while the gift is still in play.
			float land = Land;
			Assert.Equal(-2.5f, gift.Position.x, 1);
			Assert.Equal("OnUnwrapGift", Robin.FaceBehaviour.name);
			// The baby looks at a point 2 units below its own position.
			Assert.Equal(Robin.transform.position - 2f * Vector3.up, Robin.Target.position);
			Assert.Equal(1f, Robin.PanicLevel);
			GameObject particles = box.GetComponentInChildren<MelvoRo.MeshAnimator>(true).gameObject;
			Until(land + 0.55f);
			Assert.True(particles.activeSelf);
			Play.Then("wait 0.5");
			Assert.Equal(Vector3.zero, box.Renderer.transform.localScale);
			Assert.Same(gift, Gift);
		}

		[Fact]
		public void AnOpenedGiftIsGoneAndTheBabyDancesItsMovePoseByPoseThenANewGiftComes() {
			Play.Run("Birthday", Give + "\nwait 1.4");
			Until(Land + 1.55f);
			Assert.Null(Gift);
			Assert.Equal("OnOpenGift", Robin.FaceBehaviour.name);
			Assert.Equal("Reach", Robin.BodyBehaviour.name);
			DanceMove move = Play.Get<DanceMove>("Animation");
			// The first target pose is taken at once, then one every 0.4 s: the move goes through
			// poses 0, 1 and 2 and back to 0, while the intensity rises from about 0.88 to 1.
			var poses = new System.Collections.Generic.List<Pose> { Adapter.TargetPose };
			float intensity = Adapter.Intensity;
			Assert.InRange(intensity, 0.87f, 0.89f);
			for (int i = 0; i < 3; i++) {
				Play.Then("wait 0.4");
				poses.Add(Adapter.TargetPose);
			}
			Assert.Equal(new[] { move.Poses[0], move.Poses[1], move.Poses[2], move.Poses[0] }, poses);
			Assert.Equal(1f, Adapter.Intensity);
			Play.Then("wait 0.4");
			// A further 0.4 s ends the dance: no target pose, intensity 0.8 and an idle face; the
			// next gift comes 1.05 s later.
			Assert.Null(Adapter.TargetPose);
			Assert.Equal(0.8f, Adapter.Intensity);
			Assert.Equal("Idle", Robin.FaceBehaviour.name);
			Assert.Null(Gift);
			Play.Then("wait 1.05");
			Assert.NotNull(Gift);
			Assert.Equal("OnNewGift", Robin.FaceBehaviour.name);
		}

		[Fact]
		public void AGiftThrownOutOfViewIsGoneASecondAfterItLeftButNotWhileHeldThenTheBabyLooksAfterItAndANewOneComes() {
			// Screen (1300, 384) is world (7.88, 0), beyond the right edge; held there for 1.5 s,
			// the box is out of view but the gift stays.
			Play.Run("Birthday", "wait 1.2\ndown Box\nmove 1300 384\nwait 1.5");
			Gift gift = Gift;
			Assert.False(gift.GetComponentInChildren<Giftbox>().Renderer.isVisible);
			Play.Then("move 1500 384\nup");
			float left = -1f;
			Vector3 last = Vector3.zero;
			// The gift is already out of view when it is let go, so left is the time of the first
			// check after release; the loop steps until gift tests false, that is, until it is
			// gone.
			while (gift) {
				if (left < 0f && !gift.GetComponentInChildren<Giftbox>().Renderer.isVisible) left = Time.time;
				last = gift.Transform.position;
				Player.Step();
			}
			// To one decimal place, it is gone one second after release.
			Assert.Equal(1f, Time.time - left, 1);
			Assert.Equal("OnDiscardGift", Robin.FaceBehaviour.name);
			Assert.Equal(last, Robin.Target.position);
			Assert.Null(Gift);
			Play.Then("wait 1.05");
			Assert.NotNull(Gift);
			Assert.NotSame(gift, Gift);
		}

		[Fact]
		public void LeftWithAGiftOutOfReachFor5SecondsTheBabyGivesUpInItsPartyHat() {
			// Dragged to world (0.48, -0.84) and let go, the gift is out of the baby's reach; the
			// baby gives up between 4.9 s and 5.1 s later.
			Play.Run("Birthday", "wait 1.2\ndrag Box 560 300 0.5");
			Assert.Equal("Idle", Robin.FaceBehaviour.name);
			Assert.Same(Gift.Transform, Robin.Target);
			Play.Then("wait 4.9");
			Assert.Equal("Idle", Robin.FaceBehaviour.name);
			Play.Then("wait 0.2");
			Assert.Equal("OnCantReachGift", Robin.FaceBehaviour.name);
			Assert.Null(Robin.Target);
			Transform hats = Robin.GetComponentInChildren<HatController>().transform;
			// Among the hat holder's children, exactly one hat is shown.
			Assert.Single(hats.Cast<Transform>(), h => h.gameObject.activeSelf);
		}
	}
}
