/*
 * Tests the puppet on its own: the PuppetSetup scene for looking, reaching, taps, grabs and
 * shakes, and bare Puppet objects for the mood rules. Scripted tests start the scene with Play.Run
 * and go on with Play.Then. The mood tests build a Puppet with no scene, set a mood, apply a
 * change and read the result back through After. Pokes counts the pokes the puppet reports to its
 * observers.
 */
using System.Collections.Generic;
using System.Linq;
using Babies.Activity;
using Babies.PuppetSetup;
using BabyPuppet;
using Host;
using UnityEngine;
using Xunit;

namespace Tests {
	// PuppetSetup, started directly, shows its testing baby: Harvey. Screen (512, 384) is world (0, 0).
	public class PuppetTests {
		/// <summary>
		/// At 100 screen points per unit (see the drag test), this is world (3.88, 2.16).
		/// </summary>
		const string Away = "900 600"; // a screen point away from the baby

		static Puppet Harvey { get { return Play.Get<Puppet>("Harvey"); } }

		// Plays more of the script in the scene that runs.
		class Pokes : IPuppetObserver {
			/// <summary>
			/// The number of OnPokePuppet calls received once this is added as an observer.
			/// </summary>
			public int Count;
			public void OnPokePuppet(Puppet puppet) { Count++; }
			public void OnBodyBehaviourComplete(BodyBehaviour behaviour) { }
			public void OnFaceBehaviourComplete(FaceBehaviour behaviour) { }
		}

		[Fact]
		public void OnlyTheActiveBabyShowsAndTheControllerObservesIt() {
			// Robin is set before the start, and the scene switches the active baby to Harvey.
			// Only Harvey's chooser stays active, the controller observes Harvey, and Harvey's
			// target is the controller's Target.
			ActivityBabyChooser.ActiveBaby = BabyName.Robin;
			Play.Run("PuppetSetup", "wait 0.1");
			Assert.Equal(BabyName.Harvey, ActivityBabyChooser.ActiveBaby);
			foreach (string name in new[] { "Robin Chooser", "Harvey Chooser" }) {
				var chooser = Play.Get<ActivityBabyChooser>(name);
				Assert.Equal(chooser.Name == ActivityBabyChooser.ActiveBaby, chooser.gameObject.activeSelf);
			}
			var controller = Play.Get<PuppetSetupSceneController>("PuppetSetup");
			Assert.Same(Harvey, controller.Puppet);
			Assert.Contains(controller, Harvey.Observers);
			Assert.Same(controller.Target, Harvey.Target);
		}

		[Fact]
		public void TheTargetFollowsTheFingerAndTheBabyLooksAndReachesAtIt() {
			Play.Run("PuppetSetup", "wait 0.5");
			Vector3 eye = Play.Get<Transform>("EyeLeft").position;
			// The drag ends at (912, 584), which is ((912−512)/100, (584−384)/100) = (4, 2) in
			// world units, so the eyes and the look point move right.
			Play.Then("drag 812 684 912 584 0.5\nwait 0.5");
			Vector3 target = Play.Get<Transform>("Target").position;
			Assert.Equal(4f, target.x, 3);
			Assert.Equal(2f, target.y, 3);
			Assert.True(Harvey.Face.LookPoint.x > 2f);
			Assert.True(Play.Get<Transform>("EyeLeft").position.x > eye.x + 0.2f);
			// Idle only bobs; Reach leans the torso toward the target (right: clockwise) and raises the near arm.
			Torso torso = Harvey.Torso;
			Assert.Equal(0f, torso.LocalRestingRotation);
			// Reach is set directly. 0.5 s later the torso leans past -5° and the right arm is
			// raised more than 10°.
			Harvey.SetBodyBehaviour<ReachBodyBehaviour>();
			Play.Then("wait 0.5");
			Assert.True(torso.LocalRestingRotation < -5f);
			Assert.True(torso.LocalRotation < -5f);
			Assert.True(Harvey.BodyPartsByKey[BodyPartKey.ArmRight].LocalRestingRotation > 10f);
		}

		[Fact]
		public void ATapAwayStepsTheMoodAndTheFacePlaysItsExpression() {
			// One tap away makes the mood High. The mouth's printed state shows the out-animation
			// starts before the High voice plays.
			var events = Play.Run("PuppetSetup", "wait 0.5\ntap " + Away + "\nprint Mouth FacePartAnimator.State\nwait 0.25");
			Assert.Equal(MoodKey.High, Harvey.Mood);
			Assert.True(events.At("print Mouth FacePartAnimator.State = PlayingOut") < events.At("sound Harvey High Voice"));
			// The four face parts play their "In" meshes for the first 0.25 s and are looping by
			// 0.5 s.
			FacePartAnimator[] parts = Harvey.Face.GetComponentsInChildren<FacePartAnimator>();
			Assert.Equal(4, parts.Length);
			Assert.Equal("HarveyHigh Idle", Harvey.FaceExpression.name);
			Assert.All(parts, p => Assert.Equal(FacePartAnimatorState.PlayingIn, p.State));
			Assert.All(parts, p => Assert.EndsWith(p.Key + " In", p.MeshAnimation.name));
			Play.Then("wait 0.25");
			Assert.All(parts, p => Assert.Equal(FacePartAnimatorState.Looping, p.State));
			Assert.All(parts, p => Assert.EndsWith(p.Key + " Loop", p.MeshAnimation.name));
			// From VeryHigh, a tap away gives VeryLow.
			Harvey.Mood = MoodKey.VeryHigh;
			Play.Then("wait 0.5\ntap " + Away);
			Assert.Equal(MoodKey.VeryLow, Harvey.Mood);
		}

		[Fact]
		public void AGrabbedArmAndTheTorsoFollowTheFingerWithinTheLimitAndSpringBack() {
			Play.Run("PuppetSetup", "wait 0.5\ndown ArmRight");
			BodyPart arm = Harvey.BodyPartsByKey[BodyPartKey.ArmRight];
			BodyPartHandle handle = arm.GetComponent<BodyPartHandle>();
			Vector2 grabbed = handle.GrabPoint;
			Play.Then("move 612 400\nwait 0.5"); // up and right, more than a unit away
			Assert.True(arm.IsGrabbed);
			Assert.True(arm.LocalRotation > 10f);
			Assert.True(Harvey.Torso.LocalRotation < -1f);
			// The grab point moves at least 0.05 but never further than the pull's DistanceLimit.
			Assert.InRange(Vector2.Distance(grabbed, handle.GrabPoint), 0.05f, Harvey.PullController.DistanceLimit);
			// 1.5 s after letting go, the arm and the torso are back at 0° to one decimal place,
			// and the mood is Neutral.
			Play.Then("up\nwait 1.5");
			Assert.False(arm.IsGrabbed);
			Assert.Equal(0f, arm.LocalRotation, 1);
			Assert.Equal(0f, Harvey.Torso.LocalRotation, 1);
			Assert.Equal(MoodKey.Neutral, Harvey.Mood);
		}

		[Fact]
		public void TappingAHandlePokesTheBaby() {
			Play.Run("PuppetSetup", "wait 0.2");
			var pokes = new Pokes();
			Harvey.AddObserver(pokes);
			// The three handle taps count as pokes and the torso drag does not add one; the tap
			// away steps the mood to High.
			Play.Then("tap Torso\ntap Head\ntap ArmLeft\ndrag Torso 600 300 0.5\ntap " + Away);
			Assert.Equal(3, pokes.Count);
			Assert.Equal(MoodKey.High, Harvey.Mood); // only the tap away reached the scene
		}

		[Fact]
		public void ShakingJigglesTheBodyParts() {
			Play.Run("PuppetSetup", "wait 0.5");
			BodyPart[] limbs = Harvey.BodyParts.Where(p => p is Arm || p is Leg).ToArray();
			Assert.All(limbs, p => Assert.Equal(0f, p.LocalRotation));
			// Held hard for a quarter second, each end point stays within two thirds of the pull's limit of its rest.
			for (int i = 0; i < 15; i++) {
				// Each step shakes with (1, 0, 0). After 15 steps and 0.1 s every limb has swung
				// more than 0.1°, and 2 s later they are back at rest.
				Play.Then("shake 1 0 0");
				Assert.All(Harvey.BodyParts, p => Assert.True((p.EndPoint - p.RestingEndPoint).magnitude <= 0.66f * Harvey.PullController.DistanceLimit));
			}
			Play.Then("wait 0.1");
			Assert.All(limbs, p => Assert.True(Mathf.Abs(p.LocalRotation) > 0.1f));
			Play.Then("wait 2");
			Assert.All(limbs, p => Assert.Equal(0f, p.LocalRotation, 1));
		}

		[Fact]
		public void AFixedPartTakesNoSwivel() {
			var go = new GameObject("Fixed");
			BodyPart part = go.AddComponent<BodyPart>(); // AngularRange 0
			// On a part with zero angular range, ApplySwivel(0.5, false) leaves the rotation at
			// identity.
			go.AddComponent<BodyPartAnimator>().ApplySwivel(0.5f, false);
			Assert.Equal(Quaternion.identity, part.transform.localRotation);
		}

		/// <summary>
		/// A Puppet on a new GameObject outside any scene, used for the mood rules.
		/// </summary>
		static Puppet Bare() { return new GameObject("Bare").AddComponent<Puppet>(); }

		/// <summary>
		/// Sets the mood, applies one change and returns the resulting mood.
		/// </summary>
		static MoodKey After(Puppet puppet, MoodKey from, MoodChange change) {
			puppet.Mood = from;
			puppet.ApplyMoodChange(change);
			return puppet.Mood;
		}

		[Fact]
		public void MoodsAreClampedAndStepsStopAtTheEnds() {
			Puppet puppet = Bare();
			// SetMood takes an index and clamps it: -1 gives VeryLow and MoodCount, one past the
			// last, gives VeryHigh. Steps stop at the ends, and StepRandom from Neutral lands one
			// step to either side.
			puppet.SetMood(-1);
			Assert.Equal(MoodKey.VeryLow, puppet.Mood);
			puppet.SetMood(Puppet.MoodCount);
			Assert.Equal(MoodKey.VeryHigh, puppet.Mood);
			Assert.Equal(MoodKey.VeryHigh, After(puppet, MoodKey.VeryHigh, MoodChange.StepUp));
			Assert.Equal(MoodKey.VeryLow, After(puppet, MoodKey.VeryLow, MoodChange.StepDown));
			Assert.Equal(MoodKey.Neutral, After(puppet, MoodKey.Low, MoodChange.StepUp));
			Assert.Equal(MoodKey.Low, After(puppet, MoodKey.Neutral, MoodChange.StepDown));
			Assert.Contains(After(puppet, MoodKey.Neutral, MoodChange.StepRandom), new[] { MoodKey.Low, MoodKey.High });
		}

		[Fact]
		public void FlipMirrorsTheMood() {
			Puppet puppet = Bare();
			// Flip mirrors about Neutral: Low becomes High, VeryHigh becomes VeryLow, and Neutral
			// stays.
			Assert.Equal(MoodKey.High, After(puppet, MoodKey.Low, MoodChange.Flip));
			Assert.Equal(MoodKey.VeryLow, After(puppet, MoodKey.VeryHigh, MoodChange.Flip));
			Assert.Equal(MoodKey.Neutral, After(puppet, MoodKey.Neutral, MoodChange.Flip));
		}

		[Fact]
		public void RandomMoodsAlwaysChangeOrGoToAnEndOrStayInTheirRange() {
			Puppet puppet = Bare();
			var polar = new HashSet<MoodKey>();
			var ranged = new HashSet<MoodKey>();
			// i % MoodCount goes through every mood in turn. Random never keeps the mood,
			// PolarRandom gives only the two ends, and SetRandomMood(Low, High) includes both
			// bounds. Seeing every value relies on chance over 50 draws.
			for (int i = 0; i < 50; i++) {
				MoodKey from = (MoodKey)(i % Puppet.MoodCount);
				Assert.NotEqual(from, After(puppet, from, MoodChange.Random));
				polar.Add(After(puppet, from, MoodChange.PolarRandom));
				puppet.SetRandomMood(MoodKey.Low, MoodKey.High);
				ranged.Add(puppet.Mood);
			}
			Assert.Equal(new[] { MoodKey.VeryLow, MoodKey.VeryHigh }, polar.OrderBy(m => m));
			Assert.Equal(new[] { MoodKey.Low, MoodKey.Neutral, MoodKey.High }, ranged.OrderBy(m => m));
		}

		[Fact]
		public void AFaceBehaviourSetsOrChangesTheMoodWhenItStarts() {
			Play.Run("PuppetSetup", "wait 0.1");
			// This edits the Idle behaviour of the running puppet. Absolute sets VeryHigh when
			// Idle starts; Relative StepDown with probability 1 takes it to High; with probability
			// 0 the mood stays.
			var idle = (FaceBehaviour)Harvey.FaceBehaviourController.GetBehaviour("Idle");
			idle.MoodMode = MoodChangeMode.Absolute;
			idle.MoodValue = MoodKey.VeryHigh;
			Harvey.SetFaceBehaviour("Idle");
			Assert.Equal(MoodKey.VeryHigh, Harvey.Mood);
			idle.MoodMode = MoodChangeMode.Relative;
			idle.MoodChange = MoodChange.StepDown;
			idle.MoodChangeProbability = 1f;
			Harvey.SetFaceBehaviour("Idle");
			Assert.Equal(MoodKey.High, Harvey.Mood);
			idle.MoodChangeProbability = 0f;
			Harvey.SetFaceBehaviour("Idle");
			Assert.Equal(MoodKey.High, Harvey.Mood);
		}
	}
}
