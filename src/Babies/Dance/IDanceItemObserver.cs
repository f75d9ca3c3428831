namespace Babies.Dance {

    /// <summary>
    /// Told by a DanceItem, from its parents, when it is triggered (grabbed, shaken or landed hard)
    /// and when it has left the screen for good.
    /// </summary>
    public interface IDanceItemObserver {
        void OnTriggerItem(DanceItem item);
        void OnDiscardItem(DanceItem item);
    }
}
