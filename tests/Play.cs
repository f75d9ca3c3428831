// Runs a scene through the host's builder and a script, and reads what it printed.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
	public static class Play {
		/// <summary>Starts the scene, plays the script and returns the printed events as (time, text).</summary>
		public static List<(float Time, string Text)> Run(string scene, string script) {
			Player.Output = new StringWriter();
			Assert.True(Scenes.Start(scene));
			return Then(script, 0);
		}

		/// <summary>Plays more of the script in the running scene and returns the events it printed; the game must log
		/// no error.</summary>
		public static List<(float Time, string Text)> Then(string script) { return Then(script, Player.Output.ToString().Length); }

		static List<(float Time, string Text)> Then(string script, int from) {
			Script.Run(script);
			Assert.Empty(Player.Errors);
			return Player.Output.ToString().Substring(from).Split('\n').Where(l => l.Trim().Length > 0)
				.Select(l => l.Trim()).Select(l => (float.Parse(l.Substring(0, l.IndexOf(' ')), CultureInfo.InvariantCulture), l.Substring(l.IndexOf(' ') + 1)))
				.ToList();
		}

		/// <summary>The time of the first event with that text.</summary>
		public static float At(this List<(float Time, string Text)> events, string text) {
			return events.First(e => e.Text == text).Time;
		}

		public static T Get<T>(string objectName) where T : Component { return Script.Find(objectName).GetComponent<T>(); }

		/// <summary>The components of a type on the active objects.</summary>
		public static T[] Active<T>() where T : Component {
			return Player.LiveObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).Where(c => c).ToArray();
		}
	}
}
