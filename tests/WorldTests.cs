/*
 * Drives the World scene end to end: each test starts it with Play.Run, feeds further script lines
 * (tap, down, move, up, drag, wait) through Play.Then, and asserts on babies, camera, audio
 * volumes and the text of the events those calls return. The helpers turn world positions into
 * screen points through the main camera, so a script point is only right for where the camera
 * stands when the string is built. Until polls in quarter-second waits and then asserts, so a
 * condition that never holds fails the test instead of looping on. Tests that care which baby is
 * the hero set ActivityBabyChooser.ActiveBaby before Play.Run.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Babies.Activity;
using Babies.World;
using BabyPuppet;
using Host;
using MelvoRo;
using UnityEngine;
using Xunit;
using State = Babies.World.WorldBaby.WorldBabyState;

namespace Tests {
	// The World: Robin and Harvey start at x 5.5 and 9 (in shuffled order), the Bath trigger stands at 7.5 with its
	// hint; the floor is at y -2.6, the ground below it (screen y 30) is where a drag moves the hero.
	public class WorldTests {
		/// <summary>
		/// First throws when no baby has the name, as happens once the World has been left and
		/// WorldBaby.All is empty.
		/// </summary>
		static WorldBaby Baby(BabyName name) { return WorldBaby.All.First(b => b.BabyName == name); }
		/// <summary>
		/// Read on every use, so a reloaded scene's camera is picked up; inside this property
		/// Camera.main still names the type's static member.
		/// </summary>
		static Camera Camera { get { return Camera.main; } }

		// Plays waits of a quarter second until the condition holds, for at most the given seconds.
		static void Until(System.Func<bool> done, float seconds) {
			// The condition is checked before each wait, so 6 seconds gives at most 24 waits, and
			// none when it already holds.
			for (float t = 0f; t < seconds && !done(); t += 0.25f) Play.Then("wait 0.25");
			// Evaluated once more, so a condition that becomes true on the last wait still passes.
			Assert.True(done());
		}

		// A script point at a world point, through the main camera.
		static string At(Vector3 world) {
			// The result is in screen pixels; its depth is dropped below.
			Vector3 p = Camera.WorldToScreenPoint(world);
			// Invariant culture keeps a dot as the decimal mark, so the script reads "512.5" and
			// not "512,5" on any locale.
			return p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Aims at the middle of the current animation's bounds rather than at the baby's position,
		/// so the tap lands on the mesh being drawn.
		/// </summary>
		static string On(WorldBaby baby) { return At(baby.Mux.Animator.Bounds.center); }
		/// <summary>
		/// The fixed height lies just below the floor at -2.6, on the ground where a drag moves the
		/// hero.
		/// </summary>
		static string Ground(float x) { return At(new Vector3(x, -2.95f, 0f)); }
		static float Volume(string track) { return Play.Get<AudioSource>("Audio Source - " + track).volume; }

		// Drags along the ground, at most across the screen at a time, until the hero sits at x.
		static void CrawlTo(float x) {
			// Stops once the hero is within 0.3 m of x, after at most six drags.
			for (int i = 0; i < 6 && Mathf.Abs(WorldBaby.Hero.Position.x - x) > 0.3f; i++) {
				float cameraX = Camera.transform.position.x;
				// The drag ends at most 4 m from the camera so it stays on screen; with the camera
				// at 6 and x at 15.5 the first drag goes to 10, and later rounds go on from
				// wherever the camera has followed to.
				Play.Then("drag " + Ground(WorldBaby.Hero.Position.x) + " " + Ground(Mathf.Clamp(x, cameraX - 4f, cameraX + 4f)) + " 0.2");
				// The next drag waits for the hero to sit, up to 5 s, so it starts from where the
				// crawl ended.
				Until(() => WorldBaby.Hero.State == State.Sitting, 5f);
			}
		}

		// The baby that starts on the left (5.5 m) made the hero with a tap.
		static WorldBaby LeftHero() {
			// Sorting by x picks the left baby whichever order the start shuffled them into.
			WorldBaby left = WorldBaby.All.OrderBy(b => b.Position.x).First();
			Play.Then("tap " + On(left));
			return left;
		}

		[Fact]
		public void TheActiveBabyIsTheHeroTheCameraStandsOnItAndTheMusicMixesByRegion() {
			ActivityBabyChooser.ActiveBaby = BabyName.Robin;
			var events = Play.Run("World", "wait 0.5");
			Assert.Same(Baby(BabyName.Robin), WorldBaby.Hero);
			// Compared to three decimals: the camera centres on the hero at the start.
			Assert.Equal(WorldBaby.Hero.Position.x, Camera.transform.position.x, 3);
			Assert.Contains(events, e => e.Text == "sound World Main Theme");
			Assert.InRange(Volume("Main"), 0.9f, 1f);
			Assert.Equal(0f, Volume("Outdoor"));
			// Toward the garden: the home theme fades out and the outdoor one in.
			Play.Then("down 1000 30");
			Until(() => Camera.transform.position.x > 14.5f, 6f);
			Assert.InRange(Volume("Main"), 0f, 0.3f);
			Assert.InRange(Volume("Outdoor"), 0.3f, 1f);
		}

		[Fact]
		public void TheHeroCrawlsToTheFingerTheCameraFollowsAndPastTheEdgeEverythingWraps() {
			Play.Run("World", "wait 0.2");
			WorldBaby hero = WorldBaby.Hero;
			float x = hero.Position.x, cameraX = Camera.transform.position.x;
			Play.Then("drag " + Ground(x) + " " + Ground(x + 3f) + " 0.2");
			// Read straight after the drag: the crawl has already started, in the fast state.
			Assert.Equal(State.CrawlingFast, hero.State);
			Play.Then("wait 1.5");
			Assert.Equal(State.Sitting, hero.State);
			// A 3 m drag ends within 0.1 m of its target.
			Assert.InRange(hero.Position.x, x + 2.9f, x + 3.1f);
			Assert.True(Camera.transform.position.x > cameraX);

			var hardWraps = new List<int>();
			// Subscribed before the crawl so the wrap is recorded; each hard wrap adds its dx.
			Play.Get<WrapController>("Wrap Controller").OnHardWrap += (dx, dy) => hardWraps.Add(dx);
			// A held finger near the left edge makes the hero crawl left past the world's edge.
			Play.Then("down 5 30");
			Until(() => hardWraps.Count > 0, 6f);
			// Lifting the finger stops the crawl before the counts are checked.
			Play.Then("up\nwait 0.5");
			// Exactly one hard wrap, with dx 1.
			Assert.Equal(new[] { 1 }, hardWraps);
			cameraX = Camera.transform.position.x;
			// After the wrap the camera stands within the last 8 m of the world.
			Assert.InRange(cameraX, Game.WidthInMeters - 8f, Game.WidthInMeters);
			// The hero stays within 4.3 m of the camera across the wrap.
			Assert.InRange(hero.Position.x - cameraX, -4.3f, 4.3f);
			// The Bath trigger (at 7.5) and the hills and clouds are shown at their copies beside the camera.
			Assert.Equal(7.5f + Game.WidthInMeters, Play.Get<Transform>("Bath").position.x, 2);
			// Each wrapped child lies within half the world's width, plus 1 m, of the camera.
			foreach (string layer in new[] { "Hills", "Clouds" })
				foreach (Wrap wrap in Play.Get<Transform>(layer).GetComponentsInChildren<Wrap>())
					Assert.InRange(wrap.Transform.position.x - cameraX, -Game.WidthInMeters / 2f - 1f, Game.WidthInMeters / 2f + 1f);
		}

		[Fact]
		public void ATappedBabyBecomesTheHeroAndCheers() {
			ActivityBabyChooser.ActiveBaby = BabyName.Robin;
			Play.Run("World", "wait 0.3");
			WorldBaby harvey = Baby(BabyName.Harvey);
			Play.Then("tap " + On(harvey));
			Assert.Same(harvey, WorldBaby.Hero);
			// The tap sets the state and the animation at once, with no wait.
			Assert.Equal(State.Happy, harvey.State);
			Assert.Equal("Happy", harvey.Mux.Animator.name);
			Play.Then("wait 0.6");
			// After 0.6 s the cheer is over and the baby sits again.
			Assert.Equal(State.Sitting, harvey.State);
		}

		[Fact]
		public void ALiftedBabyIsCarriedThenFallsLandsAndShakesItOff() {
			Play.Run("World", "wait 0.3");
			WorldBaby hero = WorldBaby.Hero;
			Vector3 start = hero.Position;
			// Pressing on the hero and moving up 1 m and then 2.5 m lifts it; the finger stays
			// down through the wait.
			Play.Then("down " + On(hero) + "\nmove " + At(start + new Vector3(0f, 1f, 0f)) + "\nmove " + At(start + new Vector3(0.2f, 2.5f, 0f)) + "\nwait 0.5");
			Assert.Equal(State.Carrying, hero.State);
			Assert.True(hero.Position.y > start.y + 1f);
			Assert.True(hero.CarryDiaper.gameObject.activeSelf);
			// The carry diaper is shown and has grown past a scale of 0.1.
			Assert.True(hero.CarryDiaper.localScale.y > 0.1f);
			Play.Then("up");
			// Letting go moves it to Dropped at once.
			Assert.Equal(State.Dropped, hero.State);
			Until(() => hero.State == State.ShakeItOff, 1.5f);
			// It lands back on its starting height, to three decimals.
			Assert.Equal(start.y, hero.Position.y, 3);
			Assert.Equal("DropShakeOff", hero.Mux.Animator.name);
			Until(() => hero.State == State.Sitting, 1f);
		}

		[Fact]
		public void ATriggerTappedOrABabyDroppedOnItGoesToItsActivityAndTheWorldComesBackAsItWas() {
			ActivityBabyChooser.ActiveBaby = BabyName.Harvey;
			var events = Play.Run("World", "wait 0.3");
			Assert.True(Play.Get<ActivityHint>("Bath Hint").IsShowing);
			Assert.Contains(events, e => e.Text == "sound Bath Hint");
			// A trigger whose hint is hidden (the hero is far away) does nothing.
			Play.Then("tap \"Diaper Trigger\"\nwait 0.2");
			// Even after 0.2 s no trigger is navigating.
			Assert.False(ActivityTrigger.IsAnyNavigating);

			// An activity scene with a Continue button stands in for the Bath.
			var bath = Play.Get<ActivityTrigger>("Bath Trigger");
			bath.ActivityScene.LevelName = "PuppetSetup";
			GameObject world = Play.Get<WorldSceneController>("World").gameObject;
			WorldBaby robin = Baby(BabyName.Robin);
			// Tapping Robin makes her the hero; 0.6 s lets her cheer end.
			Play.Then("tap " + On(robin) + "\nwait 0.6");
			// Snapshot taken before leaving, to compare with the positions after coming back.
			var positions = WorldBaby.All.ToDictionary(b => b.BabyName, b => b.Position);
			Play.Then("tap \"Bath Trigger\"");
			// Tapping the trigger makes the hero the active baby straight away.
			Assert.Equal(BabyName.Robin, ActivityBabyChooser.ActiveBaby);
			Play.Then("wait 1");
			// After 1 s the World's root is inactive and no WorldBaby is left.
			Assert.False(world.activeSelf);
			Assert.Empty(WorldBaby.All);
			// The Dress scene takes a photo of the baby.
			var photo = new Texture { name = "Robin's photo" };
			BabyPhoto.SetPhoto(BabyName.Robin, photo);
			// Continue and Confirm take the activity scene back to the World.
			Play.Then("wait 1\ntap Continue\nwait 0.3\ntap Confirm\nwait 1.5");
			Assert.True(world.activeSelf);
			Assert.Equal(WorldSceneController.SceneControllerState.Normal, WorldSceneController.Current.State);
			Assert.Equal(ActivityTrigger.ActivityTriggerState.Waiting, bath.State);
			// Every baby is back exactly where it sat before the trip.
			Assert.Equal(positions, WorldBaby.All.ToDictionary(b => b.BabyName, b => b.Position));
			Assert.True(Play.Get<Transform>("Robin Photo").gameObject.activeSelf);
			// The photo set while away is the very texture on Robin's photo.
			Assert.Same(photo, Play.Get<Renderer>("Robin Photo").material.mainTexture);

			// Robin carried over the trigger and let go there: off to the activity again, and back.
			Vector3 at = robin.Position;
			// Robin is lifted as in the carry test, with the finger still down.
			Play.Then("down " + On(robin) + "\nmove " + At(at + new Vector3(0f, 1f, 0f)) + "\nmove " + At(at + new Vector3(0.2f, 2.5f, 0f)));
			// The finger moves over the trigger at 7.5 and waits there before letting go.
			Play.Then("move " + At(new Vector3(7.5f, 0f, 0f)) + "\nwait 1\nup");
			Assert.True(bath.IsNavigating);
			// This trip waits 2 s before Continue.
			Play.Then("wait 2\ntap Continue\nwait 0.3\ntap Confirm\nwait 1.5");
			Assert.True(world.activeSelf);
			// Reading the photo leaves it for the next visit.
			Assert.True(Play.Get<Transform>("Robin Photo").gameObject.activeSelf);
			// The default picture is hidden while the photo shows.
			Assert.False(Play.Get<Transform>("Robin Default Picture").gameObject.activeSelf);
		}

		[Fact]
		public void BabiesLeftAloneWanderAndInTheSleepingAreaGoToSleepUntilATouchWakesThem() {
			Play.Run("World", "wait 0.2");
			WorldBaby hero = WorldBaby.Hero, other = WorldBaby.All.First(b => b != hero);
			float otherX = other.Position.x;
			// Takes the hero well away from the other baby, which is then left alone.
			CrawlTo(15.5f);
			// The other, sitting alone for 4 s, crawls off; a tap stops it.
			Until(() => other.State == State.Crawling, 3f);
			// Half a second of crawling so it has moved before the tap stops it.
			Play.Then("wait 0.5\ntap " + On(other));
			Assert.Equal(State.Sitting, other.State);
			// The other baby ended more than 0.3 m from where it started.
			Assert.True(Mathf.Abs(other.Position.x - otherX) > 0.3f);
			// From 5 s on, a baby sitting in the sleeping area crawls to a free bed and goes to sleep.
			Until(() => hero.State == State.Sleeping, 4f);
			Assert.Contains("Sleep", hero.Mux.Animator.name);
			// The sleeping hero holds one of the area's spots.
			Assert.True(Play.Get<SleepingArea>("Sleeping Area").SleepingSpots.Any(s => s.IsOccupied));
			Play.Then("tap " + On(hero));
			Assert.Equal(State.Sitting, hero.State);
			// Waking frees the spot.
			Assert.False(Play.Get<SleepingArea>("Sleeping Area").SleepingSpots.Any(s => s.IsOccupied));
		}

		[Fact]
		public void ATouchableCyclesItsEventsSoTheFlowerBloomsAndWilts() {
			Play.Run("World", "wait 0.3");
			var flower = Play.Get<Flower>("Flower");
			Assert.Equal(Flower.FlowerState.Inactive, flower.State);
			Assert.False(flower.Visuals.gameObject.activeSelf);
			// The first tap starts the flower; 1.5 s brings it to Active at about full scale.
			Play.Then("tap \"Watering Can\"\nwait 1.5");
			Assert.Equal(Flower.FlowerState.Active, flower.State);
			Assert.True(flower.Visuals.gameObject.activeSelf);
			Assert.InRange(flower.Visuals.localScale.x, 0.9f, 1.1f);
			Play.Then("tap \"Watering Can\"\nwait 0.3");
			// The second tap wilts it within 0.3 s.
			Assert.Equal(Flower.FlowerState.Inactive, flower.State);
			Assert.False(flower.Visuals.gameObject.activeSelf);
			Play.Then("tap \"Watering Can\"");
			// The third tap starts the cycle over, read at once while it is still Activating.
			Assert.Equal(Flower.FlowerState.Activating, flower.State);
		}

		[Fact]
		public void TheGateFiresOnEntryAtMostEveryTwoSecondsAndABumpedLadleSwingsAndSounds() {
			Play.Run("World", "wait 0.2");
			WorldBaby hero = LeftHero();
			var flower = Play.Get<Flower>("Gate Flower");
			var ladle = Play.Get<Transform>("Ladle");
			// Through the gate (at 3.5) to the ladle (at 2): the gate's flower blooms, the ladle is knocked.
			Play.Then("wait 2\ndrag " + Ground(hero.Position.x) + " " + Ground(2f) + " 0.2");
			while (hero.Position.x > 2.05f) Play.Then("wait 0.05");
			// Passing the gate has set the flower going.
			Assert.NotEqual(Flower.FlowerState.Inactive, flower.State);
			// Time of the gate's last event, for the two-second check below.
			float fired = Play.Get<SimpleSensor>("Gate").LastInvokeTime;
			// Straight back into the gate: no second event so soon; one after two seconds.
			Play.Then("drag " + Ground(hero.Position.x) + " " + Ground(5.5f) + " 0.2");
			while (hero.Position.x < 2.5f) Play.Then("wait 0.05");
			// The hero re-entered the gate less than 2 s after its last event.
			Assert.True(Time.time < fired + 2f);
			Until(() => hero.State == State.Sitting, 2f);
			// No second event came, so the flower was not taken on to Inactive.
			Assert.NotEqual(Flower.FlowerState.Inactive, flower.State);
			Assert.NotEqual(0f, ladle.eulerAngles.z);
			// Player.Output collects the text of every event so far.
			Assert.Contains("sound Ladle Clank", Player.Output.ToString());
			Play.Then("wait 0.5");
			CrawlTo(2f);
			// Crossing the gate again later fires its next event, which leaves the flower
			// Inactive.
			Assert.Equal(Flower.FlowerState.Inactive, flower.State);
		}

		[Fact]
		public void ADraggedLadleSwingsAfterTheFingerAndSounds() {
			Play.Run("World", "wait 0.2");
			LeftHero();
			// Pressing on the ladle's art and moving to (3, -0.9) drags it.
			Play.Then("wait 0.5\ndown \"Ladle Art\"\nmove " + At(new Vector3(3f, -0.9f, 0f)) + "\nwait 0.3");
			Assert.Contains("sound Ladle Clank", Player.Output.ToString());
			// The ladle has swung between 5 and 90 degrees.
			Assert.InRange(Play.Get<Transform>("Ladle").eulerAngles.z, 5f, 90f);
		}

		[Fact]
		public void TheMirrorballSpinsItsReflectionsHalfAsManyOnASlowDevice() {
			Play.Run("World", "wait 0.5");
			var ball = Play.Get<Transform>("Mirrorball");
			MirrorballProjection[] shinies = ball.GetComponentsInChildren<MirrorballProjection>();
			// Twenty reflections on a normal device.
			Assert.Equal(20, shinies.Length);
			float turn = ball.localEulerAngles.y;
			Vector3 spot = shinies[0].Visuals.position;
			Play.Then("wait 0.1");
			// A tenth of a second turns the ball 9 degrees, 90 degrees a second, checked to one
			// decimal.
			Assert.Equal(turn + 9f, ball.localEulerAngles.y, 1);
			// The first reflection has moved with the turn.
			Assert.NotEqual(spot, shinies[0].Visuals.position);
			Assert.Contains(shinies, s => s.MeshRenderer.enabled);

			// Reloads the World; the GL answer is given before the wait, so the new scene reads
			// it.
			Assert.True(Scenes.Start("World"));
			AndroidJavaObject.Answer("android.opengl.GLES10", "glGetString", "PowerVR SGX 540");
			Play.Then("wait 0.1");
			// With this renderer string answered, the ball carries 10 reflections, half of 20.
			Assert.Equal(10, Play.Get<Transform>("Mirrorball").GetComponentsInChildren<MirrorballProjection>().Length);
		}

		[Fact]
		public void AColliderIsSeenFromAPointUnlessAnotherStandsBetween() {
			// An empty script only starts the scene.
			Play.Run("World", "");
			// Both colliders start at the origin; the wall is then moved 5 m up.
			Collider target = new GameObject("Target").AddComponent<Collider>(), wall = new GameObject("Wall").AddComponent<Collider>();
			wall.transform.position = new Vector3(0f, 5f, 0f);
			// From (3, 0, 0) nothing stands between the point and the target.
			Assert.True(Game.HitTest(target, new Vector3(3f, 0f, 0f)));
			// From (0, 8, 0) the wall at y 5 lies on the line to the target.
			Assert.False(Game.HitTest(target, new Vector3(0f, 8f, 0f)));
		}

		[Fact]
		public void ThePaintingLoadsWhenSeenAndUnloadsWhenNot() {
			Play.Run("World", "wait 0.2");
			GameObject placeholder = Play.Get<Transform>("Gallery Placeholder").gameObject;
			// Loaded means a live object named "Painting(Clone)" exists.
			System.Func<bool> loaded = () => Player.LiveObjects().Any(g => g.name == "Painting(Clone)");
			Assert.False(loaded());
			// Near 14.5 the gallery comes into view.
			CrawlTo(14.5f);
			Until(loaded, 1f);
			Assert.False(placeholder.activeSelf);
			// The loaded painting hangs under the Gallery.
			Assert.Equal("Gallery", Play.Get<Transform>("Painting(Clone)").parent.name);
			// At 6 the gallery is out of view again; within 1 s the painting is gone and the
			// placeholder is back.
			CrawlTo(6f);
			Until(() => !loaded(), 1f);
			Assert.True(placeholder.activeSelf);
		}

		[Fact]
		public void TheFingerHintShowsAfterAWhileWithoutTouchesAndGoesOnTheNext() {
			Play.Run("World", "wait 0.5");
			var hint = Play.Get<MovementHintController>("Finger Hint");
			// Hidden at 0.5 s without touches.
			Assert.Equal(MovementHintController.MovementHintControllerState.Hidden, hint.State);
			Play.Then("wait 1.5");
			// Shown by 2 s, with the finger more than half opaque.
			Assert.Equal(MovementHintController.MovementHintControllerState.Showing, hint.State);
			Assert.True(Play.Get<Renderer>("Finger").sharedMaterial.color.a > 0.5f);
			// Any tap hides it, and the finger's alpha drops to zero within 0.5 s.
			Play.Then("tap 512 30\nwait 0.5");
			Assert.Equal(MovementHintController.MovementHintControllerState.Hidden, hint.State);
			Assert.Equal(0f, Play.Get<Renderer>("Finger").sharedMaterial.color.a);
		}

		[Fact]
		public void HomeClearsTheSavedStateAndGoesToTheTitle() {
			Play.Run("World", "wait 0.5");
			// A photo is set so its clearing can be checked.
			BabyPhoto.SetPhoto(BabyName.Robin, new Texture());
			Play.Then("tap \"Home Button\"\nwait 1.5");
			string output = Player.Output.ToString();
			// Both the navigate event and the Title scene load appear in the output.
			Assert.Contains("navigate Title", output);
			Assert.Contains("scene Title", output);
			Assert.Null(BabyPhoto.GetPhoto(BabyName.Robin));
			// What the World saved while it went is dropped too.
			Assert.True(WorldState.Current.IsSavingSuspended);
			// Saving is suspended, and restoring Robin's world state yields nothing.
			Assert.Null(WorldState.Current.Restore(WorldBaby.MakeWorldStateKey(BabyName.Robin), false));
		}

		[Fact]
		public void ATriggerIdlesThroughItsSequencesAndTheOneThatExitsOnTheHintLeavesWhenTheHintShows() {
			Play.Run("World", "wait 0.3");
			var mux = Play.Get<MeshAnimatorMultiplexer>("Bath Animations");
			var hint = Play.Get<ActivityHint>("Bath Hint");
			// Starts on the idle sequence.
			Assert.Equal("Bath Idle", mux.Animator.name);
			// Idle passes to the turn within 4.5 s, then to waiting within 1 s.
			Until(() => mux.Animator.name == "Bath Turn", 4.5f);
			Until(() => mux.Animator.name == "Bath Waiting", 1f);
			// The hint showed before this idle began: it waits for the hint to hide (the hero goes away) and show again.
			Play.Then("down 1000 30");
			Until(() => !hint.IsShowing, 5f);
			Play.Then("up\nwait 0.5");
			// Waiting goes on while the hint is hidden.
			Assert.Equal("Bath Waiting", mux.Animator.name);
			// Dragging from the ground to the trigger brings the hero back.
			Play.Then("drag 512 30 \"Bath Trigger\" 0.2");
			Until(() => hint.IsShowing, 4f);
			Until(() => mux.Animator.name == "Bath Turn", 1f);
			// Once the hint shows, waiting leaves by the turn and returns to idle.
			Until(() => mux.Animator.name == "Bath Idle", 1f);
		}

		[Fact]
		public void ATriggerTappedWithItsHintShowingPlaysItsSelectedLoopFromTheIdlesExitFrameBeforeTheActivityComes() {
			Play.Run("World", "wait 0.5");
			// The Diaper hint is not showing, so its tap navigates nowhere.
			Assert.DoesNotContain(Play.Then("tap \"Diaper Trigger\""), e => e.Text.StartsWith("navigate"));
			var mux = Play.Get<MeshAnimatorMultiplexer>("Bath Animations");
			// The navigate event comes with the tap itself.
			Assert.Contains(Play.Then("tap \"Bath Trigger\""), e => e.Text == "navigate Bath");
			// The idle keeps playing just after the tap.
			Assert.Equal("Bath Idle", mux.Animator.name);
			// No scene load during the first 0.5 s.
			Assert.DoesNotContain(Play.Then("wait 0.5"), e => e.Text == "scene Bath");
			Assert.Equal("Bath Selected", mux.Animator.name);
			// The idle stopped on frame 4, where the selected loop takes over.
			Assert.Equal(4, Play.Get<MeshAnimator>("Bath Idle").CurrentIndex);
			// The Bath scene loads during the next 0.5 s.
			Assert.Contains(Play.Then("wait 0.5"), e => e.Text == "scene Bath");
		}

		[Fact]
		public void ABabysSittingVoiceIsTheNextEachTimeAndOffScreenFadesWithTheDistance() {
			ActivityBabyChooser.ActiveBaby = BabyName.Robin;
			var events = Play.Run("World", "wait 0.3");
			WorldBaby robin = Baby(BabyName.Robin), harvey = Baby(BabyName.Harvey);
			events.AddRange(Play.Then("tap " + On(robin) + "\nwait 0.5"));
			// Robin's first two distinct sounds are a coo and then a babble.
			Assert.Equal(new[] { "sound Robin Coo", "sound Robin Babble" }, events.Select(e => e.Text).Where(t => t.StartsWith("sound Robin")).Distinct());
			// Robin crawls on away from Harvey, whose voice fades as it goes off screen and is silent when it sits far off.
			var volumes = new Dictionary<SagoAudio.AudioPlayer, float>();
			// The finger goes to the side away from Harvey: the right edge if Harvey is on the
			// left, else the left edge.
			Play.Then("down " + (harvey.Position.x < robin.Position.x ? "1000" : "24") + " 30");
			Until(() => {
				// TryAdd keeps the first volume seen for each of Harvey's players.
				foreach (var p in Play.Active<SagoAudio.AudioPlayer>()) if (p.name.StartsWith("Audio Player Harvey")) volumes.TryAdd(p, p.Volume);
				// Stops once a Harvey player is silent, within 12 s.
				return volumes.ContainsValue(0f);
			}, 12f);
			// The first player recorded was at full volume.
			Assert.Equal(1f, volumes.Values.First());
			// At least one was heard partly faded.
			Assert.Contains(volumes.Values, v => v > 0f && v < 1f);
			// The recorded volumes never rise from one player to the next.
			Assert.Equal(volumes.Values.OrderByDescending(v => v), volumes.Values);
		}
	}
}
