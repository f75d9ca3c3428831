/*
 * Holds an in-memory key/value store that lives across scene loads, with one instance found or
 * created on demand. Callers save objects under string keys, which MakePathKey can build from a
 * component's place in the hierarchy. Restore reads an entry and removes it by default. ClearAll
 * empties the store and by default suspends saving until IsSavingSuspended is set to false again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace Babies.World
{
    public class WorldState : MonoBehaviour
    {
        protected static WorldState s_Current;

        protected static bool IsQuitting { get; set; }
        protected virtual Dictionary<string, object> SaveData { get; set; }

        //
        // Accessor
        //
        public static WorldState Current
        {
            get
            {
                if (!Application.isPlaying)
                {
                    return null;
                }

                if (IsQuitting)
                {
                    return s_Current;
                }

                if (s_Current == null)
                {
                    s_Current = FindObjectOfType<WorldState>();
                    if (s_Current == null)
                    {
                        GameObject go = new GameObject("World State");

                        DontDestroyOnLoad(go);

                        s_Current = go.AddComponent<WorldState>();
                    }
                }
                return s_Current;
            }
        }
        //
        // State
        //
        public bool IsSavingSuspended { get; set; }

        //
        // Utility
        //
        public static string MakePathKey(Component comp)
        {
            StringBuilder sb = new StringBuilder();

            var trans = comp.transform;

            if (trans != comp)
            {
                // first, guarantee uniqueness from another comp on this Transform
                sb.Append(comp.GetType());
            }

            for (Transform iter = trans; iter; iter = iter.parent)
            {
                // Each ancestor's name is prepended. For example, a BoxCollider on "Baby" under
                // "World" yields "World/Baby/UnityEngine.BoxCollider". Siblings with identical
                // names get identical keys.
                sb.Insert(0, string.Format("{0}/", iter.name));
            }
            return sb.ToString();
        }

        //
        // Persistence Support
        //
        public void Save(string key, object value)
        {
            // While suspended, writes are dropped without notice and existing entries stay.
            if (!IsSavingSuspended)
            {
                if (SaveData.ContainsKey(key))
                {
                    SaveData[key] = value;
                }
                else
                {
                    SaveData.Add(key, value);
                }
            }
        }

        public object Restore(string key, bool remove= true)
        {
            object result;
            if (SaveData.TryGetValue(key, out result))
            {
                if (remove)
                {
                    SaveData.Remove(key);
                }
                return result;
            }
            // A missing key returns null, which looks the same as a stored null.
            return null;
        }

        public void ClearAll(bool suspendSaving=true)
        {
            SaveData.Clear();
            IsSavingSuspended = suspendSaving;
        }

        //
        // MonoBehaviour
        //
        protected virtual void Awake()
        {
            SaveData = new Dictionary<string, object>();
        }

        protected virtual void OnDestroy()
        {
            // Clears the cache only for the cached instance, so the next Current access searches
            // again.
            if (s_Current == this)
            {
                s_Current = null;
            }
        }

        protected virtual void OnApplicationQuit()
        {
            IsQuitting = true;
        }
    }
}
