using TalveLio;

namespace Babies.Bath {

    /// <summary>
    /// This is the pool of bubbles that TubBubbleController uses.
    /// </summary>
    public class TubBubblePool : AbstractComponentPool<TubBubble> {}
}
