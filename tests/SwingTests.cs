using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Babies.Swing;
using BabyPuppet;
using Host;
using MelvoRo;
using UnityEngine;
using Xunit;

namespace Tests {
	// Swing, started directly, shows its testing baby, Harvey, on the swing; the swing hangs at (0, 1) from the beam
	// at (0, 4.5).
	public class SwingTests {
		static Swing Swing { get { return Play.Get<Swing>("Swing"); } }
		static Puppet Harvey { get { return Play.Get<Puppet>("Harvey"); } }
		static string Face { get { return Harvey.FaceBehaviour.name; } }

		// The screen point of a world point through the camera as it is now.
		static string At(Vector3 world) {
			Vector3 p = Camera.main.WorldToScreenPoint(world);
			return p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture);
		}

		// Runs seconds of frames and notes each face the baby takes, with its time.
		static List<(float Time, string Face)> Faces(float seconds) {
			var faces = new List<(float, string)>();
			for (int i = Mathf.RoundToInt(seconds / Player.FrameStep); i > 0; i--) {
				Player.Step();
				if (faces.Count == 0 || faces[faces.Count - 1].Item2 != Face) faces.Add((Time.time, Face));
			}
			Assert.Empty(Player.Errors);
			return faces;
		}

		// Holds the finger over a world point for seconds of frames, as the camera pans.
		static void Hold(Vector3 world, float seconds) {
			for (int i = Mathf.RoundToInt(seconds / Player.FrameStep); i > 0; i--) Play.Then("move " + At(world));
		}

		// Runs frames until the condition holds, at most seconds of them.
		static void Until(System.Func<bool> condition, float seconds) {
			for (int i = Mathf.RoundToInt(seconds / Player.FrameStep); i > 0 && !condition(); i--) Player.Step();
			Assert.Empty(Player.Errors);
			Assert.True(condition());
		}

		[Fact]
		public void TheSwingFollowsTheFingerPanicsTheBabyUpHighAndSwingsOnItsRopesWhenLetGo() {
			Play.Run("Swing", "wait 0.5\ndown Seat\nwait 0.3");
			Assert.Equal("OnSwingTouchBegan", Face);
			Assert.Equal("LookTarget", Harvey.Target.name);
			float panic = Harvey.PanicLevel;
			Assert.Equal(MoodKey.VeryHigh, Harvey.Mood);
			Vector3 screen = Camera.main.WorldToScreenPoint(new Vector3(-3f, 6f, 0f));
			Play.Then("move " + At(new Vector3(-3f, 6f, 0f)) + "\nwait 0.5");
			Vector3 finger = Camera.main.ScreenToWorldPoint(screen);
			Assert.True(Vector2.Distance(finger, Swing.transform.position) < 1f); // it trails the finger while the camera pans after it
			Assert.True(Harvey.PanicLevel > panic + 0.2f);
			Assert.True(Harvey.Mood < MoodKey.VeryHigh);
			Play.Run("Swing", "wait 0.5\ndown Seat");
			Play.Then("move " + At(new Vector3(2f, 2f, 0f)) + "\nwait 0.5");
			Assert.DoesNotContain("sound Swish", Player.Output.ToString());
			Play.Then("up");
			Assert.Contains("sound Swish", Player.Output.ToString());
			Assert.Equal("OnSwingDragEnded", Face);
			Assert.True(Swing.WasDragged);
			// Let go off to the side, it swings back through the middle, and the ropes stay on it.
			Play.Then("wait 0.5");
			Assert.True(Swing.transform.position.x < 1f);
			Transform rope = Script.Find("Left Rope").transform;
			Assert.True(Vector3.Distance(Script.Find("Left End").transform.position, rope.GetComponentsInChildren<SagoPointMass>().Last().transform.position) < 0.01f);
		}

		[Fact]
		public void ATapOnTheSwingIsATap() {
			var events = Play.Run("Swing", "wait 0.5\ntap Seat");
			Assert.Equal("OnSwingTapEnded", Face);
			Assert.True(Swing.WasTapped);
			Assert.DoesNotContain(events, e => e.Text == "sound Swish");
		}

		[Fact]
		public void ThePushedSwingSlowsStopsAndThenTheBabyTimesOut() {
			Play.Run("Swing", "wait 0.2\ndown Seat\nmove 530 160\nwait 0.3\nup");
			var faces = Faces(9f);
			Assert.Equal(new[] { "OnSwingDragEnded", "OnSwingSlow", "OnSwingStop", "OnSwingTimeout" }, faces.Select(f => f.Face));
			Assert.Equal(5f, faces[3].Time - faces[2].Time, 1);
			Assert.Equal(MoodKey.VeryHigh, Harvey.Mood);
			Assert.Null(Harvey.Target);
		}

		[Fact]
		public void PassingOrTappingSceneryPlaysItAndTheBabyLooks() {
			Play.Run("Swing", "wait 1.2\ndown Seat");
			var flower = Play.Get<SwingTrigger>("Flower");
			Hold(flower.transform.position, 0.3f);
			Assert.Equal(SwingTriggerState.Animating, flower.State);
			Assert.Contains(flower.Mux.Animator, flower.Pool.AllAnimators);
			Assert.Same(flower.transform, Harvey.Target);
			Assert.Equal("OnTriggerEnter", Face);
			Assert.Equal(MoodKey.VeryHigh, Harvey.Mood);
			// Its animation over, it waits for the swing to leave; held on for 1.5 s, the baby looks back at the swing.
			Hold(flower.transform.position, 1.5f);
			Assert.Equal(SwingTriggerState.Waiting, flower.State);
			Assert.Equal("Idle", flower.Mux.Animator.name);
			Assert.Equal("OnSwingTouchBegan", Face);
			Assert.Equal("LookTarget", Harvey.Target.name);

			// A tap while the swing hangs still: the baby looks, and its face goes back to Idle once played.
			Play.Run("Swing", "wait 1.5\ntap Birdhouse");
			var birdhouse = Play.Get<SwingTrigger>("Birdhouse");
			Assert.Equal(SwingTriggerState.Animating, birdhouse.State);
			Assert.Same(birdhouse.transform, Harvey.Target);
			Assert.Equal("OnTriggerTouchBegan", Face);
			Play.Then("wait 0.5");
			Assert.Equal("Idle", Face);
			// Within a second of it, passing the flower does nothing.
			Play.Then("down Seat");
			flower = Play.Get<SwingTrigger>("Flower");
			Hold(flower.transform.position, 0.3f);
			Assert.True(flower.IsColliding);
			Assert.Equal(SwingTriggerState.Ready, flower.State);
		}

		[Fact]
		public void AKnockedPineconeOrSquirrelFliesOffAndComesBackOnceItsPlaceIsOutOfView() {
			var events = Play.Run("Swing", "wait 0.5\ndown Seat\nmove Pinecone\nwait 0.5");
			var seed = Play.Get<SwingSeed>("Pinecone");
			Assert.Contains(events, e => e.Text == "sound Pinecone Hit");
			Assert.Equal(SwingSeedState.Hit, seed.State);
			Assert.False(seed.Rigidbody.isKinematic);
			Assert.True(seed.Rigidbody.velocity.magnitude > 1f);
			Play.Then("move 30 400\nwait 2.5");
			Assert.Equal(SwingSeedState.Idle, seed.State);
			Assert.Equal(seed.RespawnPosition, seed.transform.position);
			Assert.True(seed.Rigidbody.isKinematic);
			// And it stays there, upright, without the flight's speed or spin.
			Play.Then("wait 1");
			Assert.Equal(seed.RespawnPosition, seed.transform.position);
			Assert.Equal(0f, seed.transform.eulerAngles.z);

			Play.Run("Swing", "wait 0.5\ndown Seat\nmove Squirrel\nwait 0.3");
			var squirrel = Play.Get<SwingSquirrel>("Squirrel");
			Assert.Equal(SwingSquirrelState.Hit, squirrel.State);
			Assert.Same(squirrel.HitAnimator, squirrel.Mux.Animator);
			Assert.True(squirrel.Rigidbody.velocity.y > 1f);
			Play.Then("move 30 400\nwait 2.5");
			Assert.Equal(SwingSquirrelState.Idle, squirrel.State);
			Assert.Same(squirrel.IdleAnimator, squirrel.Mux.Animator);
			// Beside its start, on the other side each time.
			Assert.Equal(-1, squirrel.Direction);
			float x = squirrel.transform.position.x - squirrel.RespawnPosition.x;
			Assert.InRange(x, -0.9f, -0.3f);
			Play.Then("wait 1");
			Assert.Equal(x, squirrel.transform.position.x - squirrel.RespawnPosition.x);
			Assert.Equal(0f, squirrel.transform.eulerAngles.z);
		}

		[Fact]
		public void ABalloonPopsWhenTappedOrBumpedAndComesBackInTheNextColour() {
			Play.Run("Swing", "wait 0.1");
			var balloon = Play.Get<SwingBalloon>("Balloon");
			Until(() => balloon.State == SwingBalloonState.Idle, 6f);
			Assert.Same(balloon.Colors[1].Idle, balloon.IdleAnimator.GetComponent<MeshAnimationSource>().Animation);
			Play.Then("tap Balloon");
			Assert.Equal(SwingBalloonState.Hit, balloon.State);
			Assert.Same(balloon.HitAnimator, balloon.Mux.Animator);
			Play.Then("wait 0.5");
			Assert.Equal(SwingBalloonState.Respawn, balloon.State);
			Assert.Equal(2, balloon.Color);
			Assert.Same(balloon.Colors[2].Hit, balloon.HitAnimator.GetComponent<MeshAnimationSource>().Animation);
			// Back and risen over the fence, the swing knocks it.
			Until(() => balloon.State == SwingBalloonState.Idle && balloon.transform.position.y > 1f, 8f);
			Play.Then("down Seat");
			Hold(balloon.transform.position + Vector3.up, 0.3f);
			Assert.Equal(SwingBalloonState.Hit, balloon.State);
		}

		[Fact]
		public void TheEyesPopUpWhenTheSwingComesFollowItAndSinkFiveSecondsAfterItLastCame() {
			Play.Run("Swing", "wait 0.5\ndown Seat");
			var eyes = Play.Get<SwingEyes>("Eyes");
			Assert.All(eyes.Eyes, e => Assert.Equal(SwingEyeState.Hidden, e.State));
			Hold(eyes.transform.position, 0.5f);
			Assert.All(eyes.Eyes, e => Assert.Equal(SwingEyeState.Visible, e.State));
			Assert.Equal(2, Player.Output.ToString().Split('\n').Count(l => l.EndsWith("sound Eye Appear")));
			Assert.All(eyes.Eyes, e => Assert.Equal(Mathf.Sign(Swing.transform.position.x - e.transform.position.x), Mathf.Sign(e.Pupil.localPosition.x)));
			float came = eyes.Timestamp;
			// Away, and back 3 s later: they stay up past 5 s from the first time.
			Hold(new Vector3(0f, 1f, 0f), 2.5f);
			Hold(eyes.transform.position, 0.5f);
			Hold(new Vector3(0f, 1f, 0f), 0.5f);
			Until(() => Time.time > came + 5.5f, 3f);
			Assert.All(eyes.Eyes, e => Assert.Equal(SwingEyeState.Visible, e.State));
			Until(() => eyes.Eyes.All(e => e.State == SwingEyeState.Hidden), 3f);
			Assert.Equal(2, Player.Output.ToString().Split('\n').Count(l => l.EndsWith("sound Eye Disappear") && !l.StartsWith("  0.0")));
		}

		[Fact]
		public void TheCameraFollowsAndZoomsOutWhileTheSwingMovesAndTheShadowFollowsIt() {
			Play.Run("Swing", "wait 0.5\ndown Seat");
			Hold(new Vector3(3f, 1.5f, 0f), 1f);
			Camera camera = Camera.main;
			Assert.Equal(4f, camera.orthographicSize, 2);
			Assert.True(camera.transform.position.x > 1f);
			Assert.Equal(Swing.transform.position.x, Play.Get<Transform>("Shadow").position.x, 3);
			// Left alone from the start, it hangs still after a second and the camera zooms back in over 5 s.
			Play.Run("Swing", "wait 6.2");
			Assert.Equal(3.2f, Camera.main.orthographicSize, 2);
		}

		[Fact]
		public void ARopeMadeAtRunTimeHangsFromItsStartToItsTargetAndIsStepped() {
			Play.Run("Swing", "wait 0.1");
			Transform start = new GameObject("Start").transform, target = new GameObject("Target").transform;
			start.position = new Vector3(-2f, 6f, 0f);
			target.position = new Vector3(2f, 6f, 0f);
			var rope = new GameObject("Rope").AddComponent<RopeCreator>();
			rope.PhysicsController = Play.Get<SagoPhysics>("Ropes");
			rope.StartTransform = start;
			rope.TargetTransform = target;
			rope.AttachEndpoint = true;
			rope.CreateAnchoredRope();
			SagoPointMass[] masses = rope.GetComponentsInChildren<SagoPointMass>();
			Assert.Equal(5, masses.Length);
			Assert.Equal(4, rope.GetComponentsInChildren<SagoLink>().Length);
			Assert.Equal(new Vector3(0f, 6f, 0f), masses[2].transform.position);
			// Its target brought closer, the rope hangs slack between its ends.
			target.position = new Vector3(1f, 6f, 0f);
			Play.Then("wait 1");
			Assert.True(Vector3.Distance(start.position, masses[0].transform.position) < 0.01f);
			Assert.True(Vector3.Distance(target.position, masses[4].transform.position) < 0.01f);
			Assert.True(masses[2].transform.position.y < 5.5f);
		}
	}
}
