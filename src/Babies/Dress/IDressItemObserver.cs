namespace Babies.Dress {

    /// <summary>
    /// Told by a DressItem, from its parents, when it is grabbed, dragged, released, and when a
    /// released item has left the view and gone back to its stash.
    /// </summary>
    public interface IDressItemObserver {
        void OnGrabItem(DressItem item);
        void OnDragItem(DressItem item);
        void OnReleaseItem(DressItem item);
        void OnDiscardItem(DressItem item);
    }
}
