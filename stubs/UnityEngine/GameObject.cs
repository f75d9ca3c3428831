// Stand-in for the game engine's scene objects (GameObject, Component, Behaviour, MonoBehaviour), written
// for this project so the game's scripts run under plain .NET. Messages go through Player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	/// <summary>
	/// Unlike Unity's GameObject, this one has no static Find or FindWithTag and no SendMessage or
	/// BroadcastMessage members.
	/// </summary>
	public sealed class GameObject : Object {
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		internal string m_Scene;
		Transform m_Transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			m_IsAsset = Player.s_BuildingAsset;
			m_Scene = Player.CurrentSceneForNewObjects;
			m_Transform = (Transform)AddInternal(typeof(Transform));
			if (!m_IsAsset) Player.s_Objects.Add(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is kept here; Unity only accepts layers 0 to 31 and reports an error for
		/// anything else.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag here, and CompareTag just compares strings. Unity
		/// rejects a tag that is not defined in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool CompareTag(string t) { return tag == t; }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy {
			get { return m_ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		public string SceneName { get { return transform.root.gameObject.m_Scene; } }

		public void SetActive(bool value) {
			if (m_ActiveSelf == value) return;
			bool wasActive = activeInHierarchy;
			m_ActiveSelf = value;
			if (wasActive != activeInHierarchy) Player.Sync(this);
		}

		internal Component AddInternal(Type type, bool required = true) {
			if (required) foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
				foreach (Type t in new[] { req.m_Type0, req.m_Type1 })
					if (t != null && GetComponent(t) == null) AddComponent(t);
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			Component c = AddInternal(type);
			if (activeInHierarchy) Player.ActivateComponent(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) {
			foreach (Component c in m_Components) if (type.IsInstanceOfType(c) && c) return c;
			return null;
		}
		public T[] GetComponents<T>() { return m_Components.Where(c => c is T && c).Cast<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return transform.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return transform.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return transform.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return transform.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return transform.GetComponentInParent<T>(); }

		internal override bool IsAlive { get { return !m_Destroyed; } }
		internal override void DestroyNow() {
			if (m_Destroyed) return;
			Player.Sync(this, true);
			foreach (Transform child in transform.Children.ToArray()) child.gameObject.DestroyNow();
			foreach (Component c in m_Components.ToArray()) if (!(c is Transform)) c.DestroyNow();
			if (transform.parent) transform.parent.m_Children.Remove(transform);
			m_Destroyed = true;
			Player.s_Objects.Remove(this);
		}

		internal void SetSceneRecursive(string scene) { m_Scene = scene; }

		internal GameObject CloneTree(Transform parent, Dictionary<Object, Object> map) {
			var clone = new GameObject(name) { layer = layer, tag = tag };
			clone.m_ActiveSelf = m_ActiveSelf;
			map[this] = clone;
			map[transform] = clone.transform;
			clone.transform.CopyLocal(transform);
			if (parent != null) clone.transform.AttachLocal(parent);
			foreach (Component c in m_Components) {
				if (c is Transform || !c) continue;
				map[c] = clone.AddInternal(c.GetType(), false);
			}
			foreach (Transform child in transform.Children) child.gameObject.CloneTree(clone.transform, map);
			return clone;
		}
	}

	public class Component : Object {
		internal GameObject m_GameObject;
		internal bool m_Awoken;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
		public bool CompareTag(string t) { return m_GameObject.tag == t; }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive) {
			return FindInChildren(type, includeInactive, true).FirstOrDefault();
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return FindInChildren(typeof(T), includeInactive, false).Cast<T>().ToArray(); }

		IEnumerable<Component> FindInChildren(Type type, bool includeInactive, bool first) {
			foreach (Transform t in Walk(transform)) {
				if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
				foreach (Component c in t.gameObject.m_Components)
					if (type.IsInstanceOfType(c) && c) { yield return c; if (first) yield break; }
			}
		}
		static IEnumerable<Transform> Walk(Transform t) {
			yield return t;
			foreach (Transform child in t.Children.ToArray())
				foreach (Transform d in Walk(child)) yield return d;
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type) {
			for (Transform t = transform; t != null; t = t.parent) {
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(type);
				if (c) return c;
			}
			return null;
		}

		internal override bool IsAlive { get { return !m_Destroyed && m_GameObject != null && !m_GameObject.m_Destroyed; } }
		internal override void DestroyNow() {
			if (m_Destroyed) return;
			if (this is Transform) { m_GameObject.DestroyNow(); return; }
			Player.DestroyComponent(this);
			m_GameObject.m_Components.Remove(this);
			m_Destroyed = true;
		}
	}

	public class Behaviour : Component {
		[SerializeField] internal bool m_Enabled = true;
		internal bool m_Notified;
		public bool enabled {
			get { return m_Enabled; }
			set {
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (IsAlive) Player.Notify(this, value && gameObject.activeInHierarchy);
			}
		}
		public bool isActiveAndEnabled { get { return m_Enabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour {
		internal bool m_Started;
		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value) {
			MethodInfo m = Player.FindMethod(GetType(), methodName, value == null ? 0 : 1);
			var routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
			return Coroutines.Start(this, routine, methodName);
		}
		public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, r => r.m_Handle == routine); }
		public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, r => r.m_Root == routine); }
		public void StopCoroutine(string methodName) { Coroutines.Stop(this, r => r.m_Name == methodName); }
		public void StopAllCoroutines() { Coroutines.Stop(this, r => true); }

		public void Invoke(string methodName, float time) {
			Player.Schedule(time, this, () => Player.SendMessage(this, methodName));
		}
		/// <summary>
		/// Only the no-argument CancelInvoke is here; Unity also has CancelInvoke(string),
		/// InvokeRepeating and IsInvoking.
		/// </summary>
		public void CancelInvoke() { Player.CancelScheduled(this); }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute {
		internal Type m_Type0, m_Type1;
		/// <summary>
		/// Only the one- and two-type constructors exist here; Unity's RequireComponent also takes
		/// three types.
		/// </summary>
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
	}
}
