// Stand-in for the game engine's math types (UnityEngine), written for this project so the game's scripts run under plain .NET.
using System;
using System.Globalization;

namespace UnityEngine {
	/// <summary>
	/// Unlike Unity's Quaternion, this one has no RotateTowards, ToAngleAxis, SetLookRotation,
	/// SetFromToRotation, Normalize or normalized members.
	/// </summary>
	public struct Quaternion {
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) {
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		// Degrees in [0, 360), decomposed in the engine's order: z, then x, then y.
		public Vector3 eulerAngles {
			get { return ToEuler(this); }
			set { this = Euler(value); }
		}

		public static Quaternion Euler(float x, float y, float z) {
			return Euler(new Vector3(x, y, z));
		}

		// q = qy * qx * qz: a vector is turned about z first, then x, then y (world axes).
		public static Quaternion Euler(Vector3 euler) {
			double hx = euler.x * Math.PI / 360.0, hy = euler.y * Math.PI / 360.0, hz = euler.z * Math.PI / 360.0;
			double sx = Math.Sin(hx), cx = Math.Cos(hx);
			double sy = Math.Sin(hy), cy = Math.Cos(hy);
			double sz = Math.Sin(hz), cz = Math.Cos(hz);
			return new Quaternion(
				(float)(cy * sx * cz + sy * cx * sz),
				(float)(sy * cx * cz - cy * sx * sz),
				(float)(cy * cx * sz - sy * sx * cz),
				(float)(cy * cx * cz + sy * sx * sz));
		}

		static Vector3 ToEuler(Quaternion q) {
			double x = q.x, y = q.y, z = q.z, w = q.w;
			double n = x * x + y * y + z * z + w * w;
			if (n < 1e-20) {
				return Vector3.zero;
			}
			double s = 2.0 / n;
			// Rotation matrix entries used by the ZXY decomposition (R = Ry * Rx * Rz).
			double m00 = 1 - s * (y * y + z * z);
			double m02 = s * (x * z + w * y);
			double m10 = s * (x * y + w * z);
			double m11 = 1 - s * (x * x + z * z);
			double m12 = s * (y * z - w * x);
			double m20 = s * (x * z - w * y);
			double m22 = 1 - s * (x * x + y * y);
			double cosX = Math.Sqrt(m02 * m02 + m22 * m22);
			double ex = Math.Atan2(-m12, cosX);
			double ey, ez;
			if (cosX > 1e-6) {
				ey = Math.Atan2(m02, m22);
				ez = Math.Atan2(m10, m11);
			} else {
				// Gimbal lock: only y +/- z is defined; the engine puts it all in y.
				ey = Math.Atan2(-m20, m00);
				ez = 0;
			}
			return new Vector3(PositiveDegrees(ex), PositiveDegrees(ey), PositiveDegrees(ez));
		}

		static float PositiveDegrees(double radians) {
			double deg = radians * (180.0 / Math.PI) % 360.0;
			if (deg < 0) {
				deg += 360.0;
			}
			float f = (float)deg + 0f;
			return f >= 360f ? 0f : f;
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis) {
			double len = Math.Sqrt((double)axis.x * axis.x + (double)axis.y * axis.y + (double)axis.z * axis.z);
			if (len < 1e-6) {
				return identity;
			}
			double half = angle * Math.PI / 360.0;
			double s = Math.Sin(half) / len;
			return new Quaternion((float)(axis.x * s), (float)(axis.y * s), (float)(axis.z * s), (float)Math.Cos(half));
		}

		public static Quaternion Inverse(Quaternion rotation) {
			float n = Dot(rotation, rotation);
			if (n < 1e-20f) {
				return identity;
			}
			return new Quaternion(-rotation.x / n, -rotation.y / n, -rotation.z / n, rotation.w / n);
		}

		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection) {
			Vector3 from = fromDirection.normalized;
			Vector3 to = toDirection.normalized;
			if (from == Vector3.zero || to == Vector3.zero) {
				return identity;
			}
			float d = Vector3.Dot(from, to);
			if (d >= 1f - 1e-6f) {
				return identity;
			}
			if (d <= -1f + 1e-6f) {
				// Opposite: half a turn about any axis perpendicular to 'from'.
				Vector3 axis = Vector3.Cross(Vector3.right, from);
				if (axis.sqrMagnitude < 1e-6f) {
					axis = Vector3.Cross(Vector3.up, from);
				}
				axis.Normalize();
				return new Quaternion(axis.x, axis.y, axis.z, 0f);
			}
			Vector3 c = Vector3.Cross(from, to);
			return Normalized(new Quaternion(c.x, c.y, c.z, 1f + d));
		}

		public static Quaternion LookRotation(Vector3 forward) {
			return LookRotation(forward, Vector3.up);
		}

		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
			Vector3 f = forward.normalized;
			// A zero forward returns identity silently here; Unity also returns identity but logs
			// a "Look rotation viewing vector is zero" message.
			if (f == Vector3.zero) {
				return identity;
			}
			Vector3 r = Vector3.Cross(upwards, f);
			if (r.sqrMagnitude < 1e-10f) {
				// Up parallel to forward: the engine falls back to the shortest turn from +z.
				return FromToRotation(Vector3.forward, f);
			}
			r.Normalize();
			Vector3 u = Vector3.Cross(f, r);
			return FromBasis(r, u, f);
		}

		// Columns of the rotation matrix: right, up, forward.
		static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f) {
			float m00 = r.x, m01 = u.x, m02 = f.x;
			float m10 = r.y, m11 = u.y, m12 = f.y;
			float m20 = r.z, m21 = u.z, m22 = f.z;
			float trace = m00 + m11 + m22;
			Quaternion q;
			if (trace > 0f) {
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			} else if (m00 > m11 && m00 > m22) {
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			} else if (m11 > m22) {
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			} else {
				float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
				q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
			}
			return Normalized(q);
		}

		static Quaternion Normalized(Quaternion q) {
			float n = (float)Math.Sqrt(Dot(q, q));
			if (n < 1e-10f) {
				return identity;
			}
			return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
		}

		public static float Dot(Quaternion a, Quaternion b) {
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		public static float Angle(Quaternion a, Quaternion b) {
			float d = Math.Min(Math.Abs(Dot(a, b)), 1f);
			return d > 0.999999f ? 0f : (float)Math.Acos(d) * 2f * Mathf.Rad2Deg;
		}

		// Normalized linear blend along the shorter arc; t is clamped to [0, 1].
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) {
			t = Mathf.Clamp01(t);
			float sign = Dot(a, b) < 0f ? -1f : 1f;
			return Normalized(new Quaternion(
				a.x + (sign * b.x - a.x) * t,
				a.y + (sign * b.y - a.y) * t,
				a.z + (sign * b.z - a.z) * t,
				a.w + (sign * b.w - a.w) * t));
		}

		// Spherical interpolation along the shorter arc; t is clamped to [0, 1].
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
			t = Mathf.Clamp01(t);
			double d = Dot(a, b);
			double sign = 1.0;
			if (d < 0) {
				d = -d;
				sign = -1.0;
			}
			double wa, wb;
			if (d > 0.9995) {
				wa = 1.0 - t;
				wb = t;
			} else {
				double theta = Math.Acos(d);
				double sinTheta = Math.Sin(theta);
				wa = Math.Sin((1.0 - t) * theta) / sinTheta;
				wb = Math.Sin(t * theta) / sinTheta;
			}
			wb *= sign;
			return Normalized(new Quaternion(
				(float)(wa * a.x + wb * b.x),
				(float)(wa * a.y + wb * b.y),
				(float)(wa * a.z + wb * b.z),
				(float)(wa * a.w + wb * b.w)));
		}

		public static Quaternion operator *(Quaternion lhs, Quaternion rhs) {
			return new Quaternion(
				lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
				lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
				lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
				lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
		}

		public static Vector3 operator *(Quaternion rotation, Vector3 point) {
			float x2 = rotation.x * 2f, y2 = rotation.y * 2f, z2 = rotation.z * 2f;
			float xx = rotation.x * x2, yy = rotation.y * y2, zz = rotation.z * z2;
			float xy = rotation.x * y2, xz = rotation.x * z2, yz = rotation.y * z2;
			float wx = rotation.w * x2, wy = rotation.w * y2, wz = rotation.w * z2;
			return new Vector3(
				(1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
				(xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z,
				(xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z);
		}

		public static bool operator ==(Quaternion lhs, Quaternion rhs) { return Dot(lhs, rhs) > 0.999999f; }
		public static bool operator !=(Quaternion lhs, Quaternion rhs) { return !(lhs == rhs); }

		public override bool Equals(object other) {
			if (!(other is Quaternion)) {
				return false;
			}
			Quaternion q = (Quaternion)other;
			return x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w);
		}

		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }

		public override string ToString() { return ToString("F1"); }

		public string ToString(string format) {
			CultureInfo c = CultureInfo.InvariantCulture;
			return "(" + x.ToString(format, c) + ", " + y.ToString(format, c) + ", " + z.ToString(format, c) + ", " + w.ToString(format, c) + ")";
		}
	}
}
