namespace Babies.Bath {

    /// <summary>
    /// Told by a BathItem, from its parents, when it is grabbed, dragged, released, crosses the
    /// water's surface or leaves the screen for good.
    /// </summary>
    public interface IBathItemObserver {
        void OnGrabItem(BathItem item);
        void OnDragItem(BathItem item);
        void OnReleaseItem(BathItem item);
        void OnItemEnterTub(BathItem item, Tub tub);
        void OnItemExitTub(BathItem item, Tub tub);
        void OnDiscardItem(BathItem item);
    }
}
