using UnityEngine;

namespace TalveLio
{
	public static class MathUtil
	{
		// Degrees wrapped into [-180, 180), so a difference of angles takes the short way round.
		public static float WrappedAngle(float angle)
		{
			return WrappedPeriodic(angle, 360f, 0f);
		}

		// Wraps value into the period centred on offset, [offset - period/2, offset + period/2):
		// (value, 1, 0.5) gives [0, 1), (angle, 360, 0) gives [-180, 180). A period of 0 gives offset.
		public static float WrappedPeriodic(float value, float period, float offset)
		{
			if(period == 0f) return offset;

			float start = offset - 0.5f * period;
			float remainder = (value - start) % period;
			if(remainder < 0f) remainder += period;
			if(remainder >= period) remainder = 0f;
			return start + remainder;
		}

		public static float RandomSign()
		{
			return Random.value < 0.5f ? -1f : 1f;
		}

		// Degrees from one direction to the other in (-180, 180], counter-clockwise positive like a
		// z rotation; 0 when either is zero.
		public static float SignedAngle(Vector2 from, Vector2 to)
		{
			float cross = from.x * to.y - from.y * to.x;
			float dot = from.x * to.x + from.y * to.y;
			return Mathf.Atan2(cross, dot) * Mathf.Rad2Deg;
		}

		// Cubic Bezier curve through p0 (t = 0) and p3 (t = 1) with control points p1 and p2.
		public static Vector2 Bezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
		{
			float u = 1f - t;
			return (u * u * u) * p0 + (3f * u * u * t) * p1 + (3f * u * t * t) * p2 + (t * t * t) * p3;
		}

		// Angles in radians. The pole is +y: polar 0 is straight up, PI straight down. The azimuth
		// turns about y from +z (the front hemisphere of FacePartSocket) towards +x.
		public static Vector3 SphericalToCartesian(float radius, float polar, float azimuthal)
		{
			float ring = radius * Mathf.Sin(polar);
			return new Vector3(ring * Mathf.Sin(azimuthal), radius * Mathf.Cos(polar), ring * Mathf.Cos(azimuthal));
		}
	}
}
