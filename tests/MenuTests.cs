/*
 * Checks the Title scene: its two baby buttons pop in one after another, and picking one sets the
 * active baby and leads on to the World. Each Play.Run starts the scene afresh and returns the
 * timed events it logged, which the tests search by text.
 */
using Babies.Activity;
using BabyPuppet;
using UnityEngine;
using Xunit;

namespace Tests {
	public class MenuTests {
		[Fact]
		public void TheButtonsPopInOneAfterAnother() {
			// At 0.05 s the Robin button still has scale 0. A fresh run to 1 s shows two pop-in
			// sounds 0.2 s apart and both buttons at full scale.
			var events = Play.Run("Title", "wait 0.05");
			Assert.Equal(0f, Play.Get<Transform>("Robin Button").localScale.x);
			events = Play.Run("Title", "wait 1");
			var popIns = events.FindAll(e => e.Text == "sound Button In");
			Assert.Equal(2, popIns.Count);
			Assert.Equal(0.2f, popIns[1].Time - popIns[0].Time, 2);
			Assert.Equal(1f, Play.Get<Transform>("Robin Button").localScale.x, 3);
			Assert.Equal(1f, Play.Get<Transform>("Harvey Button").localScale.x, 3);
		}

		[Fact]
		public void PickingABabyMakesItActiveAndGoesOnToTheWorld() {
			// The Robin tap 0.5 s after the Harvey tap changes nothing: there is one Selected
			// sound, no Robin voiceover, and Harvey stays active. The voiceover follows Selected
			// by 0.3 s and the navigation by 2 s.
			var events = Play.Run("Title", "wait 1\ntap \"Harvey Button\"\nwait 0.5\ntap \"Robin Button\"\nwait 2");
			Assert.Equal(BabyName.Harvey, ActivityBabyChooser.ActiveBaby);
			float tap = events.At("sound Selected");
			Assert.Equal(0.3f, events.At("sound Harvey Voiceover") - tap, 2);
			Assert.DoesNotContain(events, e => e.Text == "sound Robin Voiceover");
			Assert.Single(events, e => e.Text == "sound Selected");
			Assert.Equal(2f, events.At("navigate World") - tap, 2);
		}
	}
}
