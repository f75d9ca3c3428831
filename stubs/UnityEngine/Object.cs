// Stand-in for the game engine's object model (UnityEngine.Object, ScriptableObject, Instantiate, Destroy),
// written for this project so the game's scripts run under plain .NET. Destroyed objects compare equal
// to null; Destroy takes effect at the end of the frame; Instantiate copies serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	public class Object {
		static int s_NextId = 1;
		int m_Id = s_NextId++;
		string m_Name = "";
		internal bool m_Destroyed;
		internal bool m_DestroyPending;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }
		public int GetInstanceID() { return m_Id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal virtual bool IsAlive { get { return !m_Destroyed; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || !o.IsAlive; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object x, Object y) {
			if (IsNull(x) || IsNull(y)) return IsNull(x) && IsNull(y);
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && !IsAlive; }
		public override int GetHashCode() { return m_Id; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) {
			if (IsNull(obj) || obj.m_DestroyPending) return;
			if (t > 0f) { Player.Schedule(t, null, () => Destroy(obj)); return; }
			obj.m_DestroyPending = true;
			Player.s_DestroyQueue.Add(obj);
		}
		internal virtual void DestroyNow() { m_Destroyed = true; }

		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// For a child object this moves the whole root tree to the persistent scene, while
			// Unity ignores a non-root GameObject and logs a warning.
			if (go) go.transform.root.gameObject.SetSceneRecursive(Player.DontDestroyScene);
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) {
			foreach (GameObject go in Player.LiveObjects()) {
				if (!go.activeInHierarchy) continue;
				if (type == typeof(GameObject)) return go;
				Component c = go.GetComponent(type);
				if (c) return c;
			}
			return null;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return (T)Clone(original, go => { go.transform.position = position; go.transform.rotation = rotation; });
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object {
			return (T)Clone(original, go => go.transform.SetParent(parent, false));
		}

		static Object Clone(Object original, Action<GameObject> place) {
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			var map = new Dictionary<Object, Object>();
			// A ScriptableObject or other object outside any GameObject is returned here without
			// an OnAfterDeserialize call, which Unity also sends to such a clone.
			if (source == null) {
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				CopySerialized(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject clone = source.CloneTree(null, map);
			clone.name = source.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component c && !(c is Transform)) CopySerialized(pair.Key, pair.Value, map);
			foreach (var pair in map)
				(pair.Value as ISerializationCallbackReceiver)?.OnAfterDeserialize();
			place?.Invoke(clone);
			Player.Sync(clone);
			return map[original];
		}

		// Copies the fields the engine would serialize (public or [SerializeField], not [NonSerialized]),
		// pointing references into the original tree at their clones.
		internal static void CopySerialized(object from, object to, Dictionary<Object, Object> map) {
			for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(f)) f.SetValue(to, CopyValue(f.GetValue(from), map));
		}

		static bool IsSerialized(FieldInfo f) {
			if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) return false;
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
			return IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type t) {
			// Nested containers such as int[][] or List<int[]> pass this check and get
			// deep-copied, whereas Unity's serializer skips jagged arrays and nested lists.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsGenericType || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
			return t.Namespace == "UnityEngine" || t.Namespace == "UnityEngine.Events" || t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CopyValue(object v, Dictionary<Object, Object> map) {
			switch (v) {
				// A null field of a [Serializable] class type stays null in the copy, while Unity,
				// which has no null for such fields, gives the clone a new default instance.
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
				case string _: return v;
				case Array a:
					Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
					return arr;
				case IList list when v.GetType().IsGenericType:
					var copy = (IList)Activator.CreateInstance(v.GetType());
					foreach (object item in list) copy.Add(CopyValue(item, map));
					return copy;
				case AnimationCurve curve: return new AnimationCurve((Keyframe[])curve.keys.Clone());
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || t.Namespace == "UnityEngine" || typeof(Delegate).IsAssignableFrom(t)) return v;
			object result = t.IsValueType ? v : RuntimeHelpers.GetUninitializedObject(t);
			for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(f) || b.Namespace == "UnityEngine.Events") f.SetValue(result, CopyValue(f.GetValue(v), map));
			return result;
		}
	}

	public class ScriptableObject : Object {
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type) {
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			Player.SendMessage(so, "Awake");
			Player.SendMessage(so, "OnEnable");
			return so;
		}
	}

	public interface ISerializationCallbackReceiver {
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
