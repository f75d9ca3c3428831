using UnityEngine;

namespace Babies.Bath {

    /// <summary>
    /// Told by HoseStreamController, from its parents, when a stream particle hits the head.
    /// </summary>
    public interface IHoseStreamObserver {
        void OnStreamCollision(HoseStreamParticle particle, Collider2D collider);
    }
}
