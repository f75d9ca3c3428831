// Stand-in for the easing library the game calls (SagoEasing): Penner-style curves.
using System;
using UnityEngine;

namespace SagoEasing {
	// Shared plumbing: percentage is clamped to [0, 1]; 0 gives startValue and 1 gives endValue exactly.
	// Each curve is written as f(t) with f(0) = 0 and f(1) = 1, scaled onto [startValue, endValue].
	static class Ease {
		public static float Apply(float startValue, float endValue, float percentage, Func<double, double> curve) {
			if (!(percentage > 0f)) {
				return startValue;
			}
			if (percentage >= 1f) {
				return endValue;
			}
			return startValue + (endValue - startValue) * (float)curve(percentage);
		}

		public static Vector3 Apply(Vector3 startValue, Vector3 endValue, float percentage, Func<double, double> curve) {
			if (!(percentage > 0f)) {
				return startValue;
			}
			if (percentage >= 1f) {
				return endValue;
			}
			float f = (float)curve(percentage);
			return startValue + (endValue - startValue) * f;
		}

		// Penner's elastic with amplitude taken as a multiple of the change (values below 1 act as 1)
		// and period as a fraction of the duration. Both are the same for every component, so a
		// Vector3 eases along one curve.
		public static double ElasticIn(double t, double amplitude, double period) {
			double s = Shift(amplitude, period);
			double a = Math.Max(1.0, amplitude);
			t -= 1.0;
			return -(a * Math.Pow(2.0, 10.0 * t) * Math.Sin((t - s) * (2.0 * Math.PI) / period));
		}

		public static double ElasticOut(double t, double amplitude, double period) {
			double s = Shift(amplitude, period);
			double a = Math.Max(1.0, amplitude);
			return a * Math.Pow(2.0, -10.0 * t) * Math.Sin((t - s) * (2.0 * Math.PI) / period) + 1.0;
		}

		static double Shift(double amplitude, double period) {
			if (amplitude <= 1.0) {
				return period / 4.0;
			}
			return period / (2.0 * Math.PI) * Math.Asin(1.0 / amplitude);
		}
	}

	public static class Back {
		const float DefaultOvershoot = 1.70158f;

		static Func<double, double> Out(double s) { return t => { t -= 1.0; return t * t * ((s + 1.0) * t + s) + 1.0; }; }

		static Func<double, double> InOut(double s) {
			s *= 1.525;
			return t => {
				t *= 2.0;
				if (t < 1.0) {
					return 0.5 * (t * t * ((s + 1.0) * t - s));
				}
				t -= 2.0;
				return 0.5 * (t * t * ((s + 1.0) * t + s) + 2.0);
			};
		}

		public static float EaseOut(float startValue, float endValue, float percentage) { return Ease.Apply(startValue, endValue, percentage, Out(DefaultOvershoot)); }
		public static float EaseOut(float startValue, float endValue, float percentage, float overshoot) { return Ease.Apply(startValue, endValue, percentage, Out(overshoot)); }

		public static float EaseInOut(float startValue, float endValue, float percentage, float overshoot) { return Ease.Apply(startValue, endValue, percentage, InOut(overshoot)); }
		public static Vector3 EaseInOut(Vector3 startValue, Vector3 endValue, float percentage) { return Ease.Apply(startValue, endValue, percentage, InOut(DefaultOvershoot)); }
	}

	public static class Cubic {
		static readonly Func<double, double> In = t => t * t * t;
		static readonly Func<double, double> Out = t => { t -= 1.0; return t * t * t + 1.0; };
		static readonly Func<double, double> InOut = t => {
			t *= 2.0;
			if (t < 1.0) {
				return 0.5 * t * t * t;
			}
			t -= 2.0;
			return 0.5 * (t * t * t + 2.0);
		};

		public static float EaseIn(float startValue, float endValue, float percentage) { return Ease.Apply(startValue, endValue, percentage, In); }
		public static Vector3 EaseIn(Vector3 startValue, Vector3 endValue, float percentage) { return Ease.Apply(startValue, endValue, percentage, In); }
		public static float EaseOut(float startValue, float endValue, float percentage) { return Ease.Apply(startValue, endValue, percentage, Out); }
		public static Vector3 EaseOut(Vector3 startValue, Vector3 endValue, float percentage) { return Ease.Apply(startValue, endValue, percentage, Out); }
		public static float EaseInOut(float startValue, float endValue, float percentage) { return Ease.Apply(startValue, endValue, percentage, InOut); }
	}

	public static class Elastic {
		// Penner's defaults: amplitude 1 (no extra overshoot), period 0.3.
		const float DefaultAmplitude = 1f;
		const float DefaultPeriod = 0.3f;

		static Func<double, double> In(double a, double p) { return t => Ease.ElasticIn(t, a, p); }
		static Func<double, double> Out(double a, double p) { return t => Ease.ElasticOut(t, a, p); }

		public static Vector3 EaseIn(Vector3 startValue, Vector3 endValue, float percentage, float amplitude, float period) { return Ease.Apply(startValue, endValue, percentage, In(amplitude, period)); }

		public static Vector3 EaseOut(Vector3 startValue, Vector3 endValue, float percentage) { return Ease.Apply(startValue, endValue, percentage, Out(DefaultAmplitude, DefaultPeriod)); }
		public static Vector3 EaseOut(Vector3 startValue, Vector3 endValue, float percentage, float amplitude, float period) { return Ease.Apply(startValue, endValue, percentage, Out(amplitude, period)); }
	}

	public static class Quadratic {
		static readonly Func<double, double> Out = t => -t * (t - 2.0);

		public static float EaseOut(float startValue, float endValue, float percentage) { return Ease.Apply(startValue, endValue, percentage, Out); }
	}

	public static class Quartic {
		static readonly Func<double, double> Out = t => { t -= 1.0; return 1.0 - t * t * t * t; };

		public static float EaseOut(float startValue, float endValue, float percentage) { return Ease.Apply(startValue, endValue, percentage, Out); }
	}

	public static class Sine {
		static readonly Func<double, double> In = t => 1.0 - Math.Cos(t * Math.PI / 2.0);
		static readonly Func<double, double> Out = t => Math.Sin(t * Math.PI / 2.0);
		static readonly Func<double, double> InOut = t => -0.5 * (Math.Cos(Math.PI * t) - 1.0);

		public static float EaseIn(float startValue, float endValue, float percentage) { return Ease.Apply(startValue, endValue, percentage, In); }
		public static float EaseOut(float startValue, float endValue, float percentage) { return Ease.Apply(startValue, endValue, percentage, Out); }
		public static Vector3 EaseOut(Vector3 startValue, Vector3 endValue, float percentage) { return Ease.Apply(startValue, endValue, percentage, Out); }
		public static float EaseInOut(float startValue, float endValue, float percentage) { return Ease.Apply(startValue, endValue, percentage, InOut); }
		public static Vector3 EaseInOut(Vector3 startValue, Vector3 endValue, float percentage) { return Ease.Apply(startValue, endValue, percentage, InOut); }
	}
}
