namespace Babies.Swing {
    // In the order the swing settles: Swing.Motion reports Slow and Stop only when the value rises.
    public enum SwingMotion {
        Unknown,
        Fast,
        Slow,
        Stop
    }
}
