/*
 * Exposes the table object's Transform, fetched once and cached.
 */
using UnityEngine;


namespace Babies.Birthday {
	public class Table : MonoBehaviour {
		private Transform m_Transform;

		#region Properties
		public Transform Transform {
			get {
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}
		#endregion
	}
}
