namespace Babies.Swing {
    // A value: the scene controller sets the members of its field, which nothing creates.
    public struct SwingTimeout {
        public float Delay;
        public float Duration;
        public float Elapsed;
    }
}
