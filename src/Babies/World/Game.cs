using System;
using UnityEngine;
using TalveLio;
using MelvoRo;

namespace Babies.World {
	/// <summary>
	/// Game dimensions and utility functions.
	/// </summary>
	public class Game {
		//
		// Dimensions and sizes.
		//
		
		// FoV in degrees.
		public static readonly float FieldOfView = 30.0f;
		
		// Aspect ratios.
		public static readonly float MaximumAspectRatio = 16.0f/9.0f;
		public static readonly float MinimumAspectRatio = 4.0f/3.0f; 
		
		// Bounds and sizes.
		public static readonly Bounds BoundsInMeters;
		public static readonly Bounds BoundsInPixels;
		public static readonly float  HeightInMeters;
		public static readonly float  HeightInPixels = 640.0f;
		public static readonly float  MetersToPixelsRatio;
		public static readonly float  PixelsToMetersRatio;
		public static readonly float  WidthInMeters;
		public static readonly float  WidthInPixels = 11360.0f;
		
		// Is the device relatively slow? (assume usually yes)
		public static bool IsSlowDevice {
			get {
                                var slowMakes = new String[] {"PowerVR SGX 540"};

                                    String deviceGpu;
                                    // The GL renderer string is queried through Java on every
                                    // access of this property.
                                    using (AndroidJavaClass gles = new AndroidJavaClass("android.opengl.GLES10")) {
                                        const int GL_RENDERER = 7937;
                                        deviceGpu = gles.CallStatic<String>("glGetString", GL_RENDERER);
                                    }

                                    // Only an exact, case-sensitive match of the whole renderer
                                    // string counts.
                                    foreach (var make in slowMakes) {
                                        if (make == deviceGpu) {
                                            return true;
                                        }
                                    }

				// An operating system version of 15 or lower also counts as slow.
				if (CalterelBiz.Controller.Instance && Convert.ToInt32(CalterelBiz.Controller.Instance.Native.OperatingSystemVersion) <= 15) {
					return true;
				}
				
				return false;
			}
		}
		
		// Is the device relatively low memory? (assume usually not)
		public static bool IsLowMemoryDevice {
			get {
				return false;
			}
		}
		
		// Thread unsafe static constructor sets up dimensions and stuff.
		// Constructor order is important!
		static Game () {
			// Bounds and sizes.
			BoundsInPixels = new Bounds();
			// WidthInPixels and HeightInPixels already hold their values here, because static
			// field initializers run before the static constructor body.
			BoundsInPixels.min = new Vector2(    0.0f,      0.0f);
			// Setting min and then max on an empty Bounds gives min (0,0,0) and max (11360,640,0),
			// with no depth.
			BoundsInPixels.max = new Vector2(WidthInPixels, HeightInPixels);
			
			MetersToPixelsRatio = 100.0f;
			// The ratios must be set before the conversions below use them; 1 m is 100 pixels.
			PixelsToMetersRatio = 0.01f;
			
			BoundsInMeters = new Bounds();
			BoundsInMeters.min = BoundsInPixels.min * PixelsToMetersRatio;
			BoundsInMeters.max = BoundsInPixels.max * PixelsToMetersRatio;
			
			HeightInMeters = HeightInPixels * PixelsToMetersRatio;
			// 11360 pixels give 113.6 m and 640 pixels give 6.4 m; the camera and particle
			// wrapping step by these.
			WidthInMeters  = WidthInPixels  * PixelsToMetersRatio;
		}
		
		// Calculates the view height in meters, at the given depth.
		public static float HeightInMetersAtZ (float z) {
			// Height grows by 2·tan(15°), about 0.536 m, per meter of depth. Example: z 10 gives
			// 6.4 + 5.36 = 11.76 m.
			return HeightInMeters + Mathf.Tan(0.5f * FieldOfView * Mathf.Deg2Rad) * 2 * z;
		}
		
		// Calculates the width in meters, at the given depth.
		public static float WidthInMetersAtZ (float z) {
			// Keeps the world's width-to-height ratio of 17.75, so z 0 returns the full 113.6 m.
			return HeightInMetersAtZ(z) * (WidthInMeters/HeightInMeters);
		}
		
		// Returns true if the target position is visible via the direction vector, but false
		// if a collider will block the visibility between the position and the collider.
		public static bool HitTest (Collider collider, Vector3 position) {
			if (collider == null) {
				return false;
			}
			
			var direction = collider.bounds.center - position;
			var distance = direction.magnitude;
			
			// A position at the collider's center returns true without casting.
			if (Mathf.Approximately(distance, 0.0f)) {
				return true;
			}
			
			var ray = new Ray(position, direction);
			var hit = new RaycastHit();
			
			// Physics.Raycast tests every collider in the scene up to the center distance; the
			// target is visible when nothing is hit or the first collider hit is the target itself.
			return !Physics.Raycast(ray, out hit, distance) || hit.collider == collider;
		}
		
		// Returns true if a ray cast from the camera through the given screen position
		// hits the collider.
		public static bool HitTest (Collider collider, Camera camera, Vector2 position) {
			if (collider == null) {
				return false;
			}
			
			// The ray length is limited to the distance from the camera to the collider's center,
			// and Collider.Raycast tests only this collider.
			var distance = (collider.bounds.center - camera.GetComponent<Transform>().position).magnitude;
			var camPosition = new Vector3(position.x, position.y, collider.bounds.center.z - camera.GetComponent<Transform>().position.z);
			var ray = camera.ScreenPointToRay(camPosition);
			var hit = new RaycastHit();
			
			return collider.Raycast(ray, out hit, distance);
		}
		
		// Returns true if the crop is visible within the camera bounds.
		public static bool ScreenTest (Camera camera, MeshAnimator animator) {
			if (animator != null) {
				var lower = camera.WorldToViewportPoint(animator.Crop.min);
				var upper = camera.WorldToViewportPoint(animator.Crop.max);
				// Overlap test in viewport space: true when any part of the crop's x and y range
				// lies inside the view, not only when all of it does.
				return (lower.x <= 1) && (lower.y <= 1) && (upper.x >= 0) && (upper.y >= 0);
			}
			return false;
		}
		
		// Meters to pixels conversion (do not mix these up!).
		public static float MetersToPixels (float meters) {
			return meters * MetersToPixelsRatio;
		}
		
		// Pixels to meters conversion (do not mix these up!).
		public static float PixelsToMeters (float pixels) {
			return pixels * PixelsToMetersRatio;
		}
		
		// Wraps a particle system by the dimension units.
		public static void WrapParticleSystem (ParticleSystem particleSystem, int dx, int dy) {
			if (particleSystem != null) {
				var particles = new ParticleSystem.Particle[particleSystem.particleCount];
				// GetParticles returns how many were copied; only that many are moved and written
				// back.
				var particleCount = particleSystem.GetParticles(particles);
				
				for (int i = 0; i < particleCount; i++) {
					var position = particles[i].position;
					// One unit of dx or dy moves a particle by a whole world width (113.6 m) or
					// height (6.4 m), matching the camera wrap.
					position.x += Game.WidthInMeters  * dx;
					position.y += Game.HeightInMeters * dy;
					particles[i].position = position;
				}
				
				particleSystem.SetParticles(particles, particleCount);
			}
		}
	}
}
