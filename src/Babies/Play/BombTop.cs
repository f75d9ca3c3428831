/*
 * Top piece of the bomb toy, caching its 2D rigidbody, slider joint, spring joint and transform on
 * first access. The bomb changes the spring joint's distance to pop this piece out and pull it
 * back, and reparents it beside itself.
 */
using UnityEngine;

namespace Babies.Play {
    public class BombTop : MonoBehaviour {
        [System.NonSerialized] protected Rigidbody2D m_Body;
        public Rigidbody2D Body { get { m_Body = m_Body ?? GetComponent<Rigidbody2D>(); return m_Body; } }

        [System.NonSerialized] protected SliderJoint2D m_SliderJoint;
        public SliderJoint2D SliderJoint { get { m_SliderJoint = m_SliderJoint ?? GetComponent<SliderJoint2D>(); return m_SliderJoint; } }

        [System.NonSerialized] protected SpringJoint2D m_SpringJoint;
        public SpringJoint2D SpringJoint { get { m_SpringJoint = m_SpringJoint ?? GetComponent<SpringJoint2D>(); return m_SpringJoint; } }

        [System.NonSerialized] protected Transform m_Transform;
        public Transform Transform {
            get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; }
        }
    }
}
