using System.Collections.Generic;
using BabyPuppet;
using UnityEngine;

namespace Babies.Diaper
{
	/// <summary>
	/// A route for the robot arm through the positions of its child transforms, in order, as a smooth
	/// curve; PathPoint(0) is the first child and PathPoint(1) the last.
	/// </summary>
	public class Path : MonoBehaviour
	{
		public Vector2 PathPoint(float t)
		{
			var points = new List<Vector2>();
			foreach (Transform child in transform) {
				points.Add(child.position);
			}
			var bezier = new BezierPath();
			bezier.Interpolate(points, 0.5f);
			return bezier.CalculateBezierPoint(t);
		}
	}
}
