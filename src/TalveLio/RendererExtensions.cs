using UnityEngine;

namespace TalveLio
{
	/// <summary>
	/// Extensions for the Renderer class
	/// </summary>
	public static class RendererExtensions
	{
		/// <summary>
		/// Get the bounds of the renderer, supplying a default center if that should be zero (for sprites)
		/// </summary>
		public static Bounds GetBounds(this Renderer renderer)
		{
			Bounds bounds = renderer.bounds;
			// Zero-size bounds fall back to the transform's position as their center, so callers
			// still get a usable point.
			if(bounds.size == Vector3.zero)
			{
				bounds.center = renderer.GetComponent<Transform>().position;
			}

			return bounds;
		}
	}
}
