namespace Babies.Swing {
    // The baby's reactions on the swing; each name is the name of a face behaviour on the puppet.
    public enum SwingEvent {
        OnSwingTouchBegan,
        OnSwingDragEnded,
        OnSwingTapEnded,
        OnSwingSlow,
        OnSwingStop,
        OnSwingTimeout,
        OnTriggerEnter,
        OnTriggerTouchBegan
    }
}
