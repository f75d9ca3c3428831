/*
 * Drives the Play scene through scripts and checks the ropes, the hands, thrown toys, the cannon,
 * the bomb and the camera. Run sets Robin as the active baby before each start, so the scene opens
 * with the toys the header describes, and it returns the timed events for the sound and print
 * checks. Play.Then goes on in the same scene. Scene, Baby and Face look things up on every read.
 * Faces collects face behaviours in the order they complete, for tests where the final face has
 * already moved on.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Babies.Activity;
using Babies.Play;
using BabyPuppet;
using Host;
using UnityEngine;
using Xunit;

namespace Tests {
	// Play, started directly with Robin. With the host's seed the left rope gets the Ball and the right one the Block;
	// the Cannon and the Bomb start on the floor left and right of the baby. By 4 s the toys hang and the camera
	// has zoomed in on the pile (a unit is 226 screen points; the floor's top is at screen y 68).
	public class PlayTests {
		const string Wait = "wait 4\n";
		// The end of a drag: onto a hand, wherever it has reached meanwhile, and let go.
		const string OntoLeftHand = "move \"Left Hand\"\nwait 0.2\nmove \"Left Hand\"\nup\n";

		static PlaytimeSceneController Scene { get { return Play.Get<PlaytimeSceneController>("Play"); } }
		static PuppetContainer Baby { get { return Scene.PuppetContainer; } }
		static string Face { get { return Scene.Puppet.FaceBehaviour.name; } }

		static List<(float Time, string Text)> Run(string script) {
			ActivityBabyChooser.ActiveBaby = BabyName.Robin;
			return Play.Run("Play", script);
		}

		// The face behaviours that have played their way in.
		class Faces : IPuppetObserver {
			public readonly List<string> Names = new List<string>();
			public void OnFaceBehaviourComplete(FaceBehaviour behaviour) { Names.Add(behaviour.name); }
			public void OnBodyBehaviourComplete(BodyBehaviour behaviour) { }
			public void OnPokePuppet(Puppet puppet) { }
		}

		[Fact]
		public void AToyPulledFarEnoughComesOffItsRopeAndAnotherHangsThereASecondLater() {
			// Two Rope Down sounds, one for each rope. After a small pull the rope is shorter than
			// 1 unit, but the joint still holds the ball.
			var events = Run(Wait + "down Ball\nmove 128 600"); // a small pull up
			Assert.Equal(2, events.Count(e => e.Text == "sound Rope Down"));
			RopeToySpawner rope = Play.Get<RopeToySpawner>("Left Rope");
			Toy ball = rope.Toy;
			Assert.Equal("Ball", ball.name);
			Assert.True(rope.RopeLength < 1f);
			Assert.True(ball.GetComponent<DistanceJoint2D>());
			// Pulling down to (300, 300) frees the ball: the rope and the ball let go of each
			// other, and the ball joins the ToyContainer.
			Play.Then("move 300 300\nwait 0.1");
			Assert.Null(rope.Toy);
			Assert.Null(ball.Spawner);
			Assert.Contains(ball, Scene.ToyContainer.Toys);
			// 0.7 s after it came free, the joint is gone and the rope is still empty; 0.4 s later
			// (1.1 s) a different toy hangs there.
			Play.Then("wait 0.3\nup\nwait 0.4");
			Assert.False(ball.GetComponent<DistanceJoint2D>());
			Assert.Null(rope.Toy);
			Play.Then("wait 0.4");
			Assert.NotNull(rope.Toy);
			Assert.NotSame(ball, rope.Toy);
		}

		[Fact]
		public void ADraggedToyIsWatchedAndReachedForAndADropOnAHandIsHeldTillBothAreFull() {
			// Pressing on a hanging toy makes the baby target it, reach for it and show
			// OnToyDraggedFromSpawner.
			Run(Wait + "down Ball");
			Toy ball = Play.Get<Toy>("Ball");
			Assert.Same(ball.transform, Scene.Puppet.Target);
			Assert.IsType<ReachBodyBehaviour>(Scene.Puppet.BodyBehaviour);
			Assert.Equal("OnToyDraggedFromSpawner", Face);
			// Dropped on a hand, the toy is held and the body goes back to Idle. After 1 s it is
			// kinematic and within 0.05 of the hand, and HandsFull stays false until the right
			// hand is filled as well.
			Play.Then(OntoLeftHand);
			Assert.Same(ball, Baby.LeftHand.Toy);
			Assert.Same(Baby.LeftHand, ball.Hand);
			Assert.Equal("OnToyAddedToHand", Face);
			Assert.IsType<IdleBodyBehaviour>(Scene.Puppet.BodyBehaviour);
			Play.Then("wait 1");
			Assert.True(ball.Body.isKinematic);
			Assert.True(Vector2.Distance(ball.transform.position, Baby.LeftHand.Transform.position) < 0.05f);
			Assert.False(Baby.HandsFull);
			Play.Then("down Bomb\nmove \"Right Hand\"\nwait 0.2\nmove \"Right Hand\"\nup");
			Assert.Equal("Bomb", Baby.RightHand.Toy.name);
			Assert.True(Baby.HandsFull);
			Assert.Equal("OnHandsFull", Face);
		}

		[Fact]
		public void OneDropFillsOneHandEvenWhereBothHandsReachIt() {
			Run(Wait);
			Toy bomb = Play.Get<Toy>("Bomb");
			// Both hands are moved onto the bomb and the drag end is called directly, without a
			// script; only the left hand takes the bomb.
			Baby.LeftHand.Transform.position = Baby.RightHand.Transform.position = bomb.transform.position;
			Scene.OnToyDragEnded(bomb);
			Assert.Same(bomb, Baby.LeftHand.Toy);
			Assert.Null(Baby.RightHand.Toy);
			Assert.False(Baby.HandsFull);
		}

		[Fact]
		public void DraggingAHeldToyFreesTheHand() {
			// Grabbing a held toy again frees the hand, gives the toy back to physics and makes
			// the baby reach again. Dropped at (512, 600), it ends more than 1 unit from the hand,
			// so the hand does not take it again.
			Run(Wait + "down Ball\n" + OntoLeftHand + "wait 0.5\ndown Ball");
			Toy ball = Play.Get<Toy>("Ball");
			Assert.Null(Baby.LeftHand.Toy);
			Assert.Null(ball.Hand);
			Assert.False(ball.Body.isKinematic);
			Assert.Equal("OnToyDraggedFromHand", Face);
			Assert.Same(ball.transform, Scene.Puppet.Target);
			Assert.IsType<ReachBodyBehaviour>(Scene.Puppet.BodyBehaviour);
			Play.Then("move 512 600\nwait 0.3\nup\nwait 0.2");
			Assert.True(Vector2.Distance(ball.transform.position, Baby.LeftHand.Transform.position) > 1f);
		}

		[Fact]
		public void AToyThrownOffTheScreenIsGoneAndTheBabyWatchingItIsSad() {
			Run(Wait);
			Toy bomb = Play.Get<Toy>("Bomb");
			// The mood and the observer are set before the throw, so the mood change and the face
			// it causes are both caught.
			Scene.Puppet.Mood = MoodKey.VeryHigh;
			var faces = new Faces();
			Scene.Puppet.AddObserver(faces);
			// The bomb is dragged to the right edge in 0.2 s. 2.5 s later it is destroyed and
			// removed from the container, the last non-Idle face is OnToyThrownOffScreen, the mood
			// is Neutral and the target is cleared.
			Play.Then("drag Bomb 1020 350 0.2\nwait 2.5");
			Assert.False(bomb);
			Assert.DoesNotContain(bomb, Scene.ToyContainer.Toys);
			Assert.Equal("OnToyThrownOffScreen", faces.Names.Last(n => n != "Idle"));
			Assert.Equal(MoodKey.Neutral, Scene.Puppet.Mood);
			Assert.Null(Scene.Puppet.Target);
		}

		[Fact]
		public void APokeShowsAtMostOnceIn0_8Seconds() {
			// Taps at 1.0, 1.5 and 1.8 s: the one 0.5 s after a poke shows nothing, and the one
			// 0.8 s after it shows a poke again.
			Run("wait 1\ntap Torso");
			Assert.Equal("OnPoke", Face);
			Play.Then("wait 0.5\ntap Torso");
			Assert.Equal("Idle", Face);
			Play.Then("wait 0.3\ntap Torso");
			Assert.Equal("OnPoke", Face);
		}

		[Fact]
		public void LeftAloneTheBabyGetsBoredAndDropsItsToys() {
			Run(Wait + "down Ball\n" + OntoLeftHand);
			Toy ball = Play.Get<Toy>("Ball");
			// With a Low mood the baby still holds the ball after 7 s. By 8.5 s it is bored, its
			// mood has jumped to VeryHigh, and the ball is dropped and back under physics.
			Scene.Puppet.Mood = MoodKey.Low;
			Play.Then("wait 7");
			Assert.Same(ball, Baby.LeftHand.Toy);
			Play.Then("wait 1.5");
			Assert.Equal("OnBored", Face);
			Assert.Equal(MoodKey.VeryHigh, Scene.Puppet.Mood);
			Assert.Null(Baby.LeftHand.Toy);
			Assert.False(ball.Body.isKinematic);
		}

		[Fact]
		public void TheCannonPutDownFiresItsBallsInTurnAndEachBurstsOffScreenOrOnAToy() {
			// The cannon is set down at (324, 110) at about 4.2 s. The first shot comes within 0.1
			// s, and the second 1.95–2.1 s after the first burst. After two rounds the right ball
			// is the current one and it is spent.
			var events = Run(Wait + "drag Cannon 324 110 0.2\nwait 4");
			CannonToy cannon = Play.Get<CannonToy>("Cannon");
			Assert.Equal(CannonState.On, cannon.State);
			var shots = events.Where(e => e.Text.StartsWith("sound Cannonball")).ToList();
			Assert.Equal(new[] { "Fired", "Exploded", "Fired", "Exploded" }, shots.Select(e => e.Text.Split(' ').Last()));
			Assert.InRange(shots[0].Time, 4.2f, 4.3f); // at once
			Assert.InRange(shots[2].Time - shots[1].Time, 1.95f, 2.1f);
			Assert.Same(cannon.RightBall, cannon.CurrentBall);
			Assert.False(cannon.RightBall.gameObject.activeSelf);
		}

		[Fact]
		public void ATappedCannonBallBurstsAtOnce() {
			Run(Wait + "drag Cannon 324 110 0.2");
			CannonToy cannon = Play.Get<CannonToy>("Cannon");
			// Where the left ball comes out, on the next physics step.
			Vector3 exit = cannon.Camera.WorldToScreenPoint(cannon.transform.TransformPoint(0.2f * Vector3.left));
			// The point is formatted with the invariant culture, so the script reads it as two
			// numbers. Tapping there bursts the left ball at once: it becomes current, turns
			// inactive and moves to the IgnoreCannon layer.
			Play.Then(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", exit.x, exit.y));
			Assert.Same(cannon.LeftBall, cannon.CurrentBall);
			Assert.False(cannon.LeftBall.gameObject.activeSelf);
			Assert.Equal(LayerMask.NameToLayer("IgnoreCannon"), cannon.LeftBall.gameObject.layer);
		}

		[Fact]
		public void TheBombPutDownCountsDownAndPopsItsTopAndStopsWhenPickedUp() {
			// The top rests on the bomb 0.3 above its centre, and pops out to 0.5.
			var events = Run(Wait + "drag Bomb 700 110 0.2\nwait 2.8");
			BombToy bomb = Play.Get<BombToy>("Bomb");
			Assert.Equal(BombState.On, bomb.State);
			Assert.InRange(events.At("sound Bomb"), 6.8f, 6.9f); // let go at 4.23 s: four lights and three blinks, 2.6 s
			Assert.True(Vector2.Distance(bomb.Top.transform.position, bomb.transform.position) > 0.45f);
			// Picking the bomb up turns it Off, sets the top's spring distance to 0, resets the
			// bottom animator to frame 0 and pulls the top back within 0.35 (its rest is 0.3).
			Play.Then("down Bomb\nwait 1");
			Assert.Equal(BombState.Off, bomb.State);
			Assert.Equal(0f, bomb.Top.SpringJoint.distance);
			Assert.Equal(0, bomb.Bottom.Animator.CurrentIndex);
			Assert.True(Vector2.Distance(bomb.Top.transform.position, bomb.transform.position) < 0.35f);
		}

		[Fact]
		public void TheCameraFitsThePileOnceItRestsAndToysHittingMakeSounds() {
			// Each print step logs "print <object> <member> = <value>". The first size is read at
			// 4 s, before any drag; the second after the block is laid on the cannon and left 4.5
			// s.
			var events = Run("wait 4\nprint Camera Camera.orthographicSize\nprint \"Toy Container\" ToyContainer.AnyToyHasMoved\n"
				+ "down Block\nmove 600 400\nmove 240 400\nwait 0.3\nup\nwait 4.5\nprint Camera Camera.orthographicSize");
			// The toys on the floor land in the first half second, and nothing has moved by 4 s.
			Assert.True(events.At("sound Hit Floor") < 0.5f); // the floor's toys land
			Assert.Contains(events, e => e.Text == "print Toy Container ToyContainer.AnyToyHasMoved = False");
			// The last word of each print line is the value, parsed with the invariant culture to
			// match how it was printed.
			var sizes = events.Where(e => e.Text.StartsWith("print Camera")).Select(e => float.Parse(e.Text.Split(' ').Last(), CultureInfo.InvariantCulture)).ToArray();
			Assert.InRange(sizes[0], 1.6f, 1.8f); // a low pile
			Assert.True(sizes[1] > sizes[0] + 0.05f); // the block on the cannon makes it taller
			Assert.Contains(events, e => e.Text == "sound Impact");
			Camera camera = Scene.CameraController.Camera;
			// The viewport's bottom edge stays at world y -2.4 while the camera zooms.
			Assert.Equal(-2.4f, camera.ViewportToWorldPoint(Vector3.zero).y, 3); // the bottom edge stays
		}

		[Fact]
		public void AToyFlickedFarOffLandsOnTheFloorAndGoes() {
			// The finger presses the Block, goes near the floor at the left, then jumps to (1020,
			// 400) and lets go. 16 s later nothing in the container is moving.
			Run(Wait + "down Block\nmove 100 80\nwait 0.1\nmove 1020 400\nup\nwait 16");
			Assert.False(Scene.ToyContainer.AnyToyIsMoving);
		}
	}
}
