/*
 * Holds a shuffled queue of the DressItems placed under it. RevealItem takes the first item out
 * into the stash's parent, and StashItem puts an item back at the end. On the first access to
 * Items, the stash collects its child items and deactivates its own object, which hides every item
 * while it stays parented here.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Babies.Dress
{
    public class DressItemStash : MonoBehaviour
    {
        List<DressItem> m_Items;
        Transform m_Transform;

        public DressItem LatestItem {
            get; private set;
        }

        public Transform Transform {
            get {
                if (!m_Transform) {
                    m_Transform = GetComponent<Transform>();
                }

                return m_Transform;
            }
        }

        public void RevealItem()
        {
            // Takes the front of the queue; when the queue is empty the call does nothing and
            // LatestItem keeps its old value.
            if (Items.Count > 0) {
                DressItem item = Items[0];
                // Moving the item up to the stash's parent takes it out of the deactivated stash
                // so it becomes visible.
                item.Transform.parent = Transform.parent;
                item.OnReveal(this);

                LatestItem = item;

                Items.Remove(item);
            }
        }

        public void StashItem(DressItem item)
        {
            // An item already queued is ignored, so a repeated discard cannot add it twice.
            if (!Items.Contains(item)) {
                Items.Add(item);
                item.Transform.parent = Transform;
                item.OnStash();
            }
        }

        List<DressItem> Items {
            get {
                if (m_Items == null) {
                    // The first access builds the list from the child items and then hides the
                    // stash object.
                    m_Items = new List<DressItem>(GetComponentsInChildren<DressItem>());
                    gameObject.SetActive(false);
                }
                
                return m_Items;
            }
        }

        void Start()
        {
            InitTouchAreas();
            ShuffleItems();
        }

        void InitTouchAreas()
        {
            var camera = Camera.main;

            // The true argument includes inactive children, so touch areas are set up even after
            // the stash has hidden itself.
            foreach (var area in GetComponentsInChildren<SagoTouch.TouchArea>(true)) {
                area.Camera = camera;
                area.UseUnboundTouches = true;
            }
        }

        void ShuffleItems()
        {
            // Swaps each position with a randomly chosen position anywhere in the list.
            for (int i = 0; i < Items.Count; ++i) {
                var item = Items[i];
                var index = Random.Range(0, Items.Count);

                Items[i] = Items[index];
                Items[index] = item;
            }
        }
    }
}
