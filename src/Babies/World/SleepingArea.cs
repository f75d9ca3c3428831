/*
 * Describes a horizontal strip where people can be dropped to sleep. Two edge objects bound the
 * whole area. Each spot in the list is a center and width along the area's local x, and can be
 * marked occupied. Callers test positions with the InRange overloads and pick a free spot with
 * GetClosestAvailableSleepingSpot, which also gives each spot the area's transform so WorldCenter
 * works. The last enabled area is published as Current until it is disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Babies.World {
	public class SleepingArea : MonoBehaviour {
		[Serializable] // Serializable so we can use List<SleepingSpot>
		public class SleepingSpot {
			[SerializeField] protected float m_Center;
			[SerializeField] protected float m_Width;
			
			public float Center {
				get { return m_Center; }
			}
			
			public float Width {
				get { return m_Width; }
			}

			public bool IsOccupied {
				get; set;
			}

			public Transform Transform {
				get; set;
			}

			public float WorldCenter {
				// Transform must be assigned before this is read. GetClosestAvailableSleepingSpot
				// assigns it to every spot it scans.
				get { return Transform.TransformPoint(Center, 0, 0).x; }
			}
		}
		
		[SerializeField] protected GameObject m_LeftEdgeObject; // Interior, left-most position a person can be dropped into this area
		[SerializeField] protected GameObject m_RightEdgeObject; // Interior, right-most position a person can be dropped into this area
		[SerializeField] protected List<SleepingSpot> m_SleepingSpots; // The list of all slots someone can sleeping into
		[NonSerialized] protected Transform m_LeftEdge;
		[NonSerialized] protected Transform m_RightEdge;
		[NonSerialized] protected Transform m_Transform;

		/// <summary> The currently active SleepingArea </summary>
		public static SleepingArea Current {
			get; protected set;
		}

		public virtual Transform LeftEdge {
			get {
				// The lookup is cached once found. If no edge object is set, the edge stays null.
				if ((m_LeftEdge == null) && (m_LeftEdgeObject != null)) {
					m_LeftEdge = m_LeftEdgeObject.GetComponent<Transform>();
				}
				return m_LeftEdge;
			}
		}
		
		public virtual Transform RightEdge {
			get {
				if ((m_RightEdge == null) && (m_RightEdgeObject != null)) {
					m_RightEdge = m_RightEdgeObject.GetComponent<Transform>();
				}
				return m_RightEdge;
			}
		}
		
		public virtual List<SleepingSpot> SleepingSpots {
			get { return m_SleepingSpots; }
		}

		public virtual Transform Transform {
			get {
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		/// <summary> Determines whether a position xPos is within the boundary of the Sleeping Area </summary>
		public virtual bool InRange(float xPos) {
			// World x is compared against the edges directly, so the left edge must lie left of
			// the right edge for any x to match.
			return xPos >= LeftEdge.position.x && xPos <= RightEdge.position.x;
		}

		/// <summary> Determines whether a position xPos is within the boundary of a Sleeping Spot </summary>
		public virtual bool InRange(float xPos, SleepingSpot spot) {
			// The test runs in the area's local space. For example, a spot with center 1 and width
			// 2 covers local x 0..2, wherever the area sits.
			float localX = Transform.InverseTransformPoint(xPos, 0, 0).x;
			return (localX >= spot.Center - 0.5f * spot.Width && localX <= spot.Center + 0.5f * spot.Width);
		}

		/// <summary> Finds the unoccupied spot closest to the provided point </summary>
		public virtual SleepingSpot GetClosestAvailableSleepingSpot(float worldX) {
			SleepingSpot closestSlot = null;
			float shortestDistance = float.PositiveInfinity;
			foreach (SleepingSpot spot in SleepingSpots) {
				spot.Transform = Transform;
				if (!spot.IsOccupied) {
					// Only a strictly shorter distance replaces the current best, so ties keep the
					// earlier spot. The result is null when the list is empty or every spot is
					// occupied.
					float distance = Mathf.Abs(worldX - spot.WorldCenter);
					if (distance < shortestDistance) {
						shortestDistance = distance;
						closestSlot = spot;
					}
				}
			}

			return closestSlot;
		}
		
		// Methods	

		public virtual void Reset() {

		}

		protected virtual void OnEnable() {
			MakeCurrent(this);
		}

		protected virtual void OnDisable() {
			ResignCurrent(this);
		}

		protected virtual void OnDrawGizmosSelected() {
			if (SleepingSpots == null) {
				return;
			}
			// Drawing in local space lets Center and Width be used as they are. Occupied spots
			// show red and free ones green.
			Gizmos.matrix = Transform.localToWorldMatrix;
			foreach (SleepingSpot spot in SleepingSpots) {
				Gizmos.color = (spot.IsOccupied) ? Color.red : Color.green;
				Gizmos.DrawWireCube(new Vector3(spot.Center, 0f, 0f), new Vector3(spot.Width, 0.5f, 0f));
			}
		}
		
		protected static void MakeCurrent(SleepingArea instance) {
			Current = instance;
		}

		protected static void ResignCurrent(SleepingArea instance) {
			// Current is cleared only if this area still holds it, so an area enabled later keeps
			// its place.
			if (Current == instance) {
				Current = null;
			}
		}
	}
}
