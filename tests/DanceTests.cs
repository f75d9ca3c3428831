/*
 * Drives the Dance scene with tap, drag and wait scripts, and with direct calls on the move
 * controller and on an instrument. It then checks the stashes, each toy's trigger count, the
 * printed notes and the bubbles. It also checks Harvey's face, mood, target and pose. Each test
 * starts the scene with Play.Run and goes on with Play.Then, and notes are read back from the
 * player's printed output.
 */
using System.Collections.Generic;
using System.Linq;
using Babies.Dance;
using BabyPuppet;
using Host;
using SagoAudio;
using UnityEngine;
using Xunit;

namespace Tests {
	// Dance, started directly, shows its testing baby: Harvey. Screen (512, 384) is world (0, 0); the Drums stash is at
	// (-3.5, -2.5), screen (162, 134), the Keys stash at (3.5, -2.5), screen (862, 134). A stash's name as a script point
	// is the toy it shows.
	public class DanceTests {
		/// <summary>
		/// These are properties, not fields, so every read calls Play.Get again against the run
		/// that is current.
		/// </summary>
		static Puppet Harvey { get { return Play.Get<Puppet>("Harvey"); } }
		static DanceItemStash Drums { get { return Play.Get<DanceItemStash>("Drums"); } }
		static DanceItemStash Keys { get { return Play.Get<DanceItemStash>("Keys"); } }
		static DanceMoveController Moves { get { return Play.Get<DanceMoveController>("Moves"); } }
		/// <summary>
		/// The pose adapter is fetched from the same "Moves" object as the move controller.
		/// </summary>
		static PoseAdapter Adapter { get { return Play.Get<PoseAdapter>("Moves"); } }

		// The notes the toys and the band sounded (the babies' voices aside).
		static List<string> Notes(IEnumerable<string> lines) {
			// A line counts as a note if it holds " sound " or begins with "sound ", so "sound
			// Band Boom" is kept, but any line naming Voice is dropped.
			return lines.Where(l => l.Contains(" sound ") || l.StartsWith("sound ")).Where(l => !l.Contains("Voice")).ToList();
		}

		/// <summary>
		/// This reads everything printed so far, so callers compare counts taken before and after a
		/// step.
		/// </summary>
		static List<string> Notes() { return Notes(Player.Output.ToString().Split('\n')); }

		/// <summary>
		/// Taps(2) gives "tap Drums\nwait 0.05\ntap Drums\nwait 0.05\n", which is each tap followed
		/// by 0.05 s.
		/// </summary>
		static string Taps(int n) { return string.Concat(Enumerable.Repeat("tap Drums\nwait 0.05\n", n)); }

		/// <summary>
		/// There is one resting rotation per body part under Harvey; all zeros means the baby is at
		/// rest.
		/// </summary>
		static float[] RestingRotations { get { return Harvey.GetComponentsInChildren<BodyPart>().Select(p => p.LocalRestingRotation).ToArray(); } }

		[Fact]
		public void TheSceneComingInShowsOneToyFromEachStash0_6SecondsApart() {
			// At 0.1 s only Drums holds a toy. Keys is still empty at 0.55 s and holds one at 0.6
			// s, set on its stash's position.
			Play.Run("Dance", "wait 0.1");
			Assert.Single(Drums.GetComponentsInChildren<DanceItem>());
			Assert.True(Drums.CurrentItem.gameObject.activeSelf);
			Assert.Empty(Keys.GetComponentsInChildren<DanceItem>());
			Play.Then("wait 0.45");
			Assert.Empty(Keys.GetComponentsInChildren<DanceItem>());
			Play.Then("wait 0.15");
			Assert.Single(Keys.GetComponentsInChildren<DanceItem>());
			Assert.Equal((Vector2)Keys.transform.position, Keys.CurrentItem.Position);
		}

		[Fact]
		public void GrabbingAToyPlaysTheNotesOfItsStepAndBlowsABubbleForEach() {
			// The tap comes at 0.8 s, once both stashes show a toy, and there is one bubble per
			// note of that single trigger.
			var events = Play.Run("Dance", "wait 0.8\ntap Drums\nwait 0.05");
			List<string> notes = Notes(events.Select(e => e.Text));
			Assert.NotEmpty(notes);
			Assert.Equal(notes.Count, Play.Active<DanceBubble>().Length);
			Assert.Equal(1, Drums.CurrentItem.TriggerCount);
			Play.Then("wait 2");
			Assert.Empty(Play.Active<DanceBubble>());
			// The next bubbles stack from the group's own z again: the popped ones left no slots behind.
			Play.Then("tap Drums\nwait 0.05");
			DanceBubble[] bubbles = Play.Active<DanceBubble>();
			// With n bubbles, each must lie above the group's z minus 0.01 n; for three bubbles
			// that is z − 0.03.
			Assert.All(bubbles, b => Assert.True(b.transform.position.z > b.DepthGroup.transform.position.z - 0.01f * bubbles.Length));
		}

		[Fact]
		public void EachSwingOfAShakeAndAHardLandingTriggerTheToyButASoftLandingDoesNot() {
			// At 100 px per world unit, the grab counts once and the swing from x 162 to 400 once
			// more, giving 2. The swing back gives 3, while a 15 px drop (0.15 units) is a soft
			// landing and adds nothing.
			Play.Run("Dance", "wait 0.8\ndown Drums\nmove 400 134\nwait 0.5");
			DanceItem toy = Drums.CurrentItem;
			Assert.Equal(2, toy.TriggerCount);
			Play.Then("move 162 134\nwait 0.5");
			Assert.Equal(3, toy.TriggerCount);
			Play.Then("move 162 149\nwait 0.5\nup\nwait 0.5");
			Assert.Equal(3, toy.TriggerCount);
			// The toy is dragged up to y 600, about 2.2 units above the stash, and held. The count
			// is read before the release, so only the landing adds to it.
			Play.Then("down Drums\nmove 162 600\nwait 0.8");
			int held = toy.TriggerCount, notes = Notes().Count;
			Play.Then("up\nwait 1");
			Assert.Equal(held + 1, toy.TriggerCount);
			Assert.True(Notes().Count > notes);
		}

		[Fact]
		public void TheToysNotesWarmTheBabyUpIntoADanceThatCoolsDownAndRests() {
			// Seven taps bring High and Warmup, the eighth brings VeryHigh with intensity still 0,
			// and the ninth starts the dance at 0.08.
			Play.Run("Dance", "wait 0.8\n" + Taps(7));
			Assert.Equal(MoodKey.High, Harvey.Mood);
			Assert.Equal("Warmup", Harvey.FaceBehaviour.name);
			Assert.Same(Drums.CurrentItem.transform, Harvey.Target);
			Play.Then(Taps(1));
			Assert.Equal(MoodKey.VeryHigh, Harvey.Mood);
			Assert.Equal(0f, Adapter.Intensity);
			Play.Then(Taps(1));
			Assert.Equal("Dance", Harvey.FaceBehaviour.name);
			Assert.Equal(0.08f, Adapter.Intensity, 4);
			Assert.NotNull(Adapter.CurrentPose);
			Assert.Same(Moves.CurrentPose, Adapter.CurrentPose);
			Assert.Contains(RestingRotations, r => Mathf.Abs(r) > 1f);
			// After 1.7 s with no notes the face cools down at High. After another 1.7 s the mood
			// is VeryLow, intensity is 0 and every resting rotation is back at 0.
			Play.Then("wait 1.7");
			Assert.Equal("Cooldown", Harvey.FaceBehaviour.name);
			Assert.Equal(MoodKey.High, Harvey.Mood);
			Play.Then("wait 1.7");
			Assert.Equal(MoodKey.VeryLow, Harvey.Mood);
			Assert.Equal(0f, Adapter.Intensity);
			Assert.All(RestingRotations, r => Assert.Equal(0f, r));
		}

		[Fact]
		public void AToyLeftOutOfViewIsPushedAwayAndItsStashShowsTheNextOne() {
			Play.Run("Dance", "wait 0.8");
			DanceItem first = Keys.CurrentItem;
			// The toy is let go at screen x 1050, which is world x 5.38. After 0.1 s it is still
			// near there and moving right; a second later it is inactive.
			Play.Then("down Keys\nmove 1000 134\nmove 1050 134\nwait 1\nup\nwait 0.1");
			Assert.InRange(first.Position.x, 5.2f, 5.6f);
			Assert.True(first.Velocity.x > 0f);
			Play.Then("wait 1");
			Assert.False(first.gameObject.activeSelf);
			DanceItem next = Keys.CurrentItem;
			Assert.NotSame(first, next);
			Assert.True(next.gameObject.activeSelf);
			Assert.Equal((Vector2)Keys.transform.position, next.Position);
		}

		[Fact]
		public void APokeCountsAsATriggerOfTheFirstToyOnceThereIsOne() {
			// The first poke, at 0 s, only cools. The two pokes at 0.8 s count as triggers of the
			// Drums toy, yet print no note and blow no bubble.
			Play.Run("Dance", "tap Torso\nwait 0.1");
			Assert.Equal("Cooldown", Harvey.FaceBehaviour.name);
			Play.Then("wait 0.7\ntap Torso\ntap Torso\nwait 0.05");
			Assert.Equal("Warmup", Harvey.FaceBehaviour.name);
			Assert.Equal(MoodKey.Low, Harvey.Mood);
			Assert.Same(Drums.CurrentItem.transform, Harvey.Target);
			Assert.Empty(Notes());
			Assert.Empty(Play.Active<DanceBubble>());
		}

		[Fact]
		public void AToyThatSoundsNoNoteBlowsNoBubbleAndLeavesTheBabyBe() {
			Play.Run("Dance", "wait 0.8");
			// The score has one empty frame, so the trigger counts but nothing sounds: no bubble,
			// no warmup and no target follow.
			var silent = ScriptableObject.CreateInstance<AudioAnimation>();
			silent.Frames.Add(new AudioAnimation.Frame());
			Drums.CurrentItem.GetComponent<DanceItemInstrument>().Score = silent;
			Play.Then("tap Drums\nwait 0.05");
			Assert.Equal(1, Drums.CurrentItem.TriggerCount);
			Assert.Empty(Play.Active<DanceBubble>());
			Assert.Equal("Cooldown", Harvey.FaceBehaviour.name);
			Assert.Null(Harvey.Target);
		}

		[Fact]
		public void StepsComeAtMostEveryTenthOfASecondMovesFollowInTurnAndTheBandJoinsOnceAMoveIsFullyIn() {
			Play.Run("Dance", "wait 0.8");
			DanceItem toy = Drums.CurrentItem;
			// Ten triggers called in one frame give the same 0.08 intensity as the ninth tap in
			// the warm-up test.
			for (int i = 0; i < 8; i++) Moves.OnTriggerItem(toy);
			Moves.OnTriggerItem(toy);
			Moves.OnTriggerItem(toy);
			Assert.Equal(0.08f, Adapter.Intensity, 4);
			DanceMove move = Moves.CurrentMove;
			var seen = new List<DanceMove> { move };
			for (int step = 2; step <= 14; step++) {
				// Each wait of 0.12 s, just over a tenth of a second, lets steps 2 to 14 count.
				// Notes stay empty before every trigger, so the Band Boom comes with step 14, when
				// intensity reaches 1.
				Play.Then("wait 0.12");
				Assert.Empty(Notes());
				Moves.OnTriggerItem(toy);
				if (Moves.CurrentMove != seen[seen.Count - 1]) seen.Add(Moves.CurrentMove);
			}
			Assert.Equal(1f, Adapter.Intensity);
			// Each line is cut at "sound", so whatever precedes it is ignored.
			Assert.Equal(new[] { "sound Band Boom" }, Notes().Select(l => l.Substring(l.IndexOf("sound"))));
			// Each move lasts its steps, then the next one in the controller's order comes.
			List<DanceMove> order = Moves.GetComponentsInChildren<DanceMove>().ToList();
			Assert.True(seen.Count >= 2);
			// Each move follows the previous one in child order and wraps around; with three
			// moves, index 2 is followed by 0.
			for (int i = 1; i < seen.Count; i++) Assert.Equal((order.IndexOf(seen[i - 1]) + 1) % order.Count, order.IndexOf(seen[i]));
		}

		[Fact]
		public void AnInstrumentCyclesItsScoreOrSkipsToAnotherFrameAtRandomAndStartsOverAtRest() {
			Play.Run("Dance", "wait 0.1");
			var score = ScriptableObject.CreateInstance<AudioAnimation>();
			foreach (string note in new[] { "A", "B", "C" })
				score.Frames.Add(new AudioAnimation.Frame { Elements = new[] { new AudioAnimationElement { AudioClip = Build.Clip(note), Volume = 0.5f } } });
			var instrument = Build.Add<DanceItemInstrument>(Build.Object("Instrument"), i => i.Score = score);
			// Four steps play A, B and C, then wrap to A. Rest sends the next step back to the
			// first frame, which gives "A B C A A".
			for (int i = 0; i < 4; i++) Assert.Equal(1, instrument.Step());
			instrument.Rest();
			instrument.Step();
			Assert.Equal("A B C A A", string.Join(" ", Notes().Select(l => l.Substring(l.LastIndexOf(' ') + 1))));
			// Only the built clips have one-character names, and each plays at its frame element's
			// volume of 0.5.
			Assert.All(Play.Active<AudioPlayer>().Where(p => p.Source.clip.name.Length == 1), p => Assert.Equal(0.5f, p.Volume));
			instrument.Mode = DanceItemInstrument.PlaybackMode.Random;
			int before = Notes().Count;
			for (int i = 0; i < 20; i++) instrument.Step();
			// Starting from before − 1 keeps the last sequential note, so the first random note is
			// also checked against it. Random steps never repeat the previous frame and reach all
			// three frames within 20 steps.
			List<string> played = Notes().Skip(before - 1).Select(l => l.Substring(l.LastIndexOf(' ') + 1)).ToList();
			for (int i = 1; i < played.Count; i++) Assert.NotEqual(played[i - 1], played[i]);
			Assert.Equal(3, played.Distinct().Count());
		}
	}
}
