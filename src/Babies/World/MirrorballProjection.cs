/*
 * Places and fades a light spot on a wall plane at a fixed z, driven by the Mirrorball it is bound
 * to. Initialize must run first to store the ball and copy its WallZ. After that the caller drives
 * ManualUpdate. ManualUpdate reflects the ball's light direction about the direction from the ball
 * to this object and casts that ray at the wall. It then either hides the renderer, or moves,
 * tints, rotates and stretches the Visuals transform from the hit point and its distance.
 */
using System;
using UnityEngine;
using SagoTouch;

namespace Babies.World {
	public class MirrorballProjection : MonoBehaviour {
		[SerializeField] protected Transform m_Visuals;
		[NonSerialized] protected MeshRenderer m_MeshRenderer;
		[NonSerialized] protected Transform m_Transform;

		public virtual Mirrorball Ball {
			get;
			protected set;
		}

		public virtual Color Color {
			get { return Material.color; }
			protected set { Material.color = value; }
		}

		public virtual Material Material {
			// Unity's MeshRenderer.material returns an instance owned by this renderer, so tinting
			// through Color does not change the shared material asset.
			get { return MeshRenderer.material; }
		}

		public virtual MeshRenderer MeshRenderer {
			get {
				m_MeshRenderer = m_MeshRenderer ?? GetComponentInChildren<MeshRenderer>();
				return m_MeshRenderer;
			}
		}

		public virtual Transform Transform {
			get {
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		public virtual Transform Visuals {
			get { return m_Visuals; }
		}

		public virtual float WallZ {
			get;
			protected set;
		}
		
		// Methods	

		public virtual void Initialize(Mirrorball ball) {
			Ball = ball;
			WallZ = ball.WallZ;
		}

		public virtual void ManualUpdate() {
			Vector3 lightDirection = Ball.LightDirection;
			Vector3 directionToBehindBall = (Transform.position - Ball.Transform.position).normalized;
			// The wall is a plane facing -z at z = WallZ. Raycast reports a hit only when the ray
			// actually meets it ahead of the ball.
			Plane wallPlane = new Plane(Vector3.back, new Vector3(0, 0, WallZ));

			// Find the placement of the projection on the wall
			Vector3 projectionAxis = Vector3.Reflect(lightDirection, directionToBehindBall);
			Ray projectionRay = new Ray(Ball.Transform.position, projectionAxis);
			float raycastDistance;

			if (wallPlane.Raycast(projectionRay, out raycastDistance)) {
				// The distance between the ball and the wall
				float distanceToWall = WallZ - Ball.Transform.position.z;

				// The farthest the projection can appear
				float fadeOutDistance = distanceToWall * 5.0f;

				// The maximum scale of the projection
				float maxProjectionScale = Mathf.Min(fadeOutDistance, 3.5f);

				// If the wall is too far away (or not found)...
				if (raycastDistance >= fadeOutDistance) {
					// ...then hide the projection.
					MeshRenderer.enabled = false;
				} 
				else {
					MeshRenderer.enabled = true;

					// Adjust the projection's location
					Vector3 wallPoint = projectionRay.GetPoint(raycastDistance);
					// InverseLerp clamps to 0..1. With distanceToWall 2 and maxProjectionScale
					// 3.5, a hit at distance 2 gives factor 1 (alpha 0.5), and a hit at 3.5 or
					// beyond gives factor 0 (alpha 0).
					float ballSilhouetteFactor = 1.0f - Mathf.InverseLerp(distanceToWall, maxProjectionScale, raycastDistance);
					Color c = Color;
					c.a = Mathf.Lerp(0f, 0.5f, ballSilhouetteFactor);
					Color = c;
					// Only x and y come from the hit point. z sits just in front of the ball, at
					// ball z + 0.1.
					Visuals.position = new Vector3(wallPoint.x, wallPoint.y, Ball.Transform.position.z + 0.1f);
					// The spot faces along -z, with its up axis turned toward the reflected ray.
					Visuals.rotation = Quaternion.LookRotation(Vector3.back, projectionAxis);

					// Adjust the projection's size
					float projectionScalar = 1 - Mathf.InverseLerp(distanceToWall, fadeOutDistance, raycastDistance);
					float projectionOffset = 2.0f - projectionScalar;
					float horizontalScale = Mathf.Lerp(1f, 4f, 1-projectionScalar);
					Visuals.localScale = new Vector3(projectionOffset, horizontalScale * projectionOffset, projectionOffset);
				}
			} 
			else {
				// A ray that never meets the wall also hides the spot.
				MeshRenderer.enabled = false;
			}
		}
	}
}
