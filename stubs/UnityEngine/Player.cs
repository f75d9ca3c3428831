// Stand-in for the game engine's player loop, written for this project so the game's scripts run under
// plain .NET. Not part of the engine's API: the host (the start) drives it. It builds the scenes the host
// registered, steps frames of game time, sends the engine's messages by name in the engine's order and
// prints what happens, each line starting with the game time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Player {
		public const string DontDestroyScene = "DontDestroyOnLoad";
		public static float FrameStep = 1f / 60f;
		public static TextWriter Output = Console.Out;
		public static readonly List<string> Errors = new List<string>();

		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<Object> s_DestroyQueue = new List<Object>();
		internal static bool s_BuildingAsset;
		static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		static readonly Dictionary<string, Func<Object>> s_ResourceMakers = new Dictionary<string, Func<Object>>();
		static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>();
		static readonly List<Timer> s_Timers = new List<Timer>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
		static string s_Building;
		static double s_Time, s_FixedTime;

		class Timer { public double Time; public Object Owner; public Action Action; }

		internal static string ActiveScene = "";
		internal static readonly List<string> LoadedScenes = new List<string>();
		internal static string CurrentSceneForNewObjects { get { return s_Building ?? ActiveScene; } }

		public static void Log(string message) {
			Output.WriteLine(string.Format("{0,7:0.000} {1}", s_Time, message));
		}

		public static void RegisterScene(string name, Action build) { s_Scenes[name] = build; }
		public static bool HasScene(string name) { return s_Scenes.ContainsKey(name); }
		/// <summary>Registers what Resources.Load returns for a path; it is made once, as an asset (no messages).</summary>
		public static void RegisterResource(string path, Func<Object> make) { s_ResourceMakers[path] = make; s_Resources.Remove(path); }

		/// <summary>Makes a prefab: the objects made meanwhile are assets (in no scene, no messages) until cloned.</summary>
		public static T Asset<T>(Func<T> make) {
			bool was = s_BuildingAsset;
			s_BuildingAsset = true;
			try { return make(); } finally { s_BuildingAsset = was; }
		}

		internal static Object LoadResource(string path) {
			if (!s_Resources.TryGetValue(path, out Object res) && s_ResourceMakers.TryGetValue(path, out Func<Object> make)) {
				res = s_Resources[path] = Asset(make);
			}
			return res;
		}

		/// <summary>Forgets every object and restarts game time (between runs in one process).</summary>
		public static void Reset() {
			// Again while objects are left: one going may make another (a World baby saving into a new WorldState).
			for (int n = -1; s_Objects.Count != n;) {
				n = s_Objects.Count;
				foreach (GameObject go in s_Objects.ToArray()) if (go.transform.parent == null) go.DestroyNow();
			}
			s_Objects.Clear(); s_Behaviours.Clear(); s_Timers.Clear(); s_DestroyQueue.Clear(); s_Resources.Clear();
			Coroutines.Clear(); Errors.Clear(); LoadedScenes.Clear(); Input.Clear(); Physics2D.Reset(); AndroidJavaObject.Clear();
			ActiveScene = ""; s_Time = s_FixedTime = 0; Time.Set(0f, 0f, 0);
			Random.InitState(0);
		}

		internal static void BuildScene(string name) {
			if (!s_Scenes.TryGetValue(name, out Action build)) throw new ArgumentException("Scene '" + name + "' couldn't be loaded: no builder is registered under that name.");
			Log("scene " + name);
			LoadedScenes.Add(name);
			int first = s_Objects.Count;
			s_Building = name;
			try { build(); } finally { s_Building = null; }
			foreach (GameObject go in s_Objects.Skip(first).Where(g => g.transform.parent == null).ToArray()) Sync(go);
		}

		// Messages

		internal static MethodInfo FindMethod(Type type, string name, int args) {
			if (!s_Methods.TryGetValue((type, name, args), out MethodInfo m)) {
				for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == args);
				s_Methods[(type, name, args)] = m;
			}
			return m;
		}

		public static bool SendMessage(object target, string name, params object[] args) {
			MethodInfo m = FindMethod(target.GetType(), name, args.Length);
			if (m == null) return false;
			try { m.Invoke(target, args.Length == 0 ? null : args); } catch (TargetInvocationException e) { Exception(e.InnerException); }
			return true;
		}

		internal static void Exception(Exception e) {
			Errors.Add(e.ToString());
			Log("exception " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}

		// Brings the messages of a subtree in line with its state: Awake and OnEnable for what became active,
		// OnDisable (and the end of its coroutines) for what became inactive.
		internal static void Sync(GameObject go, bool dying = false) {
			if (go.m_IsAsset || s_Building != null && !dying) return;
			bool active = go.activeInHierarchy && !dying;
			foreach (Component c in go.m_Components.ToArray()) {
				if (active) ActivateComponent(c);
				else if (c is MonoBehaviour mb) { Notify(mb, false); Coroutines.Stop(mb, r => true); }
				else if (c is Behaviour b) Notify(b, false);
			}
			foreach (Transform child in go.transform.Children.ToArray()) Sync(child.gameObject, dying);
		}

		internal static void ActivateComponent(Component c) {
			if (c.m_GameObject.m_IsAsset || s_Building != null || !c.IsAlive || !c.gameObject.activeInHierarchy) return;
			if (!c.m_Awoken) {
				c.m_Awoken = true;
				if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
				SendMessage(c, "Awake");
			}
			if (c is Behaviour b && b.m_Enabled && c.IsAlive && c.gameObject.activeInHierarchy) Notify(b, true);
		}

		internal static void Notify(Behaviour b, bool on) {
			if (b.m_Notified == on || !b.m_Awoken) return;
			b.m_Notified = on;
			SendMessage(b, on ? "OnEnable" : "OnDisable");
		}

		internal static void DestroyComponent(Component c) {
			if (c is Behaviour b) Notify(b, false);
			if (c is MonoBehaviour mb) { Coroutines.Stop(mb, r => true); s_Behaviours.Remove(mb); CancelScheduled(mb); }
			if (c.m_Awoken) SendMessage(c, "OnDestroy");
		}

		// Time

		internal static void Schedule(float delay, Object owner, Action action) {
			s_Timers.Add(new Timer { Time = s_Time + delay, Owner = owner, Action = action });
		}
		internal static void CancelScheduled(Object owner) { s_Timers.RemoveAll(t => ReferenceEquals(t.Owner, owner)); }

		/// <summary>Runs one frame of FrameStep seconds.</summary>
		public static void Step() {
			s_Time += FrameStep;
			Time.Set((float)s_Time, FrameStep, Time.frameCount + 1);
			Input.BeginFrame();
			RunStarts();
			while (s_FixedTime + Time.fixedDeltaTime <= s_Time + 1e-6) {
				s_FixedTime += Time.fixedDeltaTime;
				Time.Set((float)s_FixedTime, Time.fixedDeltaTime, Time.frameCount);
				Each("FixedUpdate");
				Physics2D.Simulate(Time.fixedDeltaTime);
				Coroutines.Resume(Coroutines.Wait.Fixed);
			}
			Time.Set((float)s_Time, FrameStep, Time.frameCount);
			Each("Update");
			Coroutines.Resume(Coroutines.Wait.Frame);
			foreach (Timer t in s_Timers.Where(t => t.Time <= s_Time + 1e-6).ToArray()) {
				s_Timers.Remove(t);
				if (t.Owner is null || t.Owner) try { t.Action(); } catch (Exception e) { Exception(e); }
			}
			Animator.UpdateAll();
			Each("LateUpdate");
			Renderer.UpdateVisibility();
			EndFrame();
		}

		/// <summary>Runs frames for the given seconds of game time.</summary>
		public static void Run(float seconds) {
			int frames = Mathf.RoundToInt(seconds / FrameStep);
			for (int i = 0; i < frames; i++) Step();
		}

		/// <summary>Sends OnApplicationQuit to every live behaviour.</summary>
		public static void Quit() { foreach (MonoBehaviour mb in s_Behaviours.ToArray()) if (mb) SendMessage(mb, "OnApplicationQuit"); }

		internal static void EndFrame() {
			while (s_DestroyQueue.Count > 0) {
				Object[] queue = s_DestroyQueue.ToArray();
				s_DestroyQueue.Clear();
				foreach (Object o in queue) o.DestroyNow();
			}
			Input.EndFrame();
		}

		static void RunStarts() {
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (!mb.m_Started && mb && mb.isActiveAndEnabled) { mb.m_Started = true; SendMessage(mb, "Start"); }
		}

		static void Each(string message) {
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (mb.m_Started && mb && mb.isActiveAndEnabled) SendMessage(mb, message);
		}

		/// <summary>The live GameObjects of every loaded scene, in creation order.</summary>
		public static IEnumerable<GameObject> LiveObjects() { return s_Objects.Where(go => go).ToArray(); }
	}

	public static class Time {
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return time; } }
		internal static void Set(float t, float dt, int frame) { time = t; deltaTime = dt; frameCount = frame; }
	}
}
