// Stand-in for the maker's layout library (SagoLayout), written from the game's callers (the Continue
// button): the artboard its meshes are laid out on, seen through a camera, and the size-in-points marker.
using UnityEngine;

namespace SagoLayout {
	public class Artboard : MonoBehaviour {
		[SerializeField] Camera m_Camera;

		// The camera the artboard is seen through: the one set, else one under or above the artboard, else the main one.
		public Camera Camera {
			get {
				if (!m_Camera) m_Camera = GetComponentInChildren<Camera>();
				if (!m_Camera) m_Camera = GetComponentInParent<Camera>();
				if (!m_Camera) m_Camera = Camera.main;
				return m_Camera;
			}
			set { m_Camera = value; }
		}

		public Transform Transform { get { return transform; } }
	}

	// Marks an object laid out at a size in screen points; the game only looks it up.
	public class SizeInPoints : MonoBehaviour {
	}
}
