/*
 * Drives the Food scene through text scripts and checks how the baby, the bowls, the blobs, the
 * splats and the towel react. Each test starts the scene with Play.Run and a first script, then
 * adds steps with Play.Then, so every step sees the state the last one left. The static properties
 * call Play.Get on every read, so they always show the scene as it is now. The helpers turn screen
 * points into script lines: Lift presses on a resting blob and raises it, ToMouth and Fling finish
 * the gesture, and Printed and Splats read what the scene has logged or left behind.
 */
using System;
using System.Linq;
using Babies.Food;
using BabyPuppet;
using Host;
using UnityEngine;
using Xunit;

namespace Tests {
	// Food, started directly, shows its testing baby, Harvey. The three bowls are settled with their food 5.5 s in: one
	// the baby wants (High or VeryHigh), one Neutral, one not wanted (VeryLow or Low).
	public class FoodTests {
		static FoodSceneController Scene { get { return Play.Get<FoodSceneController>("Food"); } }
		static Puppet Harvey { get { return Play.Get<Puppet>("Harvey"); } }
		static string Face { get { return Harvey.FaceBehaviour.name; } }
		/// <summary>
		/// The wanted bowl comes from the PuppetMaster, while Neutral and Unwanted take the first
		/// bowl whose mood matches; First throws when nothing matches, so these only work once all
		/// three bowls are settled.
		/// </summary>
		static BowlController Wanted { get { return Scene.PuppetMaster.WantedBowl; } }
		static BowlController Neutral { get { return Scene.Bowls.First(b => b.FoodMood == MoodKey.Neutral); } }
		/// <summary>
		/// Unwanted relies on VeryLow and Low ordering below Neutral, the same ordering the range
		/// checks in the first test use.
		/// </summary>
		static BowlController Unwanted { get { return Scene.Bowls.First(b => b.FoodMood < MoodKey.Neutral); } }
		/// <summary>
		/// A blob counts only if it is active and not in the air, so blobs already eaten, lost or
		/// flying are skipped; First throws once a bowl has no resting blob left.
		/// </summary>
		static FoodBlob Blob(BowlController bowl) { return bowl.FoodBlobs.First(b => b.gameObject.activeSelf && !b.IsInAir); }
		/// <summary>
		/// Each splat on the face is a child of "Food Splats", so the child count is the number of
		/// splats.
		/// </summary>
		static int Splats { get { return Play.Get<Transform>("Food Splats").childCount; } }
		static Vector2 Mouth { get { return Scene.FaceFoodOverlay.MouthSocket.Transform.position; } }

		// Whether the output so far holds a line with that text.
		static bool Printed(string text) { return Player.Output.ToString().Split('\n').Any(l => l.Trim().EndsWith(" " + text)); }

		/// <summary>
		/// Formats a point as "x y" with the invariant culture, so 712.5 is always written with a
		/// dot, whatever the machine's culture.
		/// </summary>
		static string At(Vector2 p) { return FormattableString.Invariant($"{p.x} {p.y}"); }

		// Takes a blob out of its bowl and holds it, the finger 100 px above the bowl.
		static FoodBlob Lift(BowlController bowl) {
			FoodBlob blob = Blob(bowl);
			Vector2 p = Script.ScreenPoint(blob.gameObject);
			// Up is +y in screen points. The 0.3 s wait lets the scene react to the lifted blob
			// before the caller checks the face and body.
			Play.Then("down " + At(p) + "\nmove " + At(p + 100f * Vector2.up) + "\nwait 0.3");
			return blob;
		}

		// Brings the held blob to the mouth as the baby moves, until they meet.
		static void ToMouth(FoodBlob blob) {
			// The mouth moves with the baby, so each pass moves the finger to where the socket is
			// now and waits 0.1 s. It stops within 0.05 units or after 30 passes (3 s), and it
			// does not assert that they met.
			for (int i = 0; i < 30 && Vector2.Distance(blob.Transform.position, Mouth) > 0.05f; i++) Play.Then("move MouthSocket\nwait 0.1");
		}

		// Flings the held blob at the face: from down on the right, a jump of the finger onto the face, let go.
		static void Fling() { Play.Then("move 712 300\nwait 0.5\nmove \"Face Food Overlay\"\nwait 0.05\nup\nwait 0.2"); }

		[Fact]
		public void TheBowlsSlideInOneByOneWithTheirMoodsAndTheirFoodDropsIn() {
			// Bowls come in at 2.5, 3.5 and 4.5 s, so at 2.55 s only the first has arrived and the
			// baby is looking at it with that bowl's mood.
			Play.Run("Food", "wait 2.55");
			Assert.Equal("Interested", Face);
			Assert.Same(Scene.Bowls[0].Transform, Harvey.Target);
			Assert.Equal(Scene.Bowls[0].FoodMood, Harvey.Mood);
			Play.Then("wait 3.5");
			// Each trimmed output line starts with its time, so the first three characters give
			// "2.5", "3.5" and "4.5", one bowl a second.
			string[] bowlsIn = Player.Output.ToString().Split('\n').Where(l => l.EndsWith(" sound BowlsIn")).ToArray();
			Assert.Equal(new[] { "2.5", "3.5", "4.5" }, bowlsIn.Select(l => l.Trim().Substring(0, 3)));
			Assert.Equal(3, Scene.Bowls.Select(b => b.FoodType).Distinct().Count());
			// Sorted, the moods are one of VeryLow/Low, then Neutral, then High/VeryHigh, and the
			// highest must belong to the PuppetMaster's wanted bowl.
			MoodKey[] moods = Scene.Bowls.Select(b => b.FoodMood).OrderBy(m => m).ToArray();
			Assert.InRange(moods[0], MoodKey.VeryLow, MoodKey.Low);
			Assert.Equal(MoodKey.Neutral, moods[1]);
			Assert.Equal(moods[2], Wanted.FoodMood);
			Assert.InRange(moods[2], MoodKey.High, MoodKey.VeryHigh);
			for (int i = 0; i < 3; i++) {
				BowlController bowl = Scene.Bowls[i];
				// Once it has slid in, each bowl sits within 0.01 units of its slot's table
				// position, with four blobs resting between 0.1 below and 0.3 above it.
				Assert.InRange(Vector3.Distance(Scene.BowlSlots[i].TablePosition.position, bowl.Transform.position), 0f, 0.01f);
				Assert.Equal(4, bowl.FoodBlobs.Count);
				Assert.All(bowl.FoodBlobs, b => Assert.InRange(b.DistanceFromBowl, -0.1f, 0.3f));
			}
		}

		[Fact]
		public void APickedUpBlobFollowsTheFingerAndTheBabyWantsOrAvoidsItByTheBowlsMood() {
			Play.Run("Food", "wait 5.5");
			FoodBlob blob = Blob(Wanted);
			// Pressing on a blob grabs it at once, with no wait, and plays the PickUp sound.
			Play.Then("down " + At(Script.ScreenPoint(blob.gameObject)));
			Assert.True(Printed("sound PickUp"));
			Assert.True(blob.IsGrabbed);
			Assert.Equal("Interested", Face);
			Play.Then("move 512 200\nwait 0.5");
			// After 0.5 s with the finger at screen (512, 200), the blob sits at world (0, -1.84),
			// give or take 0.01.
			Assert.InRange(Vector2.Distance(new Vector2(0f, -1.84f), blob.Transform.position), 0f, 0.01f);
			Assert.Equal(("WantFood", "Reach", Wanted.FoodMood), (Face, Harvey.BodyBehaviour.name, Harvey.Mood));
			Assert.Same(blob.Transform, Harvey.Target);
			Play.Then("up\nwait 1");
			// The mood is forced to VeryLow after the bowls are set, so the avoid outcome does not
			// depend on whether the bowl rolled Low or VeryLow.
			Unwanted.FoodMood = MoodKey.VeryLow;
			Lift(Unwanted);
			Assert.Equal(("AvoidFood", "Avoid", MoodKey.VeryLow), (Face, Harvey.BodyBehaviour.name, Harvey.Mood));
		}

		[Fact]
		public void ALowBowlIsWantedWithoutAReachAndOnlyNeutralWantsItWithTheMouthClosed() {
			Play.Run("Food", "wait 5.5");
			// A Low bowl gives WantFood with an Idle body and an open mouth: the food is wanted
			// but not reached for.
			Unwanted.FoodMood = MoodKey.Low;
			Lift(Unwanted);
			Assert.Equal(("WantFood", "Idle"), (Face, Harvey.BodyBehaviour.name));
			Assert.True(Scene.PuppetMaster.IsMouthOpen);
			Play.Then("up\nwait 0.5");
			// A Neutral bowl gives a reach with the mouth closed.
			Lift(Neutral);
			Assert.Equal(("WantFood", "Reach"), (Face, Harvey.BodyBehaviour.name));
			Assert.False(Scene.PuppetMaster.IsMouthOpen);
			// No frames run between these lines, so IsMouthOpen reads the baby's current mood:
			// raising it to High opens the mouth at once.
			Harvey.Mood = MoodKey.High;
			Assert.True(Scene.PuppetMaster.IsMouthOpen);
		}

		[Fact]
		public void ABlobLetGoAtTheMouthIsEatenThenTheBabyReactsAndIdles() {
			Play.Run("Food", "wait 5.5");
			FoodBlob blob = Lift(Wanted);
			ToMouth(blob);
			// Letting go at the mouth eats the blob within the same step: it is deactivated, the
			// face chews and the target is cleared.
			Play.Then("up");
			Assert.False(blob.gameObject.activeSelf);
			Assert.Equal("Chew", Face);
			Assert.Null(Harvey.Target);
			Assert.Equal(9, Scene.GetComponentsInChildren<Rigidbody2D>().Count(b => b.transform.parent == Scene.transform)); // the crumbs
			// Chew turns into FedReaction within 1 s, then into Idle 1.5 s later, with no splats
			// left.
			Play.Then("wait 1");
			Assert.Equal("FedReaction", Face);
			Play.Then("wait 1.5");
			Assert.Equal("Idle", Face);
			Assert.Equal(0, Splats);
		}

		[Fact]
		public void ABlobFlungIntoAnOpenMouthIsEaten() {
			Play.Run("Food", "wait 5.5");
			FoodBlob blob = Lift(Wanted);
			ToMouth(blob);
			// Pulled down and brought back: let go just short of the mouth, in the air it gets there the same frame.
			Play.Then("move " + At(Script.ScreenPoint(blob.gameObject) - 45f * Vector2.up) + "\nwait 0.1");
			// Moves without waits, at most 10 of them, until the blob is within 0.17 of the mouth;
			// the assert then pins the release to the 0.125–0.17 band.
			for (int i = 0; i < 10 && Vector2.Distance(blob.Transform.position, Mouth) > 0.17f; i++) Play.Then("move MouthSocket");
			Assert.InRange(Vector2.Distance(blob.Transform.position, Mouth), 0.125f, 0.17f);
			Play.Then("up");
			Assert.False(blob.gameObject.activeSelf);
			Assert.Equal("Chew", Face);
			Assert.Equal(0, Splats);
		}

		[Fact]
		public void FoodThrownAtTheFaceSplatsAndSticksAndFoodDroppedFarIsLost() {
			Play.Run("Food", "wait 5.5");
			FoodBlob blob = Lift(Neutral);
			// A flung Neutral blob vanishes, plays Splat, shows OnFaceSplat and leaves 1 to 9
			// splats.
			Fling();
			Assert.False(blob.gameObject.activeSelf);
			Assert.True(Printed("sound Splat"));
			Assert.Equal("OnFaceSplat", Face);
			Assert.InRange(Splats, 1, 9);
			Transform face = Scene.FaceFoodOverlay.Transform;
			// 1.6 s later the face is Idle and the overlay has moved more than 0.1 with the baby,
			// yet every splat is still within 0.67 of it, so the splats travel with the face.
			Vector3 before = face.position;
			Play.Then("wait 1.6");
			Assert.Equal("Idle", Face);
			Assert.True(Vector2.Distance(before, face.position) > 0.1f);
			Assert.All(Play.Get<Transform>("Food Splats").GetComponentsInChildren<FoodSplat>(), s => Assert.InRange(Vector2.Distance(s.Transform.position, face.position), 0f, 0.67f));

			// An Unwanted blob let go 100 px above its bowl, far from the face, is gone after 1.5
			// s and gives OnBlobDiscard.
			blob = Lift(Unwanted);
			Play.Then("up\nwait 1.5");
			Assert.False(blob.gameObject.activeSelf);
			Assert.Equal("OnBlobDiscard", Face);
		}

		[Fact]
		public void ATowelFromTheDispenserWipesTheSplatsAwayThenCrumplesAndFalls() {
			Play.Run("Food", "wait 5.5");
			Lift(Neutral);
			Fling();
			// After the splat, the finger presses the dispenser's Stretcher tab, pulls it down to
			// (964, 600) and back up to (964, 400); this hands out a towel, which is then carried
			// by the same finger.
			Play.Then("wait 1\ndown Stretcher\nmove 964 600\nwait 0.2\nmove 964 400\nwait 0.1");
			Assert.True(Printed("sound GrabPaperTowel"));
			// The towel is a runtime clone, and the baby looks at it as soon as it appears.
			Towel towel = Play.Get<Towel>("Towel(Clone)");
			Assert.Same(towel.Transform, Harvey.Target);
			Play.Then("move \"Face Food Overlay\"\nwait 0.5");
			Assert.Equal("OnClean", Face);
			// Two seconds of wiping at the face clear every splat, start the sparkle, make the
			// baby Interested and High, and leave a visible stain on the towel.
			Play.Then("wait 2");
			Assert.Equal(0, Splats);
			Assert.True(Printed("sound Sparkle"));
			Assert.True(Play.Get<ParticleSystem>("Sparkle").isPlaying);
			Assert.Equal("Interested", Face);
			Assert.Equal(MoodKey.High, Harvey.Mood);
			Assert.True(towel.TowelStain.material.color.a > 0f);
			// Letting go crumples the towel, and 2 s later it is destroyed; Assert.False uses
			// UnityEngine.Object's bool conversion, which is false once an object is destroyed.
			Play.Then("up\nwait 0.5");
			Assert.True(Printed("sound TowelCrumple"));
			Assert.True(towel.CrumpleMesh.localScale.x > 0.5f);
			Play.Then("wait 2");
			Assert.False(towel);
		}

		[Fact]
		public void TheDispensersTabStretchesWithTheFinger() {
			// Top is at 2.5, Bottom at 0.5: the tab stretches from 0.85 to 1.3 between them.
			Play.Run("Food", "down 964 634\nmove 964 609\nwait 1");
			Transform stretcher = Play.Get<Transform>("Stretcher");
			Assert.Equal(0.85f + 0.45f * 0.125f, stretcher.localScale.y, 2);
			Play.Then("move 964 484\nwait 1");
			Assert.Equal(0.85f + 0.45f * 0.75f, stretcher.localScale.y, 2);
		}

		[Fact]
		public void WhenAllTheFoodIsUsedUpTheBowlsGoAndNewOnesCome() {
			Play.Run("Food", "wait 5.5");
			// Copies the old bowls, because Scene.Bowls is refilled with new ones later.
			var old = Scene.Bowls.ToArray();
			foreach (BowlController bowl in old)
				for (int i = 0; i < 8 && bowl.FoodBlobs.Any(b => b.gameObject.activeSelf && !b.IsInAir); i++) {
					Lift(bowl);
					Play.Then("up");
				}
			// Once the food is used up: OnFinishedFood after 1.5 s, BowlsOut 1 s later, and 1.5 s
			// after that three new bowls with distinct foods, while the old ones are destroyed.
			Play.Then("wait 1.5");
			Assert.Equal("OnFinishedFood", Face);
			Play.Then("wait 1");
			Assert.True(Printed("sound BowlsOut"));
			Play.Then("wait 1.5");
			Assert.Equal(3, Scene.Bowls.Count);
			Assert.DoesNotContain(Scene.Bowls, b => old.Contains(b));
			Assert.All(old, b => Assert.False(b));
			Assert.Equal(3, Scene.Bowls.Select(b => b.FoodType).Distinct().Count());
		}

		[Fact]
		public void FifteenSecondsAfterThePickUpTheBowlsAreReplaced() {
			Play.Run("Food", "wait 3.5");
			// The first bowl arrives at 2.5 s, so the tap at 3.5 s picks up a blob. The check at
			// 18.3 s shows no replacement yet and the one at 18.6 s shows it, which places it 15 s
			// after the pick-up, within 0.2 s.
			Play.Then("tap " + At(Script.ScreenPoint(Scene.Bowls[0].FoodBlobs[0].gameObject)) + "\nwait 14.8");
			Assert.NotEqual("OnFinishedFood", Face);
			Play.Then("wait 0.3");
			Assert.Equal("OnFinishedFood", Face);
		}

		[Fact]
		public void LeftAloneTheBabyComplainsAndReachesForTheBowlItWantsAndAPokeCheersItUp() {
			// By 7.6 s, about 2 s after the bowls settled with nothing touched, the baby shows the
			// neglect face.
			Play.Run("Food", "wait 7.6");
			Assert.Equal("OnNeglect", Face);
			// Half the time it reaches for the bowl it wants.
			if (Harvey.Target) Assert.Equal((Wanted.Transform, "Reach"), (Harvey.Target, Harvey.BodyBehaviour.name));
			else Assert.Equal("Idle", Harvey.BodyBehaviour.name);
			MoodKey mood = Harvey.Mood;
			Play.Then("tap Torso");
			Assert.Equal("OnPoke", Face);
			// A poke raises the mood exactly one step.
			Assert.Equal(mood + 1, Harvey.Mood);
			Play.Then("tap Torso");
			Assert.Equal(mood + 1, Harvey.Mood); // not again within 2.5 s
		}

		[Fact]
		public void AFaceFoodSocketSitsOnItsSphere() {
			// A bare socket outside any scene. With only Radius set, it sits 0.6 straight out on
			// z. With polar 30° and azimuth 90° it moves to x = 0.6·cos 30° ≈ 0.52, y = -0.6·sin
			// 30° = -0.3 and z = 0.
			var socket = new GameObject("Socket").AddComponent<FaceFoodSocket>();
			socket.Radius = 0.6f;
			socket.ApplySphericalCoords();
			Assert.Equal(0.6f, socket.transform.localPosition.z, 4);
			Assert.Equal(0f, socket.transform.localPosition.y, 4);
			socket.PolarAngle = 30f;
			socket.AzimuthalAngle = 90f;
			socket.ApplySphericalCoords();
			Vector3 p = socket.transform.localPosition;
			Assert.Equal(0.6f * Mathf.Cos(30f * Mathf.Deg2Rad), p.x, 4);
			Assert.Equal(-0.3f, p.y, 4);
			Assert.Equal(0f, p.z, 4);
		}
	}
}
