// Stand-in for the game engine's coroutines and yield instructions, written for this project so the
// game's scripts run under plain .NET. A coroutine runs to its first yield at once; yield null resumes
// after the next Update, WaitForSeconds after that much game time, WaitForFixedUpdate after the next
// fixed step, and a Coroutine or IEnumerator when that one has finished.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction { internal Coroutines.Routine m_Routine; }
	public sealed class WaitForSeconds : YieldInstruction {
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public class AsyncOperation : YieldInstruction {
		/// <summary>
		/// Always reports done with progress 1 here, whereas Unity reports a real load still in
		/// progress.
		/// </summary>
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public bool allowSceneActivation { get; set; } = true;
	}
	public class ResourceRequest : AsyncOperation {
		internal Object m_Asset;
		public Object asset { get { return m_Asset; } }
	}

	internal static class Coroutines {
		internal enum Wait { Frame, Fixed }

		internal class Routine {
			public MonoBehaviour m_Owner;
			public IEnumerator m_Root;
			public string m_Name;
			public Coroutine m_Handle;
			public readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
			public Wait m_Wait;
			public double m_Until;
			public int m_Frame;
			public Routine m_WaitFor;
			public bool m_Done;
		}

		static readonly List<Routine> s_Routines = new List<Routine>();

		internal static void Clear() { s_Routines.Clear(); }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name) {
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var r = new Routine { m_Owner = owner, m_Root = routine, m_Name = name };
			r.m_Handle = new Coroutine { m_Routine = r };
			r.m_Stack.Push(routine);
			s_Routines.Add(r);
			Advance(r);
			return r.m_Handle;
		}

		internal static void Stop(MonoBehaviour owner, Func<Routine, bool> match) {
			foreach (Routine r in s_Routines.Where(r => ReferenceEquals(r.m_Owner, owner) && match(r)).ToArray()) Finish(r);
		}

		static void Finish(Routine r) { r.m_Done = true; s_Routines.Remove(r); }

		static void Advance(Routine r) {
			while (!r.m_Done) {
				IEnumerator it = r.m_Stack.Peek();
				bool more;
				try { more = it.MoveNext(); } catch (Exception e) { Player.Exception(e); Finish(r); return; }
				if (r.m_Done) return;
				if (!more) {
					r.m_Stack.Pop();
					if (r.m_Stack.Count == 0) { Finish(r); return; }
					continue;
				}
				r.m_WaitFor = null;
				r.m_Frame = Time.frameCount;
				switch (it.Current) {
					case WaitForSeconds w: r.m_Wait = Wait.Frame; r.m_Until = Time.time + w.m_Seconds - 1e-4; return;
					case WaitForFixedUpdate _: r.m_Wait = Wait.Fixed; return;
					case Coroutine c:
						if (c.m_Routine == null || c.m_Routine.m_Done) continue;
						r.m_Wait = Wait.Frame; r.m_Until = 0; r.m_WaitFor = c.m_Routine; return;
					case IEnumerator nested: r.m_Stack.Push(nested); continue;
					// WaitForEndOfFrame also lands here and waits for a later frame, unlike Unity,
					// which resumes it at the end of the current frame.
					default: r.m_Wait = Wait.Frame; r.m_Until = 0; return;
				}
			}
		}

		internal static void Resume(Wait phase) {
			foreach (Routine r in s_Routines.ToArray()) {
				if (r.m_Done) continue;
				// Only a destroyed owner ends the routine here; Unity also stops coroutines when
				// the owner's object is deactivated.
				if (!r.m_Owner) { Finish(r); continue; }
				if (r.m_Wait != phase) continue;
				if (phase == Wait.Frame) {
					if (r.m_WaitFor != null ? !r.m_WaitFor.m_Done : (r.m_Until > 0 ? Time.time < r.m_Until : r.m_Frame >= Time.frameCount)) continue;
				}
				Advance(r);
			}
		}
	}
}
