namespace Babies.Swing {
    // An eye is placed visible in the scene, so Visible comes first: Start's Disappear(false) then
    // hides it.
    public enum SwingEyeState {
        Visible,
        Disappearing,
        Hidden,
        Appearing
    }
}
