/*
 * Drives the Drink scene, where four tentacle arms each hold a bottle, using scripted drags and
 * direct calls on the scene controller and the puppet master. It checks how bottles are handed
 * out, followed, drunk, dropped, thrown and replaced. It also checks how Robin's target, mood,
 * face and body follow each bottle's appeal. A bottle's screen point is read when its script is
 * built, so that script must be written after the bottle is fetched.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Babies.Drink;
using BabyPuppet;
using Host;
using UnityEngine;
using Xunit;

namespace Tests {
	// Drink, started directly, shows Robin. Screen (512, 384) is world (0, 0); the mouth is near (512, 344).
	public class DrinkTests {
		/// <summary>
		/// These are the names of the four arms; Skip(1) leaves the three that come after
		/// UpperLeft.
		/// </summary>
		static readonly string[] Arms = { "UpperLeft", "UpperRight", "LowerLeft", "LowerRight" };

		static Puppet Robin { get { return Play.Get<Puppet>("Robin"); } }
		static PuppetMaster Master { get { return Play.Get<PuppetMaster>("PuppetMaster"); } }
		static Tentacle Arm(string name) { return Play.Get<Tentacle>(name); }

		// The screen point of a bottle, as a script writes it.
		static string At(Bottle bottle) {
			Vector2 p = Script.ScreenPoint(bottle.gameObject);
			// The invariant culture keeps a dot as the decimal mark, as in "232.5 464", so the
			// script always reads two numbers.
			return p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture);
		}

		// Takes the arm's bottle and holds it still by the mouth until it is let go: the baby drinks.
		static Bottle Give(string arm) {
			Bottle bottle = Arm(arm).Bottle;
			// (512, 350) is just under the mouth at 344. The bottle is held there for 1 s, let go,
			// and 0.6 s more pass.
			Play.Then("down " + At(bottle) + "\nmove 512 350\nwait 1\nup\nwait 0.6");
			return bottle;
		}

		/// <summary>
		/// High or above reaches, Low or below avoids, and anything between, such as Neutral,
		/// idles.
		/// </summary>
		static string Body(MoodKey appeal) { return appeal >= MoodKey.High ? "Reach" : appeal <= MoodKey.Low ? "Avoid" : "Idle"; }

		[Fact]
		public void EachArmBringsABottleOfMilk() {
			var events = Play.Run("Drink", "wait 1");
			Assert.Contains(events, e => e.Text == "sound Dennis In");
			// Each arm's trigger line ends the same way after its own name, as in "UpperLeft
			// animator trigger NewBottle".
			Assert.Equal(4, events.Count(e => e.Text.EndsWith("animator trigger NewBottle")));
			var bottles = Arms.Select(a => Arm(a).Bottle).ToArray();
			Assert.All(Arms, a => Assert.True(Arm(a).IsHoldingBottle));
			Assert.All(bottles, b => Assert.Equal(Bottle.BottleState.AttachedToTentacle, b.State));
			// The first bottles are real, each with a milk material of its own in a colour of the palette.
			Assert.All(bottles, b => Assert.True(b.IsDrinkable && b.FillPercent == 1f));
			// These are the seven allowed milk colours. Colours may repeat among the four bottles,
			// but their materials must all differ.
			Color[] palette = { new Color32(255, 250, 239, 255), new Color32(214, 134, 78, 255), new Color32(255, 149, 213, 255), new Color32(231, 123, 164, 255),
				new Color32(162, 182, 77, 255), new Color32(171, 105, 222, 255), new Color32(255, 214, 151, 255) };
			Material[] milks = bottles.Select(b => b.GetComponentInChildren<Milk>().Renderer.sharedMaterial).ToArray();
			Assert.Equal(4, milks.Distinct().Count());
			Assert.All(milks, m => Assert.Contains(m.color, palette));
			Assert.All(bottles, b => Assert.True(Vector3.Distance(b.Tentacle.AttachPoint, b.transform.position) < 0.001f));
		}

		[Fact]
		public void AfterAToyTheNextBottlesAreRealButNowAndThenAToyComes() {
			Play.Run("Drink", "wait 0.1");
			var scene = Play.Get<DrinkSceneController>("Drink");
			var names = new List<string>();
			// There are thirty spawns, each set inactive at once, and at least one of them must be
			// a toy.
			for (int i = 0; i < 30; i++) {
				GameObject spawned = scene.SpawnBottle();
				spawned.SetActive(false);
				names.Add(spawned.name);
			}
			int toy = names.IndexOf("Toy(Clone)");
			Assert.True(toy >= 0);
			for (int i = toy; i < names.Count; i++)
				if (names[i] == "Toy(Clone)") Assert.All(names.Skip(i + 1).Take(scene.MinRealBottlesBeforeNon + 1), n => Assert.Equal("Bottle(Clone)", n));
		}

		[Fact]
		public void ATakenBottleFollowsTheFingerTheArmStretchesAfterItAndTheBabyReactsByItsAppeal() {
			Play.Run("Drink", "wait 1");
			Tentacle arm = Arm("UpperLeft");
			Bottle bottle = arm.Bottle;
			Vector3 rest = arm.StartPoint;
			// The bottle is dragged to (232, 464), which is world (-2.8, 0.8), and the arm's start
			// point follows it by 0.3 to 0.875.
			var events = Play.Then("down " + At(bottle) + "\nmove 232 464\nwait 0.3");
			Assert.Contains(events, e => e.Text == "sound Grab Bottle");
			Assert.Equal(Bottle.BottleState.Dragging, bottle.State);
			Assert.True(arm.IsFollowingBottle);
			Assert.InRange(Vector2.Distance(arm.StartPoint, rest), 0.3f, 0.875f);
			Assert.Same(bottle.transform, Robin.Target);
			Assert.Equal(bottle.Appeal, Robin.Mood);
			Assert.Equal(Body(bottle.Appeal), Robin.BodyBehaviour.name);
			// Past 0.875 the arm lets go and springs back to where it was.
			Play.Then("move 700 300\nwait 0.5");
			Assert.False(arm.IsFollowingBottle);
			// (700, 300) is world (1.88, -0.84), and the bottle stays with the finger there.
			Assert.InRange(Vector2.Distance(bottle.transform.position, new Vector2(1.88f, -0.84f)), 0f, 0.1f);
			Play.Then("up\nwait 1.6");
			// 1.6 s after the release, the start point is back within 0.005 of where it rested.
			Assert.Equal(0f, Vector2.Distance(arm.StartPoint, rest), 2);
			// Each of the other arms' bottles, taken and put back, by its own appeal.
			foreach (string other in Arms.Skip(1)) {
				Bottle b = Arm(other).Bottle;
				Play.Then("down " + At(b) + "\nwait 0.2");
				Assert.Same(b.transform, Robin.Target);
				Assert.Equal(b.Appeal, Robin.Mood);
				Assert.Equal(Body(b.Appeal), Robin.BodyBehaviour.name);
				Play.Then("up\nwait 0.6");
			}
		}

		[Fact]
		public void ABottleHeldStillByTheMouthIsDrunkThenDropped() {
			Play.Run("Drink", "wait 1");
			Bottle bottle = Give("UpperLeft");
			Assert.Equal(Bottle.BottleState.Drinking, bottle.State);
			Assert.True(Master.IsDrinking);
			Assert.Equal("OnDrink", Robin.FaceBehaviour.name);
			Assert.Same(Master.DrinkFocus, Robin.Target);
			// OnGiveBottle was on for the whole 1 s hold by the mouth.
			Assert.True(Robin.FaceBehaviourController.GetBehaviour("OnGiveBottle").TimeEnabled > 1f);
			// Starting to drink is not the end of the drink.
			Assert.Equal(0f, Robin.FaceBehaviourController.GetBehaviour("OnDrinkEndByBaby").TimeEnabled);
			Assert.Equal(0f, Robin.FaceBehaviourController.GetBehaviour("OnDrinkEndByEmpty").TimeEnabled);
			Assert.True(bottle.FillPercent < 1f);
			// The drink lasts Time and takes Amount, both looked up by appeal. An Amount of 0.7
			// leaves 0.3; 0.99 leaves 0.01, which is under 0.02, so 0 is expected.
			PuppetMaster.DrinkAppealData drink = Master.DrinkAmounts[bottle.Appeal];
			Play.Then("wait " + drink.Time.ToString(CultureInfo.InvariantCulture));
			Assert.Equal(Bottle.BottleState.Dynamic, bottle.State);
			Assert.False(Master.IsDrinking);
			float left = Mathf.Max(0f, 1f - drink.Amount);
			Assert.Equal(left < 0.02f ? 0f : left, bottle.FillPercent, 1);
			Assert.Equal(bottle.IsEmpty ? "OnDrinkEndByEmpty" : "OnDrinkEndByBaby", Robin.FaceBehaviour.name);
		}

		[Fact]
		public void PullingTheBottleAwayEndsTheDrink() {
			Play.Run("Drink", "wait 1");
			Bottle bottle = Give("UpperLeft");
			Play.Then("down " + At(bottle) + "\nmove 300 300\nwait 0.2");
			Assert.Equal(Bottle.BottleState.Dragging, bottle.State);
			Assert.False(Master.IsDrinking);
			Assert.Equal("OnDrinkEndByPlayer", Robin.FaceBehaviour.name);
			// A liked bottle is reached for.
			Assert.True(bottle.Appeal > MoodKey.Neutral);
			Assert.Same(bottle.transform, Robin.Target);
			Assert.Equal("Reach", Robin.BodyBehaviour.name);
		}

		[Fact]
		public void ADroppedBottleFallsAndIsFetchedAThrownOneOutOfViewIsReplaced() {
			Play.Run("Drink", "wait 1");
			Bottle dropped = Arm("LowerRight").Bottle, thrown = Arm("UpperLeft").Bottle;
			// Let go at (800, 300), the bottle falls and hits the floor without counting as thrown
			// away.
			var events = Play.Then("down " + At(dropped) + "\nmove 800 300\nwait 0.5\nup\nwait 1");
			Assert.Equal(Bottle.BottleState.Dynamic, dropped.State);
			Assert.Contains(events, e => e.Text == "sound Hit Floor");
			Assert.DoesNotContain(events, e => e.Text == "sound Throw Away");
			// Dragged to screen x 0 and let go, the bottle is thrown away, and LowerRight fetches
			// the dropped one meanwhile.
			events = Play.Then("down " + At(thrown) + "\nmove 300 400\nwait 0.5\nmove 0 450\nmove 0 450\nup\nwait 2");
			Assert.Contains(events, e => e.Text == "sound Throw Away");
			Assert.Contains(events, e => e.Text == "sound Dennis Pickup");
			Assert.True(Arm("LowerRight").IsHoldingBottle);
			Assert.Same(dropped, Arm("LowerRight").Bottle);
			events = Play.Then("wait 1.5");
			// A destroyed Unity object compares equal to null, so this holds once the thrown
			// bottle is gone.
			Assert.True(thrown == null);
			Assert.Contains(events, e => e.Text == "UpperLeft animator trigger NewBottle");
			Play.Then("wait 0.6");
			Assert.True(Arm("UpperLeft").IsHoldingBottle);
		}

		[Fact]
		public void ABottleReleasedByAFreeArmHangsOnIt() {
			Play.Run("Drink", "wait 1");
			Bottle first = Arm("UpperLeft").Bottle, second = Arm("UpperRight").Bottle;
			// UpperLeft's bottle is moved off and let go, which leaves that arm empty.
			Play.Then("down " + At(first) + "\nmove 250 259\nwait 0.8\nup\nwait 0.2");
			Assert.False(Arm("UpperLeft").IsHoldingBottle);
			// Let go at (192, 494), the second bottle is taken by the empty UpperLeft arm.
			Play.Then("down " + At(second) + "\nmove 192 494\nwait 1.2\nup\nwait 0.2");
			Assert.True(Arm("UpperLeft").IsHoldingBottle);
			Assert.Same(second, Arm("UpperLeft").Bottle);
			// The arm that gave up its bottle goes for the one on the floor.
			Assert.Same(first, Arm("UpperRight").Bottle);
			Play.Then("wait 1.5");
			Assert.True(Arm("UpperRight").IsHoldingBottle);
		}

		[Fact]
		public void APokedBabyReactsAndLeftAloneLooksAtABottleThenGivesUp() {
			// The tap at (512, 244), below the mouth, counts as a poke.
			Play.Run("Drink", "wait 1\ntap 512 244");
			Assert.Equal("OnPoke", Robin.FaceBehaviour.name);
			Play.Then("wait 4");
			Assert.Equal("OnBored", Robin.FaceBehaviour.name);
			var bottle = Robin.Target.GetComponent<Bottle>();
			Assert.Equal(bottle.Appeal, Robin.Mood);
			// A poke while it looks at the bottle is a single take: the face goes back to Idle and boredom goes on.
			Play.Then("wait 0.5\ntap 512 244\nwait 1");
			Assert.Equal("Idle", Robin.FaceBehaviour.name);
			// After 3.5 s more, the baby gives up: there is no target and the mood is Neutral.
			Play.Then("wait 3.5");
			Assert.Equal("OnBored", Robin.FaceBehaviour.name);
			Assert.Null(Robin.Target);
			Assert.Equal(MoodKey.Neutral, Robin.Mood);
		}

		[Fact]
		public void OnceABottleIsTargetedTheFaceKeepsEachExpressionAWhile() {
			Play.Run("Drink", "wait 1");
			// A bottle the baby dislikes changes its mood, so a new expression comes in (after the old one's out).
			Bottle bottle = Arm("UpperRight").Bottle;
			Assert.NotEqual(MoodKey.Neutral, bottle.Appeal);
			// After 0.4 s of holding, the new expression has been on for at most 0.2 s.
			Play.Then("down " + At(bottle) + "\nwait 0.4");
			Assert.InRange(Robin.FaceExpression.TimeSinceEnabled, 0f, 0.2f);
			// A poke right away is held off while the expression lasts. After
			// MinExpressionDuration, the same call gives OnPoke.
			Master.OnPoke();
			Assert.Equal("Idle", Robin.FaceBehaviour.name);
			Play.Then("wait " + Master.MinExpressionDuration.ToString(CultureInfo.InvariantCulture));
			Master.OnPoke();
			Assert.Equal("OnPoke", Robin.FaceBehaviour.name);
		}
	}
}
