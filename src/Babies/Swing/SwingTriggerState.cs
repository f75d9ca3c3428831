namespace Babies.Swing {
    // Ready first: nothing sets a trigger's initial state.
    public enum SwingTriggerState {
        Ready,
        Animating,
        Waiting
    }
}
