using System.Linq;
using Babies.PuppetWorld;
using BabyPuppet;
using Host;
using SagoAudio;
using UnityEngine;
using Xunit;

namespace Tests {
	// PuppetWorld: 120 px to the unit, screen (512, 384) is world (0, 0). Robin stands at x -2 and Harvey at x 1 on the
	// floor (y -2.5); the socket on tile 0 is at (2.5, 0.5), screen (812, 444).
	public class PuppetWorldTests {
		const string Robin = "272 100", Harvey = "632 100", AtSocket = "812 460"; // a finger there holds the baby's origin on the socket

		static Baby Get(string baby) { return Play.Get<Baby>(baby + " Baby"); }
		static PuppetWorldTile Tile(int i) { return Play.Get<PuppetWorldTile>("Tile " + i); }
		static BabySocket Socket { get { return Play.Get<BabySocket>("Socket 0"); } }
		static string Face(string baby) { return Play.Get<Puppet>(baby).FaceBehaviour.name; }

		[Fact]
		public void DraggingTheBackgroundScrollsTheStripWhichGlidesOnAndWrapsItsTiles() {
			Play.Run("PuppetWorld", "wait 0.1");
			Assert.Equal(new[] { true, false, false, true }, Enumerable.Range(0, 4).Select(i => Tile(i).gameObject.activeSelf));
			float start = Tile(3).Center.x;
			Play.Then("drag 100 300 900 300 0.3"); // 6.67 units right
			float released = Tile(3).Center.x;
			Assert.InRange(released - start, 6f, 6.67f);
			Play.Then("wait 1.5");
			float glided = Tile(3).Center.x;
			Assert.True(glided > released + 1f);
			Play.Then("wait 0.5");
			Assert.Equal(glided, Tile(3).Center.x, 2);
			// Tile 0 went out on the right; tile 2, the strip's far end, came round on the left.
			Assert.Equal(new[] { false, false, true, true }, Enumerable.Range(0, 4).Select(i => Tile(i).gameObject.activeSelf));
			Assert.Equal(glided - PuppetWorldTile.Size.x, Tile(2).Center.x, 2);
		}

		[Fact]
		public void AViewOverEverySlotShowsEveryTileAroundTheCameraAndTheirSockets() {
			Play.Run("PuppetWorld", "");
			Camera.main.orthographicSize = 12.4f; // 33 units wide: from slot -2 to slot 1 of the four tiles
			Play.Then("wait 0.1");
			Assert.Equal(new[] { 6f, 17f, -17f, -6f }, Enumerable.Range(0, 4).Select(i => Mathf.Round(Tile(i).Center.x)));
			Assert.Equal(2, Play.Get<PuppetWorld>("PuppetWorld").EnabledSockets.Count);
		}

		[Fact]
		public void AGrabbedBabyLeavesItsSocketTrailsItsLimbsAndScrollsTheStripNearTheEdge() {
			Play.Run("PuppetWorld", "wait 0.1");
			Baby harvey = Get("Harvey");
			harvey.AttachToSocket(Socket);
			float tile = Tile(0).Center.x;
			Play.Then("down " + AtSocket + "\nmove 900 460");
			Assert.True(harvey.IsGrabbed);
			Assert.False(harvey.IsAttached);
			Assert.Null(Socket.Baby);
			Assert.Equal("Grab", Face("Harvey"));
			// Pulled right, the body trails: the torso leans back (counterclockwise).
			Play.Then("move 1000 460");
			Puppet puppet = Play.Get<Puppet>("Harvey");
			Assert.True(puppet.Torso.LocalRotation > 5f);
			Assert.Equal(tile, Tile(0).Center.x, 1); // the touch was the baby's alone (no more than a start of autoscroll)
			Play.Then("wait 0.5");
			Assert.True(Tile(0).Center.x < tile - 0.2f); // the strip brings in what lies right
			// Held below the floor, the baby stays on it.
			Play.Then("move 512 0\nwait 0.5");
			Assert.Equal(-2.5f, harvey.Position.y, 3);
		}

		[Fact]
		public void ALetGoBabyFallsAndLandsWithASpinThatGrowsWithTheDrop() {
			Play.Run("PuppetWorld", "wait 0.1");
			Baby robin = Get("Robin");
			Torso torso = Play.Get<Puppet>("Robin").Torso;
			float Drop(float height) {
				Play.Then("down " + Robin + "\nmove 272 " + (100 + 120 * height) + "\nwait 0.3\nup");
				Assert.False(robin.IsGrabbed);
				Assert.True(robin.Position.y > -2.5f + height / 2f);
				while (robin.Position.y > -2.5f) {
					Assert.Equal("Grab", Face("Robin"));
					Play.Then("wait 0.0167");
				}
				Assert.Equal("Land", Face("Robin"));
				float spin = torso.RadialVelocity;
				Play.Then("wait 0.3");
				return spin;
			}
			float high = Drop(3f), low = Drop(0.1f);
			Assert.True(high < low);
			Assert.True(low < 0f);
		}

		[Fact]
		public void ABabyDroppedSlowlyNearASocketSnapsInAndTheHintShowsWhileItIsNear() {
			Play.Run("PuppetWorld", "wait 0.1\ndown " + Robin + "\nwait 0.2");
			Transform hint = Play.Get<Transform>("Hint 0");
			Assert.Equal(0f, hint.localScale.x); // 5.3 units away
			Play.Then("move 850 430\nwait 0.5"); // under half a unit off
			Assert.True(hint.localScale.x > 0.5f);
			Play.Then("up");
			Baby robin = Get("Robin");
			Assert.True(robin.IsAttached);
			Assert.Same(robin, Socket.Baby);
			Assert.Equal(new Vector3(2.5f, 0.5f, 0f), robin.Transform.position);
			Assert.Equal("Attach", Face("Robin"));
			Play.Then("wait 0.5");
			Assert.True(hint.localScale.x < 0.01f);
			// Shown for a held baby near, hidden again when it goes.
			Play.Then("down " + Harvey + "\nmove 700 300\nwait 0.5");
			Assert.True(hint.localScale.x > 0.5f);
			Play.Then("move 100 100\nwait 0.5");
			Assert.True(hint.localScale.x < 0.01f);
		}

		[Fact]
		public void ASocketTakesOneStillBabyInItsRadiusAndOnlyOnAVisibleTile() {
			Play.Run("PuppetWorld", "wait 0.1");
			Baby robin = Get("Robin"), harvey = Get("Harvey");
			BabySocket socket = Socket;
			robin.AttachToSocket(socket);
			Vector3 at = socket.Transform.position + Vector3.back;
			harvey.Transform.position = at;
			Assert.False(socket.CanAttachBaby(harvey));
			robin.RemoveFromSocket();
			Assert.True(socket.CanAttachBaby(harvey));
			harvey.Velocity = new Vector2(0.06f, 0f);
			Assert.False(socket.CanAttachBaby(harvey));
			harvey.Velocity = Vector2.zero;
			harvey.Transform.position = at + new Vector3(0.8f, 0.7f, 0f);
			Assert.False(socket.CanAttachBaby(harvey));
			var world = Play.Get<PuppetWorld>("PuppetWorld");
			Assert.Contains(socket, world.EnabledSockets);
			Play.Then("drag 100 300 900 300 0.3\nwait 2");
			Assert.False(Tile(0).gameObject.activeSelf);
			Assert.DoesNotContain(socket, world.EnabledSockets);
		}

		[Fact]
		public void WithNoTargetFrameRateTheFaceAndItsVoiceKeepTheirOwnFrameRates() {
			Application.targetFrameRate = -1; // the engine's default, which PuppetWorld leaves as it is
			Play.Run("PuppetWorld", "wait 0.1");
			Puppet robin = Play.Get<Puppet>("Robin");
			var land = (FaceBehaviour)robin.FaceBehaviourController.GetBehaviour("Land");
			land.GetExpression(MoodKey.High).AudioAnimations[0].Frames.Add(new AudioAnimation.Frame { Elements = new[] { new AudioAnimationElement { AudioClip = Build.Clip("Robin Coo") } } });
			robin.Mood = MoodKey.High;
			var events = Play.Then("wait 0.6");
			// The old face plays out, 3 frames at 12 fps, before the voice; its second frame follows about 1/12 s later.
			float voice = events.At("sound Robin High Voice");
			Assert.True(voice > 0.3f);
			Assert.InRange(events.At("sound Robin Coo") - voice, 0.05f, 0.1f);
		}
	}
}
