// Stand-in for the game engine's math types (UnityEngine), written for this project so the game's scripts run under plain .NET.
using System;

namespace UnityEngine {
	// One generator for the whole program; the host calls InitState so that runs repeat.
	public static class Random {
		static System.Random s_Generator = new System.Random(0);
		static int s_Seed;

		public static void InitState(int seed) {
			s_Seed = seed;
			s_Generator = new System.Random(seed);
		}

		public static int seed {
			get { return s_Seed; }
			set { InitState(value); }
		}

		// In [0, 1], both ends included.
		public static float value {
			get { return (float)(s_Generator.Next(0x1000001) / (double)0x1000000); }
		}

		// Both ends included.
		public static float Range(float min, float max) {
			return min + (max - min) * value;
		}

		// min included, max excluded; with max < min the result is in (max, min].
		public static int Range(int min, int max) {
			if (min < max) {
				return (int)(min + (long)(s_Generator.NextDouble() * ((long)max - min)));
			}
			if (min > max) {
				return (int)(min - (long)(s_Generator.NextDouble() * ((long)min - max)));
			}
			return min;
		}

		public static Vector2 insideUnitCircle {
			get {
				double angle = s_Generator.NextDouble() * 2.0 * Math.PI;
				double r = Math.Sqrt(s_Generator.NextDouble());
				return new Vector2((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)));
			}
		}

		public static Vector3 onUnitSphere {
			get {
				// Uniform on the sphere: z uniform in [-1, 1], longitude uniform.
				double z = s_Generator.NextDouble() * 2.0 - 1.0;
				double angle = s_Generator.NextDouble() * 2.0 * Math.PI;
				double r = Math.Sqrt(Math.Max(0.0, 1.0 - z * z));
				return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
			}
		}

		public static Vector3 insideUnitSphere {
			get {
				Vector3 dir = onUnitSphere;
				return dir * (float)Math.Pow(s_Generator.NextDouble(), 1.0 / 3.0);
			}
		}
	}
}
