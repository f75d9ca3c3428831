/*
 * Turns a list of points into a chain of cubic Bezier curves that passes through every point, then
 * samples the chain with one parameter from 0 to 1. Interpolate must run first, since it rebuilds
 * ControlPoints and CurveCount, which CalculateBezierPoint reads.
 */
using System.Collections.Generic;
using UnityEngine;
using TalveLio;

namespace BabyPuppet
{
public class BezierPath
{

    public BezierPath()
    {
        ControlPoints = new List<Vector2 >();
    }

    public void Interpolate(List<Vector2> segmentPoints, float curvatureScale)
    {
        ControlPoints.Clear();

        // Special cases where there's not enough points for established interpolation algorithm
        if (segmentPoints.Count == 0)
        {
            // These additions go into the caller's list: no points become two origins, and one
            // point is doubled, so there is always at least one curve, possibly of zero length.
            segmentPoints.Add(Vector2.zero);
        }

        if (segmentPoints.Count == 1)
        {
            segmentPoints.Add(segmentPoints[0]);
        }

        Vector3 a, b, c, d, e, ab;
        // Each point gives its in-handle, itself and its out-handle, but the first has no
        // in-handle and the last no out-handle, so n points give 3n-2 control points.
        for (int i = 0; i < segmentPoints.Count; i++)
        {
            if (i == 0) // beginning curve
            {
                b = segmentPoints[i];
                c = segmentPoints[i + 1];

                ab = c - b;

                e = b + curvatureScale * ab;

                ControlPoints.Add(b);
                ControlPoints.Add(e);
            }
            else
                if (i == (segmentPoints.Count - 1))
            {
                // ending curve
                a = segmentPoints[i - 1];
                b = segmentPoints[i];

                ab = b - a;

                d = b - curvatureScale * ab;

                ControlPoints.Add(d);
                ControlPoints.Add(b);
            }
            else // middle curve
            {
                a = segmentPoints[i - 1];
                b = segmentPoints[i];
                c = segmentPoints[i + 1];

                ab = (c - a).normalized;

                d = b - curvatureScale * ab * (b - a).magnitude;
                e = b + curvatureScale * ab * (c - b).magnitude;

                ControlPoints.Add(d);
                ControlPoints.Add(b);
                ControlPoints.Add(e);
            }
        }

        // With 3n-2 control points this gives n-1 curves; for example, 4 points give 10 control
        // points and 3 curves.
        CurveCount = ((ControlPoints.Count - 1) / 3);
    }

    private List<Vector2> ControlPoints { get; set; }

    private int CurveCount { get; set; }

    public Vector2 CalculateBezierPoint(float tPath)
    {
        // Example with 3 curves: tPath 0.5 gives index 1, tLow 1/3, tHigh 2/3 and local t 0.5;
        // tPath 1 gives index 3, which is clamped to 2 with local t 1.
        int curveIndex = Mathf.Min(Mathf.FloorToInt(tPath * CurveCount), CurveCount - 1);
        float tLow = curveIndex / (CurveCount * 1f);
        float tHigh = (curveIndex + 1) / (CurveCount * 1f);
        float tCurve = (tPath - tLow) / (tHigh - tLow);

        return CalculateBezierPoint(curveIndex, tCurve);
    }

    // Private methods

    private Vector2 CalculateBezierPoint(int curveIndex, float t)
    {
        // Neighboring curves share an end point, so curve k uses control points 3k to 3k+3.
        int nodeIndex = curveIndex * 3;
        Vector2 p0 = ControlPoints[nodeIndex + 0];
        Vector2 p1 = ControlPoints[nodeIndex + 1];
        Vector2 p2 = ControlPoints[nodeIndex + 2];
        Vector2 p3 = ControlPoints[nodeIndex + 3];
        return MathUtil.Bezier (p0, p1, p2, p3, t);
    }
}
}
