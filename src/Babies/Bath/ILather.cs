namespace Babies.Bath {

    /// <summary>
    /// Lather on a collider: the sponge adds to it, the hose's stream takes it off and makes it
    /// bubble.
    /// </summary>
    public interface ILather {
        void Lather(float amount);
        void Bubble(TubBubbleController bubbleController);
    }
}
