/*
 * Plays the Diaper scene through drag-and-wait scripts and follows its cycle: the worn diaper
 * fills, is pulled off and ends in the bin or off the screen. A tissue then wipes the stain until
 * it sparkles, and a robot arm brings a clean diaper before the fill starts again. Results are
 * read from Robin's face behaviour and mood, the overlay's animators, the bin's lid, the stain's
 * alpha and the printed sounds. Screen points map to the world at 100 px per unit around (512,
 * 384).
 */
using System.Collections.Generic;
using System.Linq;
using Babies.Diaper;
using BabyPuppet;
using Host;
using UnityEngine;
using Xunit;

namespace Tests {
	// Diaper, started directly, shows its testing baby: Robin, hips at world (0, -1.8), head's handle at screen (512, 394).
	// The diaper fills 2 s in and can be pulled off once the fuss is over (by 4 s). Box at the left, bin at the right.
	public class DiaperTests {
		/// <summary>
		/// Drags the worn diaper right to end at (800, 240), which is world (2.88, -1.44). The
		/// finger stays down, so callers add the release.
		/// </summary>
		const string Pull = "down \"Worn Diaper\"\nmove 600 250\nmove 700 250\nmove 800 240\n";
		const string OverBin = "move 862 234\nwait 0.5\n"; // held just above the bin: let go there, it is lobbed in
		/// <summary>
		/// Ends with the finger still down, so a wipe or a toss can follow in the same script.
		/// </summary>
		const string Tissue = "down 162 124\nmove 162 200\nmove 162 300\nwait 0.2\n"; // pulled up out of the box
		const string Head = "tap 512 394\n";
		/// <summary>
		/// Scrub(2) gives a start at x 300, then 450, 574, 450, 574; one stroke is a pass right and
		/// back at y 214.
		/// </summary>
		static string Scrub(int strokes) { return "move 300 214\n" + string.Concat(Enumerable.Repeat("move 450 214\nmove 574 214\n", strokes)); }

		static Puppet Robin { get { return Play.Get<Puppet>("Robin"); } }
		static string Face { get { return Robin.FaceBehaviour.name; } }
		static DiaperSceneController Controller { get { return Play.Get<DiaperSceneController>("Diaper"); } }
		static DiaperOverlay Overlay { get { return Play.Get<DiaperOverlay>("Diaper Overlay"); } }
		static Trashcan Bin { get { return Play.Get<Trashcan>("Trashcan"); } }
		/// <summary>
		/// The alpha is 0.5 once the diaper is full, and 0 or below once the stain is wiped.
		/// </summary>
		static float StainAlpha { get { return Play.Get<MeshRenderer>("Stain").material.color.a; } }
		static string Printed { get { return Player.Output.ToString(); } }

		// Plays more of the script in the scene that runs.
		[Fact]
		public void TheDiaperFillsTwoSecondsInAndIsFullOnceTheFussEnds() {
			// At 1.9 s the face is still the entrance one; by 2.1 s the fill has begun.
			Play.Run("Diaper", "wait 1.9");
			Assert.Equal("OnSceneEnter", Face);
			Play.Then("wait 0.2");
			Assert.Equal("OnDiaperFill", Face);
			Assert.True(Overlay.DiaperAnimator.IsPlaying);
			Assert.True(Overlay.ParticleAnimator.IsPlaying);
			// Grabbed while it fills, it stays on.
			Play.Then(Pull + "up\nwait 1.3");
			Assert.Equal("OnDiaperFill", Face);
			Assert.False(Controller.IsDiaperFull);
			Assert.True(Overlay.DiaperAnimator.gameObject.activeSelf);
			Assert.DoesNotContain("Grab Dirty Diaper", Printed);
			Play.Then("wait 0.5");
			Assert.Equal("OnPostDiaperFill", Face);
			Assert.True(Controller.IsDiaperFull);
			Assert.Equal(0.5f, StainAlpha, 3);
		}

		[Fact]
		public void PulledOffTheDiaperFollowsTheFingerAndTheBabyShiesAwayFromIt() {
			// Pulled at 4 s, once the fuss is over, the diaper comes off as a dirty-diaper clone
			// and the worn one is hidden.
			var events = Play.Run("Diaper", "wait 4\n" + Pull + "wait 0.5");
			var dirty = Play.Get<DirtyDiaper>("Dirty Diaper(Clone)");
			Assert.Single(events, e => e.Text == "sound Grab Dirty Diaper");
			Assert.True(Vector2.Distance(new Vector2(2.88f, -1.44f), dirty.transform.position) < 0.01f); // the finger at (800, 240)
			Assert.False(Overlay.DiaperAnimator.gameObject.activeSelf);
			Assert.False(Overlay.DiaperStretchMesh.gameObject.activeSelf);
			Assert.False(Controller.IsDiaperFull);
			Assert.True(Play.Get<StainController>("Stain").IsReady);
			Assert.Equal("AvoidDiaper", Face);
			Assert.IsType<AvoidBodyBehaviour>(Robin.BodyBehaviour);
			Assert.Same(dirty.transform, Robin.Target);
			Play.Then("move 512 380\nwait 0.3"); // up to the face: the closer, the more it panics
			// The finger moves to (512, 380), just under the head's handle at 394.
			Assert.True(Robin.PanicLevel > 0.3f);
		}

		[Fact]
		public void ThrownInTheBinTheLidOpensAndTheDiaperDropsIn() {
			var events = Play.Run("Diaper", "wait 4\n" + Pull + OverBin + "up\nwait 0.6");
			// The times of two printed lines are compared here: the throw must sound no later than
			// the lid opening.
			Assert.True(events.At("sound Throw Away") <= events.At("sound Trash Open"));
			Assert.Equal(Trashcan.States.Open, Bin.LidState);
			// eulerAngles reports z between 0 and 360, so a lid turned by -70 also reads 290.
			Assert.Equal(290f, Bin.Lid.eulerAngles.z, 3);
			Play.Then("wait 1");
			Assert.Contains("sound Trash Drop Item", Printed);
			Assert.Contains("sound Trash Close", Printed);
			Assert.False(Play.Get<DirtyDiaper>("Dirty Diaper(Clone)").gameObject.activeSelf);
			Assert.Equal("OnDisposeDiaper", Face);
			Assert.Equal(Trashcan.States.Closed, Bin.LidState);
		}

		[Fact]
		public void ADiaperThatMissesAndFallsOffScreenCountsAsThrownAway() {
			// The diaper is let go at (250, 300), left of the hips and far from the bin at x 862,
			// so it falls away without any bin sound.
			var events = Play.Run("Diaper", "wait 4\n" + Pull + "move 250 300\nwait 0.5\nup\nwait 1");
			Assert.False(Play.Get<DirtyDiaper>("Dirty Diaper(Clone)").gameObject.activeSelf);
			Assert.Equal("OnDisposeDiaper", Face);
			Assert.DoesNotContain(events, e => e.Text == "sound Trash Drop Item" || e.Text == "sound Trash Open");
		}

		[Fact]
		public void WipingTheStainFadesItUntilItSparkles() {
			// This is the full run: the diaper is binned, a tissue is taken and 30 strokes pass
			// over the stain.
			var events = Play.Run("Diaper", "wait 4\n" + Pull + OverBin + "up\n" + Tissue + Scrub(30) + "wait 0.5");
			Assert.True(events.At("sound Grab Tissue") < events.At("sound Wipe"));
			Assert.True(events.At("sound Wipe") < events.At("sound Sparkle"));
			var stain = Play.Get<StainController>("Stain");
			Assert.True(stain.CleanedUp);
			Assert.False(stain.IsReady);
			Assert.True(StainAlpha <= 0f);
			Assert.Equal("OnClean", Face);
			Assert.True(Play.Get<ParticleSystem>("Sparkle").isPlaying);
			// The box still holds its single tissue as a child, and that tissue is now dirty.
			Assert.True(Play.Get<TissueBox>("Tissue Box").GetComponentsInChildren<Babies.Diaper.Tissue>().Single().IsDirty());
		}

		[Fact]
		public void ATissueLetGoOverTheBinCrumplesAndDropsInButWipesNothingWhileTheDiaperIsOn() {
			// The tissue is taken at 4 s while the diaper is still on, scrubbed, carried to x 700,
			// then over the bin, and let go.
			var events = Play.Run("Diaper", "wait 4\n" + Tissue + Scrub(10) + "move 700 234\n" + OverBin + "up\nwait 0.2");
			var box = Play.Get<TissueBox>("Tissue Box");
			Babies.Diaper.Tissue tissue = box.GetComponentsInChildren<Babies.Diaper.Tissue>().Single();
			Assert.Equal("OnGetTissue", Face);
			Assert.DoesNotContain(events, e => e.Text == "sound Wipe");
			Assert.Equal(0.5f, StainAlpha, 3);
			Assert.False(tissue.IsDirty());
			Assert.True(tissue.Tossed);
			Assert.True(events.At("sound Tissue Crumple") < events.At("sound Trash Open"));
			// Just after the toss the crumple mesh has grown. A second later the tissue is
			// inactive and the mesh scale is back to zero.
			Assert.True(tissue.CrumpleMesh.localScale.x > 0.1f);
			Play.Then("wait 1");
			Assert.False(tissue.gameObject.activeSelf);
			Assert.Equal(0, box.ActiveTissueCount());
			Assert.Equal("OnTissueDispose", Face);
			Assert.Equal(Vector3.zero, tissue.CrumpleMesh.localScale);
		}

		[Fact]
		public void ATissueThrownOffTheTopOnItsWayToTheBinLetsTheLidClose() {
			// At 0.1 s, before the fill, the tissue is flung up to (862, 604), above the bin, and
			// let go there.
			Play.Run("Diaper", "wait 0.1\n" + Tissue + "move 700 500\nmove 862 534\nwait 0.6\nmove 862 604\nup\nwait 0.3");
			Assert.Equal(Trashcan.States.Open, Bin.LidState); // it heads up and for the bin
			Play.Then("wait 1.5");
			Assert.Equal(0, Play.Get<TissueBox>("Tissue Box").ActiveTissueCount());
			Assert.Equal(Trashcan.States.Closed, Bin.LidState);
		}

		[Fact]
		public void TheRobotBringsACleanDiaperAndTheCycleStartsOver() {
			var events = Play.Run("Diaper", "wait 4\n" + Pull + OverBin + "up\n" + Tissue + Scrub(30) + "up\nwait 4");
			// The robot's sound comes 1.5 s after the sparkle and the new diaper 1.5 s after that,
			// each checked to one decimal.
			float hugbot = events.At("sound Hugbot");
			Assert.Equal(1.5f, hugbot - events.At("sound Sparkle"), 1);
			Assert.Equal(1.5f, events.At("sound New Diaper") - hugbot, 1);
			Assert.Equal("OnNewDiaper", Face);
			Assert.True(Overlay.DiaperAnimator.gameObject.activeSelf);
			Assert.True(Overlay.DiaperStretchMesh.gameObject.activeSelf);
			var robot = Play.Get<HugbotController>("Hugbot");
			Assert.False(robot.CleanDiaper.activeSelf);
			// The hand has let go: the clean diaper is hidden and the open-hand mesh is shown.
			Assert.Same(robot.HugbotOpenHand, robot.HugbotMeshFilter.sharedMesh);
			Play.Then("wait 3.6");
			// 3.6 s later the robot is back at its From point and the next fill is playing.
			Assert.True(Vector3.Distance(robot.From.position, robot.Transform.position) < 0.01f);
			Assert.Equal("OnDiaperFill", Face);
			Assert.True(Overlay.DiaperAnimator.IsPlaying);
		}

		[Fact]
		public void APokeCheersTheBabyAfterTheFillAndLeftAloneItComplains() {
			// A poke at 2.5 s, during the fill, changes neither face nor mood; the poke at 4 s
			// cheers.
			Play.Run("Diaper", "wait 2.5\n" + Head);
			Assert.Equal("OnDiaperFill", Face);
			Assert.Equal(MoodKey.Neutral, Robin.Mood);
			Play.Then("wait 1.5\n" + Head);
			Assert.Equal("OnPoke", Face);
			Assert.Equal(MoodKey.High, Robin.Mood);
			Play.Then("wait 0.5\n" + Head); // pokes rest 1.2 s
			Assert.Equal(MoodKey.High, Robin.Mood);
			// A finger on the bin holds its lid open.
			Play.Then("down 862 150\nwait 0.5");
			Assert.Equal(Trashcan.States.Open, Bin.LidState);
			Play.Then("up\nwait 0.5");
			Assert.Equal(Trashcan.States.Closed, Bin.LidState);
			// The cheering poke came at 4 s. The face is still OnPoke at 8.7 s and has turned to
			// OnNeglect by 9.1 s.
			Play.Then("wait 3.2"); // 5 s after the poke
			Assert.Equal("OnPoke", Face);
			Play.Then("wait 0.4");
			Assert.Equal("OnNeglect", Face);
		}

		[Fact]
		public void TheRobotArmReachesAlongItsPathCarriesAndDropsAndRestsAtTheReadyPoint() {
			Play.Run("Diaper", "wait 0.1");
			// The arm is built by hand under the Diaper object: a three-point path, a path
			// controller, inactive joint, segment and stripe objects, a hand and a container.
			Transform root = Script.Find("Diaper").transform;
			GameObject go = Build.Object("Arm", root);
			Path path = Build.Add<Path>(Build.Object("Reach", go.transform));
			foreach (Vector2 p in new[] { new Vector2(5f, -1f), new Vector2(3f, 0f), new Vector2(1f, -1f) }) Build.Object("Point", path.transform, p);
			var paths = Build.Add<PathController>(go, c => c.Paths = new List<Path> { path });
			GameObject joint = Build.Object("Joint", go.transform), segment = Build.Object("Segment", go.transform), stripe = Build.Object("Stripe", go.transform);
			Build.Add<LineRenderer>(segment, l => l.SetVertexCount(2));
			foreach (GameObject template in new[] { joint, segment, stripe }) template.SetActive(false);
			Transform hand = Build.Object("Hand", go.transform).transform;
			HugbotArm arm = Build.Add<HugbotArm>(go, a => {
				a.PathController = paths;
				a.HugbotHand = hand;
				a.HugbotArmJoint = joint;
				a.HugbotArmSegment = segment;
				a.ArmStripe = stripe;
				a.ArmContainer = Build.Object("Container", go.transform).transform;
			});
			// PathPoint maps 0 to the first point and 1 to the last.
			Assert.Equal(new Vector2(5f, -1f), path.PathPoint(0f));
			Assert.Equal(new Vector2(1f, -1f), path.PathPoint(1f));
			paths.SetActivePath("Reach");
			arm.Initialize();
			arm.ReadyArm();
			Vector3 ready = hand.position;
			// ReadyArm places the hand at 0.4 along the active path.
			Assert.Equal((Vector2)paths.PathPoint(0.4f), (Vector2)ready);
			Transform diaper = Build.Object("Clean Diaper", root).transform;
			arm.HoldInHand(diaper);
			arm.StartCoroutine(arm.FollowPathAsync(true));
			Play.Then("wait 0.8");
			// After 0.8 s on the forward pass, the hand is within 0.15 of the end (1, -1), with
			// the diaper held at the hand's position.
			Assert.True(Vector2.Distance(new Vector2(1f, -1f), hand.position) < 0.15f);
			Vector3 end = diaper.position;
			Assert.Equal((Vector2)hand.position, (Vector2)end);
			arm.DropObject();
			// Once dropped, the diaper is parented back to the Diaper root. The return pass
			// therefore leaves it at the end point while the hand goes back to the ready point.
			Assert.Same(root, diaper.parent);
			arm.StartCoroutine(arm.FollowPathAsync(false));
			Play.Then("wait 0.8");
			Assert.Equal(ready, hand.position);
			Assert.Equal(end, diaper.position);
		}

		[Fact]
		public void WhicheverBabyPlaysItsOwnWornDiaperFollowsItsTorso() {
			// ActiveBaby is set before World starts, so the Diaper scene reached by navigation
			// wears Harvey's torso.
			Babies.Activity.ActivityBabyChooser.ActiveBaby = BabyName.Harvey;
			Play.Run("World", "wait 0.1");
			SagoNavigation.SceneNavigator.Instance.NavigateToScene("Diaper");
			Play.Then("wait 1");
			BodyPart torso = Controller.DiaperOverlay.BodyPart;
			Assert.Equal(BabyName.Harvey, torso.GetComponentInParent<Babies.Activity.ActivityBabyChooser>().Name);
			Assert.True(torso.gameObject.activeInHierarchy);
		}
	}
}
