// Stand-in for the maker's debug library (SagoDebug), written from the game's callers: a Debug with a cross
// drawn through the engine's debug lines, and a registry of debug GUI callbacks (nothing is drawn).
using System.Collections.Generic;
using UnityEngine;

namespace SagoDebug {
	// The engine's Debug (Log, LogWarning, DrawRay, ...) plus DrawCross.
	public class Debug : UnityEngine.Debug {
		public static void DrawCross(Vector3 position, Color color, float size) {
			float h = size * 0.5f;
			DrawLine(position - Vector3.right * h, position + Vector3.right * h, color);
			DrawLine(position - Vector3.up * h, position + Vector3.up * h, color);
		}
	}

	// Owners register GUI callbacks for a debug overlay; each client can be switched off. Nothing is drawn.
	public static class DevUI {
		public delegate void DebugOnGUI();

		public class DebugOnGUIClient {
			internal readonly string Name;
			internal readonly Object Owner;
			internal readonly DebugOnGUI OnGUI;

			internal DebugOnGUIClient(string name, Object owner, DebugOnGUI onGUI) {
				Name = name;
				Owner = owner;
				OnGUI = onGUI;
			}

			public bool IsEnabled { get; set; } = true;
		}

		static readonly List<DebugOnGUIClient> s_Clients = new List<DebugOnGUIClient>();

		public static DebugOnGUIClient AddDebugOnGUI(string name, Object owner, DebugOnGUI onGUI) {
			s_Clients.RemoveAll(c => !c.Owner);
			var client = new DebugOnGUIClient(name, owner, onGUI);
			s_Clients.Add(client);
			return client;
		}
	}
}
