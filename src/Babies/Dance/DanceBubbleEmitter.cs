/*
 * Gives emitting items two things: a launch direction, which is the emitter's local up axis in
 * world space, and a spawn point placed at a random spot on a 0.1-unit circle around the emitter.
 */
using UnityEngine;

namespace Babies.Dance
{
public class DanceBubbleEmitter : MonoBehaviour
{
    private Transform m_Transform;
    
    public Vector2 Direction {
        get { return (Vector2)Transform.TransformDirection(Vector2.up); }
    }
    
    public Vector2 Position {
        get {
            // The integer overload is used, so the angle is a whole degree from -180 to 179.
            float angle = Random.Range(-180, 180);
            return Transform.position + Quaternion.Euler(angle * Vector3.forward) * (0.1f * Vector3.right);
        }
    }
    
    public Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<Transform>();
            return m_Transform;
        }
    }
}
}
