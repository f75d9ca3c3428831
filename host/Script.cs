// Plays a script of waits, touches, shakes and prints against the running scene. Lines:
//   wait S | tap P | down P | move P | up | drag P1 P2 S | shake X Y Z | print NAME Component.Member | # comment
// A point P is `X Y` in screen pixels or the name of an object (quoted if it has spaces): the screen point
// of the centre of its renderers' bounds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Host {
	public static class Script {
		public static void Run(string text) {
			foreach (string raw in text.Split('\n')) {
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				Line(line);
			}
		}

		public static void Line(string line) {
			var words = Regex.Matches(line, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToList();
			string verb = words[0];
			words.RemoveAt(0);
			switch (verb) {
				case "wait": Player.Run(Number(words[0])); break;
				case "tap": Input.TouchDown(Point(words)); Player.Step(); Input.TouchUp(); Player.Step(); break;
				case "down": Input.TouchDown(Point(words)); Player.Step(); break;
				case "move": Input.TouchMove(Point(words)); Player.Step(); break;
				case "up": Input.TouchUp(); Player.Step(); break;
				case "drag": {
					Vector2 from = Point(words), to = Point(words);
					int frames = Mathf.Max(1, Mathf.RoundToInt(Number(words[0]) / Player.FrameStep));
					Input.TouchDown(from);
					Player.Step();
					for (int i = 1; i <= frames; i++) { Input.TouchMove(Vector2.Lerp(from, to, (float)i / frames)); Player.Step(); }
					Input.TouchUp();
					Player.Step();
					break;
				}
				case "shake":
					Input.gyro.userAcceleration = new Vector3(Number(words[0]), Number(words[1]), Number(words[2]));
					Player.Step();
					Input.gyro.userAcceleration = Vector3.zero;
					break;
				case "print": Player.Log("print " + words[0] + " " + words[1] + " = " + Format(Value(words[0], words[1]))); break;
				default: throw new ArgumentException("unknown script line: " + line);
			}
		}

		static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		// Takes a point off the front of the words: two numbers, or one object name.
		static Vector2 Point(List<string> words) {
			if (words.Count >= 2 && float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
				&& float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)) {
				words.RemoveRange(0, 2);
				return new Vector2(x, y);
			}
			GameObject go = Find(words[0]);
			words.RemoveAt(0);
			return ScreenPoint(go);
		}

		public static GameObject Find(string name) {
			GameObject[] all = Player.LiveObjects().Where(g => g.name == name).ToArray();
			GameObject go = all.FirstOrDefault(g => g.activeInHierarchy) ?? all.FirstOrDefault();
			if (go == null) throw new ArgumentException("no object named " + name);
			return go;
		}

		/// <summary>The screen point of the centre of an object's renderers' bounds, through its scene's camera.</summary>
		public static Vector2 ScreenPoint(GameObject go) {
			Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
			Bounds b = renderers.Length > 0 ? renderers[0].bounds : new Bounds(go.transform.position, Vector3.zero);
			foreach (Renderer r in renderers) b.Encapsulate(r.bounds);
			Camera cam = go.transform.root.GetComponentInChildren<Camera>() ?? Camera.main;
			return cam.WorldToScreenPoint(b.center);
		}

		/// <summary>A field or property of a component on the named object, the component found as GetComponent finds it,
		/// by the name (or full name) of its class or of a class or interface it derives from, or of the object itself
		/// (GameObject); static members need no object.</summary>
		public static object Value(string objectName, string member) {
			int dot = member.LastIndexOf('.');
			string typeName = member.Substring(0, dot), memberName = member.Substring(dot + 1);
			Func<Type, bool> named = t => t.Name == typeName || t.FullName == typeName;
			GameObject go = Player.LiveObjects().Any(g => g.name == objectName) ? Find(objectName) : null;
			object target = typeName == "GameObject" ? go : go?.GetComponents<Component>().FirstOrDefault(c => Ancestry(c.GetType()).Any(named));
			string absent = go == null ? "no object named " + objectName : "no component " + typeName + " on " + objectName;
			Type type = target != null ? Ancestry(target.GetType()).First(named)
				: AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).FirstOrDefault(named) ?? throw new ArgumentException(absent);
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
			PropertyInfo p = type.GetProperty(memberName, flags);
			FieldInfo f = p == null ? type.GetField(memberName, flags) : null;
			if (p == null && f == null) throw new ArgumentException("no member " + memberName + " on " + typeName);
			bool isStatic = p != null ? p.GetGetMethod(true).IsStatic : f.IsStatic;
			if (!isStatic && target == null) throw new ArgumentException(absent);
			return p != null ? p.GetValue(target) : f.GetValue(target);
		}

		static IEnumerable<Type> Ancestry(Type type) {
			for (Type t = type; t != null; t = t.BaseType) yield return t;
			foreach (Type i in type.GetInterfaces()) yield return i;
		}

		static string Format(object v) {
			return v is float f ? f.ToString("0.###", CultureInfo.InvariantCulture) : v is Vector3 v3 ? v3.ToString("F2") : v + "";
		}
	}
}
