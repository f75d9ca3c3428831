// The start: `dotnet run --project host -- SCENE [SCRIPT]` builds the scene registered under SCENE and
// plays the script (a file path, or - for standard input); without a script it runs a few seconds.
using System;
using System.IO;

namespace Host {
	public static class Program {
		public static int Main(string[] args) {
			if (args.Length < 1) {
				Console.Error.WriteLine("usage: host SCENE [SCRIPT]");
				return 2;
			}
			if (!Scenes.Start(args[0])) {
				Console.WriteLine("scene " + args[0] + " is not there");
				return 1;
			}
			if (args.Length > 1) Script.Run(args[1] == "-" ? Console.In.ReadToEnd() : File.ReadAllText(args[1]));
			else UnityEngine.Player.Run(3f);
			UnityEngine.Player.Quit();
			return UnityEngine.Player.Errors.Count == 0 ? 0 : 1;
		}
	}
}
