/*
 * A component for the drink scene's floor that only offers its own Transform, fetched on first use
 * and cached.
 */
using UnityEngine;

namespace Babies.Drink {
    public class Floor : MonoBehaviour {
        #region Properties
        public virtual Transform Transform {
            get {
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }
        #endregion

        #region Private data
        [System.NonSerialized]
        protected Transform m_Transform;
        #endregion
    }
}
