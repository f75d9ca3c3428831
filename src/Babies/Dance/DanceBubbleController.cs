/*
 * Hands out bubbles from a pool found lazily among the children. The pool's own object is switched
 * off at start. A bubble gets its position and velocity only when the pool actually yields one,
 * and that result is returned as is.
 */
using UnityEngine;

using SagoTouch;
using TalveLio;

namespace Babies.Dance
{
public class DanceBubbleController : MonoBehaviour
{
    private DanceBubblePool m_Pool;
    
    public DanceBubble CreateBubble(Vector2 position, Vector2 velocity)
    {
        DanceBubble bubble = Pool.Depool();
        // The pool's result is tested before use, so an empty pool returns nothing and no values
        // are assigned.
        if(bubble) {
            bubble.Position = position;
            bubble.Velocity = velocity;
        }
        return bubble;
    }
    
    private DanceBubblePool Pool {
        get {
            if(!m_Pool)
                m_Pool = GetComponentInChildren<DanceBubblePool>();
            return m_Pool;
        }
    }
    
    private void Start()
    {
        Pool.gameObject.SetActive(false);
    }
}
}
