/*
 * Manages a fixed set of child items. At start, every item is switched off and parked at the stash
 * position. Each reveal parks the current item, switches on another one and restarts its trigger
 * count. RevealNextItem steps through the items in order, and RevealRandomItem may pick any of
 * them, including the same one again.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Babies.Dance
{

public class DanceItemStash : MonoBehaviour
{
    private List<DanceItem> m_Items;
    private Transform m_Transform;
    
    /// <summary>
    /// The index starts at 0, so the first reveal parks item 0 again, and it is already parked.
    /// </summary>
    public DanceItem CurrentItem { get { return Items[CurrentIndex]; } }
    
    public Transform Transform {
        get {
            if(!m_Transform)
                m_Transform = GetComponent<Transform>();
            return m_Transform;
        }
    }
    private int CurrentIndex { get; set; }
    
    private List<DanceItem> Items {
        get {
            if(m_Items == null) {
                // Built once. Start reads this list before it switches any item off, so the items
                // are collected while still active.
                m_Items = new List<DanceItem>(GetComponentsInChildren<DanceItem>());
            }
            return m_Items;
        }
    }
    
    public void RevealRandomItem()
    {
        StashItem(CurrentItem);
        RevealItemAt(Random.Range(0, Items.Count));
    }
    
    public void RevealNextItem()
    {
        StashItem(CurrentItem);
        IncrementIndex();
        RevealItemAt(CurrentIndex);
    }
    
    private void Start()
    {
        foreach(DanceItem item in Items) {
            StashItem(item);
        }
    }
    
    private void RevealItemAt(int index)
    {
        CurrentIndex = index;
        CurrentItem.gameObject.SetActive(true);
        CurrentItem.OnReveal();
    }
    
    private void StashItem(DanceItem item)
    {
        item.gameObject.SetActive(false);
        // Items come back at the stash position with no velocity.
        item.Position = (Vector2)Transform.position;
        item.Velocity = Vector2.zero;
    }
    
    private void IncrementIndex()
    {
        CurrentIndex = (CurrentIndex + 1) % Items.Count;
    }
}
}
