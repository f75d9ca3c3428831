/*
 * Drives the Bath scene with scripted touches and some direct calls, and checks what the baby, the
 * lather, the hose, the toys and the sounds do. Play.Run starts Bath and plays a script of waits
 * in game seconds and down, move, up, tap or drag steps, each aimed at a named object or a screen
 * point. Play.Then continues from where the last script stopped. Play.Get and Play.Active find
 * objects between scripts. A sound shows up as a "sound" line because the AudioSource stub prints
 * one when a clip starts.
 */
using System.Linq;
using Babies.Bath;
using BabyPuppet;
using Host;
using SagoAudio;
using UnityEngine;
using Xunit;

namespace Tests {
	// Bath, started directly, shows its testing baby: Robin. Screen (512, 384) is world (0, 0); the water's surface is
	// at y = -1.5, and the lather sits on Robin's head.
	public class BathTests {
		/// <summary>
		/// At 100 px a unit around the centre (512, 384): (560 - 512) / 100 = 0.48 and (584 - 384)
		/// / 100 = 2.
		/// </summary>
		const string OverHead = "560 584"; // (0.48, 2): the nozzle held there pours onto the right of the head

		static Puppet Robin { get { return Play.Get<Puppet>("Robin"); } }
		static LatherPatch Lather { get { return Play.Get<LatherPatch>("Lather"); } }

		/// <summary>
		/// Single throws unless exactly one active AudioPlayer has the Scrub clip, so these reads
		/// also check that the scrub sound is not doubled.
		/// </summary>
		static float ScrubVolume { get { return Play.Active<AudioPlayer>().Single(p => p.Source.clip.name == "Scrub").Volume; } }

		[Fact]
		public void ScrubbingLathersTheHeadTrailsBubblesAndMakesTheBabyWinceUntilItStops() {
			Play.Run("Bath", "wait 1\ndrag Sponge Lather 0.5");
			Assert.InRange(Lather.Amount, 0.2f, 1f);
			Assert.NotEmpty(Play.Active<TubBubble>());
			Assert.True(ScrubVolume > 0.1f);
			Assert.Equal("OnWash", Robin.FaceBehaviour.name);
			Assert.IsType<AvoidBodyBehaviour>(Robin.BodyBehaviour);
			Assert.Same(Play.Get<Transform>("Sponge"), Robin.Target);
			// Once the drag has ended, 1.2 s is enough for the wince to end and for the scrub
			// sound to fade below 0.01.
			Play.Then("wait 1.2");
			Assert.Equal("OnWashEnd", Robin.FaceBehaviour.name);
			Assert.True(ScrubVolume < 0.01f);
		}

		[Fact]
		public void TheHoseRinsesTheLatherOffPushesTheHeadSplashesAndSpringsBack() {
			Play.Run("Bath", "wait 1");
			// The lather is set straight to full so the hose has something to rinse; 0.8 s of
			// spray then takes all of it off.
			Lather.Lather(1f);
			Play.Then("down Nozzle\nmove " + OverHead + "\nwait 0.8");
			Assert.Equal(0f, Lather.Amount);
			Assert.NotEmpty(Play.Active<TubBubble>());
			Assert.NotEmpty(Play.Active<HoseStreamParticle>());
			Assert.NotEmpty(Play.Active<HoseSplashParticle>());
			Assert.NotEmpty(Play.Active<HoseSprayParticle>());
			Assert.Equal("OnWash", Robin.FaceBehaviour.name);
			Assert.True(Robin.PanicLevel > 0.1f);
			Assert.True(Robin.BodyPartsByKey[BodyPartKey.Head].LocalRotation < -2f);
			AudioSet sounds = Play.Get<AudioSet>("Sound");
			Assert.True(sounds.IsPlaying("Hose Spray"));
			HoseNozzle nozzle = Play.Get<HoseNozzle>("Nozzle");
			// After letting go, 2.5 s lets the spray sound stop and lets the nozzle spring back to
			// hang 0.8 to 1.2 units under the anchor, level with it to one decimal place.
			Play.Then("up\nwait 2.5");
			Assert.False(sounds.IsPlaying("Hose Spray"));
			Vector2 anchor = Play.Get<HoseAnchor>("Hose Anchor").Position;
			Assert.Equal(anchor.x, nozzle.Position.x, 1);
			Assert.InRange(anchor.y - nozzle.Position.y, 0.8f, 1.2f);
		}

		[Fact]
		public void AGrabbedToyCheersTheBabyAndFloatsWhenDroppedInTheWater() {
			// Screen (400, 500) is world (-1.12, 1.16), above the water; the returned events hold
			// what was logged during this run.
			var events = Play.Run("Bath", "wait 1\ndown Toys\nmove 400 500\nwait 0.3");
			Assert.Contains("sound Pick Up Toy", events.Select(e => e.Text));
			Assert.True(Robin.Mood >= MoodKey.High);
			Assert.IsType<ReachBodyBehaviour>(Robin.BodyBehaviour);
			Assert.Equal("OnGrabItem", Robin.FaceBehaviour.name);
			Play.Then("up\nwait 2.5");
			// Player.Output holds everything logged so far, including the drop sound from the
			// second script.
			Assert.Contains("sound Drop Toy", Player.Output.ToString());
			Assert.Equal("OnSplashItem", Robin.FaceBehaviour.name);
			BathToy toy = Play.Get<BathToyStash>("Toys").CurrentToy;
			// Floating: the bottom rests up to 0.3 under the surface at -1.5, and the toy has all
			// but stopped.
			Assert.InRange(toy.Bottom.y, -1.8f, -1.5f);
			Assert.True(toy.Velocity.magnitude < 0.005f);
		}

		[Fact]
		public void AToyPushedOutOfViewIsSwappedAndTheSpongeComesBack() {
			Play.Run("Bath", "wait 1");
			BathToyStash stash = Play.Get<BathToyStash>("Toys");
			BathToy first = stash.CurrentToy;
			BathSponge sponge = Play.Get<BathSponge>("Sponge");
			Vector2 start = sponge.Position;
			// The toy goes to world (-6.12, -0.84) and the sponge to (6.88, -0.84), both beyond
			// the screen's edges at this scale; only this run's events are counted below.
			var events = Play.Run("Bath", "wait 1\ndrag Toys -100 300 0.5\nwait 2\ndrag Sponge 1200 300 0.5\nwait 2");
			stash = Play.Get<BathToyStash>("Toys");
			Assert.NotEqual(first.name, stash.CurrentToy.name);
			Assert.True(stash.CurrentToy.gameObject.activeSelf);
			Assert.Single(stash.GetComponentsInChildren<BathToy>());
			Assert.Equal(2, events.Count(e => e.Text == "sound Toy Emerge"));
			sponge = Play.Get<BathSponge>("Sponge");
			// start was taken in the first run, so this also relies on the sponge starting at the
			// same place in every run.
			Assert.Equal(start, sponge.Position);
			Assert.False(sponge.IsGrabbed);
		}

		[Fact]
		public void APokeOrBoredomMakesTheBabyLookUpIdle() {
			Play.Run("Bath", "wait 1\ntap Torso");
			Assert.Equal("OnPoke", Robin.FaceBehaviour.name);
			Assert.IsType<IdleBodyBehaviour>(Robin.BodyBehaviour);
			Assert.Null(Robin.Target);
			// A fresh run with no input: the face changes from OnGrabItem at 2.9 s to OnPoke by
			// 3.1 s through time alone.
			Play.Run("Bath", "wait 2.9");
			Assert.Equal("OnGrabItem", Robin.FaceBehaviour.name);
			Play.Then("wait 0.2");
			Assert.Equal("OnPoke", Robin.FaceBehaviour.name);
		}

		[Fact]
		public void TheSprayEasesInAtItsTriggerResponse() {
			Play.Run("Bath", "wait 0.5");
			// With the default trigger response, no spray particle has appeared 0.05 s after the
			// press; with the response set to 1 before the press, one has.
			Play.Then("down Nozzle\nwait 0.05");
			Assert.Empty(Play.Active<HoseSprayParticle>());
			Play.Run("Bath", "wait 0.5");
			Play.Get<HoseSprayController>("Spray").TriggerResponse = 1f;
			Play.Then("down Nozzle\nwait 0.05");
			Assert.NotEmpty(Play.Active<HoseSprayParticle>());
		}

		[Fact]
		public void AReusedSplashDropGrowsAgain() {
			Play.Run("Bath", "wait 0.1");
			HoseSplashController splash = Play.Get<HoseSplashController>("Splash");
			// Called outside any script, so exactly one splash drop is active right after.
			splash.SplashAt(Vector2.zero);
			HoseSplashParticle drop = Play.Active<HoseSplashParticle>().Single();
			Play.Then("wait 1");
			Assert.False(drop.gameObject.activeSelf);
			// After a second the drop is inactive, and the next splash takes that same object back
			// instead of making one; its Scale equals its TargetScale at once, and its BaseScale
			// passes 0.5 within 0.2 s.
			splash.SplashAt(Vector2.zero);
			Assert.Same(drop, Play.Active<HoseSplashParticle>().Single());
			Assert.Equal(drop.Scale, drop.TargetScale);
			Play.Then("wait 0.2");
			Assert.True(drop.BaseScale > 0.5f);
		}

		[Fact]
		public void LatherStaysBetweenNoneAndFullAndOnlyLatherTakenOffBubbles() {
			Play.Run("Bath", "wait 0.1");
			TubBubbleController bubbles = Play.Get<TubBubbleController>("Bubbles");
			LatherPatch lather = Lather;
			// Traced: 5 clamps to 1; -0.2 leaves 0.8, Bubble(null) makes nothing and
			// Bubble(bubbles) makes one bubble; -5 clamps to 0; a further -0.2 takes nothing off,
			// so the next Bubble adds none and, with no time passed, one bubble is still active.
			lather.Lather(5f);
			Assert.Equal(1f, lather.Amount);
			lather.Lather(-0.2f);
			lather.Bubble(null);
			lather.Bubble(bubbles);
			Assert.Single(Play.Active<TubBubble>());
			lather.Lather(-5f);
			Assert.Equal(0f, lather.Amount);
			lather.Lather(-0.2f);
			lather.Bubble(bubbles);
			Assert.Single(Play.Active<TubBubble>());
		}
	}
}
