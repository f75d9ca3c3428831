// Stand-in for the game engine's runtime services (Debug, Application, Screen, Input, Java classes on the
// device, Resources, scene loading, layers, attributes, events, immediate-mode GUI and gizmos, animators),
// written for this project so the game's scripts run under plain .NET. Input, the screen size and the
// device's answers come from the host; GUI and gizmos draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Debug {
		public static void Log(object message) { Player.Log("log " + message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Player.Log("warning " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Player.Errors.Add(message + ""); Player.Log("error " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Player.Exception(exception); }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}

	public static class Application {
		public static bool isPlaying { get { return true; } }
		public static string loadedLevelName { get { return Player.ActiveScene; } }
		public static bool CanStreamedLevelBeLoaded(string levelName) { return Player.HasScene(levelName); }
		public static int targetFrameRate { get; set; } = -1;
	}

	public static class Screen {
		public static int width { get; private set; } = 1024;
		public static int height { get; private set; } = 768;
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	// The engine's touch record; the game reads touches through SagoTouch, so only the stand-in sees it.
	internal struct Touch {
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}

	public class Gyroscope {
		public Vector3 userAcceleration { get; set; }
	}

	public enum KeyCode { None = 0, Space = 32, Escape = 27, A = 97, Q = 113 }

	/// <summary>Touches and the gyro's acceleration as the host sets them, one finger at a time.</summary>
	public static class Input {
		static readonly List<Touch> s_Touches = new List<Touch>();
		static Vector2? s_Down, s_Move;
		static bool s_Up;
		static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();

		public static Gyroscope gyro { get; } = new Gyroscope();
		internal static Touch[] touches { get { return s_Touches.ToArray(); } }
		public static bool GetKeyDown(KeyCode key) { return s_Keys.Contains(key); }

		/// <summary>Host: the finger goes down at a screen point on the next frame.</summary>
		public static void TouchDown(Vector2 position) { s_Down = position; }
		/// <summary>Host: the finger moves to a screen point on the next frame.</summary>
		public static void TouchMove(Vector2 position) { s_Move = position; }
		/// <summary>Host: the finger lifts on the next frame.</summary>
		public static void TouchUp() { s_Up = true; }
		/// <summary>Host: a key goes down on the next frame.</summary>
		public static void KeyDown(KeyCode key) { s_Keys.Add(key); }

		internal static void Clear() { s_Touches.Clear(); s_Down = s_Move = null; s_Up = false; s_Keys.Clear(); gyro.userAcceleration = Vector3.zero; }

		internal static void BeginFrame() {
			if (s_Down.HasValue && s_Touches.Count == 0) {
				s_Touches.Add(new Touch { fingerId = 0, position = s_Down.Value, phase = TouchPhase.Began, tapCount = 1 });
				s_Down = null;
				return;
			}
			if (s_Touches.Count == 0) return;
			Touch t = s_Touches[0];
			if (s_Move.HasValue) {
				t.deltaPosition = s_Move.Value - t.position;
				t.position = s_Move.Value;
				t.phase = TouchPhase.Moved;
				s_Move = null;
			} else if (s_Up) {
				t.deltaPosition = Vector2.zero;
				t.phase = TouchPhase.Ended;
				s_Up = false;
			} else {
				t.deltaPosition = Vector2.zero;
				t.phase = TouchPhase.Stationary;
			}
			s_Touches[0] = t;
		}

		internal static void EndFrame() {
			s_Touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			s_Keys.Clear();
		}
	}

	// A Java class on the device: a static method answers what the host set for that class and method, else
	// the result type's default (no GPU name unless the host gives one).
	public class AndroidJavaObject : IDisposable {
		static readonly Dictionary<(string, string), object> s_Answers = new Dictionary<(string, string), object>();
		readonly string m_ClassName;

		internal AndroidJavaObject(string className) { m_ClassName = className; }

		/// <summary>Host: what a static method of a Java class answers from now on.</summary>
		public static void Answer(string className, string methodName, object value) { s_Answers[(className, methodName)] = value; }

		public T CallStatic<T>(string methodName, params object[] args) {
			return s_Answers.TryGetValue((m_ClassName, methodName), out object v) ? (T)v : default(T);
		}

		public void Dispose() { }

		internal static void Clear() { s_Answers.Clear(); }
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class Resources {
		public static T Load<T>(string path) where T : Object {
			Object res = Player.LoadResource(path);
			if (res is GameObject go && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent<T>();
			return res as T;
		}
		public static Object Load(string path) { return Player.LoadResource(path); }
		public static ResourceRequest LoadAsync(string path, Type type) {
			Object res = Player.LoadResource(path);
			return new ResourceRequest { m_Asset = type.IsInstanceOfType(res) ? res : null };
		}
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public struct LayerMask {
		static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Toy", "IgnoreCannon" };
		int m_Mask;
		public int value { get { return m_Mask; } set { m_Mask = value; } }
		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int mask) { return new LayerMask { m_Mask = mask }; }
		public static int NameToLayer(string layerName) { return Array.IndexOf(s_Names, layerName); }
	}

	// Attributes the editor reads; they change nothing while playing.
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public abstract class PropertyAttribute : Attribute { }
	public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	public sealed class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
	public sealed class RangeAttribute : PropertyAttribute {
		public readonly float min, max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

	public class Texture : Object {
		public int height { get; protected set; }
	}

	// A texture a camera renders into (nothing is drawn: it stays blank).
	public class RenderTexture : Texture {
		public RenderTexture(int width, int height, int depth) { this.height = height; }
	}

	public class GUIStyle { }
	public sealed class GUILayoutOption { }
	public class GUISkin : ScriptableObject { public GUIStyle box { get; } = new GUIStyle(); }
	public static class GUI {
		public static Color color { get; set; } = Color.white;
		public static GUISkin skin { get; } = ScriptableObject.CreateInstance<GUISkin>();
	}
	public static class GUILayout {
		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void EndArea() { }
		public static void Label(string text, params GUILayoutOption[] options) { }
	}
	public static class Gizmos {
		public static Color color { get; set; }
		public static Matrix4x4 matrix { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	// An animator's data: its clips. A trigger plays the clip of its name once (the transitions the data stands for).
	public class RuntimeAnimatorController : Object {
		[SerializeField] AnimationClip[] m_Clips = new AnimationClip[0];
		public AnimationClip[] animationClips { get { return m_Clips; } set { m_Clips = value; } }
	}

	// A clip of blank art: a length (set by its maker, as it has no curves) and events that call a method by name.
	public class AnimationClip : Object {
		[SerializeField] float m_Length;
		[SerializeField] AnimationEvent[] m_Events = new AnimationEvent[0];
		public float length { get { return m_Length; } set { m_Length = value; } }
		public AnimationEvent[] events { get { return m_Events; } set { m_Events = value; } }
	}

	[Serializable]
	public class AnimationEvent {
		[SerializeField] float m_Time;
		[SerializeField] string m_FunctionName;
		public float time { get { return m_Time; } set { m_Time = value; } }
		public string functionName { get { return m_FunctionName; } set { m_FunctionName = value; } }
	}

	// Runs after Update each frame while enabled: at rest it takes a pending trigger and plays that clip, sending
	// each event to the behaviours on its object as the clip's time passes it; a trigger waits while it plays.
	public class Animator : Behaviour {
		[SerializeField] RuntimeAnimatorController m_Controller;
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		readonly List<string> m_Triggers = new List<string>();
		AnimationClip m_Clip;
		float m_ClipTime;

		public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
		public void SetFloat(string name, float value) { m_Floats[name] = value; }
		public void SetTrigger(string name) {
			Player.Log(this.name + " animator trigger " + name);
			if (!m_Triggers.Contains(name)) m_Triggers.Add(name);
		}

		internal static void UpdateAll() {
			foreach (GameObject go in Player.LiveObjects())
				foreach (Animator a in go.GetComponents<Animator>())
					if (a.isActiveAndEnabled) a.Advance(Time.deltaTime);
		}

		void Advance(float dt) {
			if (m_Clip == null) {
				m_Clip = m_Controller ? m_Controller.animationClips.FirstOrDefault(c => m_Triggers.Contains(c.name)) : null;
				if (m_Clip == null) return;
				m_Triggers.Remove(m_Clip.name);
				m_ClipTime = 0f;
			}
			AnimationClip clip = m_Clip;
			float from = m_ClipTime;
			m_ClipTime += dt;
			if (m_ClipTime >= clip.length) m_Clip = null;
			foreach (AnimationEvent e in clip.events.Where(e => e.time >= from && e.time < m_ClipTime).OrderBy(e => e.time))
				foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
					if (this && mb) Player.SendMessage(mb, e.functionName);
		}
	}
}

namespace UnityEngine.Events {
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent {
		List<UnityAction> m_Calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { m_Calls.Add(call); }
		public void RemoveListener(UnityAction call) { m_Calls.Remove(call); }
		public void Invoke() { foreach (UnityAction call in m_Calls.ToArray()) call(); }
	}
}

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode { Single, Additive }

	public struct Scene {
		public string name { get; internal set; }
		public bool isLoaded { get { return Player.LoadedScenes.Contains(name); } }
		public GameObject[] GetRootGameObjects() {
			string n = name;
			return Player.LiveObjects().Where(go => go.transform.parent == null && go.m_Scene == n).ToArray();
		}
	}

	/// <summary>Loading a scene runs the builder the host registered under its name, at once.</summary>
	public static class SceneManager {
		public static Scene GetActiveScene() { return new Scene { name = Player.ActiveScene }; }
		public static bool SetActiveScene(Scene scene) { Player.ActiveScene = scene.name; return true; }
		public static Scene GetSceneByName(string name) { return new Scene { name = name }; }
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) {
			if (mode == LoadSceneMode.Single) {
				foreach (string s in Player.LoadedScenes.ToArray()) UnloadScene(s);
				Player.ActiveScene = sceneName;
			}
			Player.BuildScene(sceneName);
		}
		public static bool UnloadScene(string sceneName) {
			foreach (GameObject go in GetSceneByName(sceneName).GetRootGameObjects()) go.DestroyNow();
			return Player.LoadedScenes.Remove(sceneName);
		}
	}
}
