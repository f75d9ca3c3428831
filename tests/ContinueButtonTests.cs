/*
 * Walks the continue button through PuppetSetup runs: it is hidden at 0.3 s and armed by a tap
 * after 1 s. A tap elsewhere or a wait brings it back to showing, and Confirm sends the app to
 * World.
 */
using Babies.Activity;
using Xunit;

namespace Tests {
	public class ContinueButtonTests {
		[Fact]
		public void TheContinueButtonShowsArmsDisarmsAndFires() {
			Play.Run("PuppetSetup", "wait 0.3");
			Assert.Equal(ContinueButton.States.Hidden, ContinueButton.Current.State);
			Play.Run("PuppetSetup", "wait 1\ntap Continue");
			Assert.Equal(ContinueButton.States.Armed, ContinueButton.Current.State);
			Host.Script.Run("wait 0.3\ntap 100 100");
			Assert.Equal(ContinueButton.States.Showing, ContinueButton.Current.State);
			// A second tap on Continue without Confirm, followed by 1.8 s, leaves it showing and
			// not armed.
			Host.Script.Run("tap Continue\nwait 1.8");
			Assert.Equal(ContinueButton.States.Showing, ContinueButton.Current.State);
			// Fired, it goes to the World and hides on the way out.
			var events = Play.Run("PuppetSetup", "wait 1\ntap Continue\nwait 0.3\ntap Confirm\nwait 0.6");
			Assert.Contains(events, e => e.Text == "navigate World");
			Assert.Contains(events, e => e.Text == "scene World");
			Assert.Equal(ContinueButton.States.Hidden, ContinueButton.Current.State);
		}
	}
}
