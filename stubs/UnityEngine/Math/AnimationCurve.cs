// Stand-in for the game engine's math types (UnityEngine), written for this project so the game's scripts run under plain .NET.
using System;
using System.Linq;

namespace UnityEngine {
	public struct Keyframe {
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent) {
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	// Keys sorted by time; cubic Hermite segments; held at the first/last value outside the keys.
	[Serializable]
	public class AnimationCurve {
		Keyframe[] m_Keys;

		public AnimationCurve() {
			m_Keys = new Keyframe[0];
		}

		public AnimationCurve(params Keyframe[] keys) {
			this.keys = keys;
		}

		// A copy, as the engine returns; setting sorts by time.
		public Keyframe[] keys {
			get { return (Keyframe[])m_Keys.Clone(); }
			set {
				m_Keys = value != null ? value.OrderBy(k => k.time).ToArray() : new Keyframe[0];
			}
		}

		public int length { get { return m_Keys.Length; } }

		// Returns the new key's index, or -1 if a key already sits at that time.
		public int AddKey(Keyframe key) {
			int index = 0;
			while (index < m_Keys.Length && m_Keys[index].time < key.time) {
				index++;
			}
			if (index < m_Keys.Length && m_Keys[index].time == key.time) {
				return -1;
			}
			Keyframe[] k = new Keyframe[m_Keys.Length + 1];
			Array.Copy(m_Keys, 0, k, 0, index);
			k[index] = key;
			Array.Copy(m_Keys, index, k, index + 1, m_Keys.Length - index);
			m_Keys = k;
			return index;
		}

		// Adds a key with smooth tangents (the slope toward its neighbours).
		public int AddKey(float time, float value) {
			int index = AddKey(new Keyframe(time, value));
			if (index < 0 || m_Keys.Length < 2) {
				return index;
			}
			float slope;
			if (index == 0) {
				slope = Slope(m_Keys[0], m_Keys[1]);
			} else if (index == m_Keys.Length - 1) {
				slope = Slope(m_Keys[index - 1], m_Keys[index]);
			} else {
				slope = 0.5f * Slope(m_Keys[index - 1], m_Keys[index]) + 0.5f * Slope(m_Keys[index], m_Keys[index + 1]);
			}
			m_Keys[index].inTangent = slope;
			m_Keys[index].outTangent = slope;
			return index;
		}

		static float Slope(Keyframe a, Keyframe b) {
			float dt = b.time - a.time;
			return Math.Abs(dt) > 1e-6f ? (b.value - a.value) / dt : 0f;
		}

		public float Evaluate(float time) {
			int n = m_Keys.Length;
			if (n == 0) {
				return 0f;
			}
			if (time <= m_Keys[0].time) {
				return m_Keys[0].value;
			}
			if (time >= m_Keys[n - 1].time) {
				return m_Keys[n - 1].value;
			}
			int i = 0;
			while (time >= m_Keys[i + 1].time) {
				i++;
			}
			Keyframe k0 = m_Keys[i];
			Keyframe k1 = m_Keys[i + 1];
			float dt = k1.time - k0.time;
			// An infinite tangent makes the segment a step that holds k0's value.
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) {
				return k0.value;
			}
			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float m0 = k0.outTangent * dt;
			float m1 = k1.inTangent * dt;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * m0 + h01 * k1.value + h11 * m1;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
	}
}
