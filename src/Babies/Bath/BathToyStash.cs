/*
 * Holds the bath toys found among its children and shows one at a time; hidden toys are parked at
 * the stash's position with zero velocity. Start hides all and reveals a random one, and
 * RevealNextToy swaps the current toy for the next in order.
 */
using SagoTouch;
using System.Collections.Generic;
using UnityEngine;

namespace Babies.Bath
{
  ////////////////////////////////////////////////////////////////////////////////////////////////

  public class BathToyStash : MonoBehaviour
  {
    public BathToy CurrentToy => Toys[CurrentIndex];

    public Transform Transform
    {
      get
      {
        if (!m_Transform)
        {
          m_Transform = GetComponent<Transform>();
        }
        return m_Transform;
      }
    }

    public void RevealNextToy()
    {
      StashToy(CurrentToy);
      IncrementIndex();
      RevealToyAt(CurrentIndex);
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private int CurrentIndex { get; set; }
    private List<BathToy> Toys
    {
      get
      {
        if (m_Toys == null)
        {
          m_Toys = new List<BathToy>(GetComponentsInChildren<BathToy>());
        }
        return m_Toys;
      }
    }

    private void Start()
    {
      foreach (BathToy toy in Toys)
      {
        StashToy(toy);
      }

      // Random.Range with ints excludes the upper bound, so any index of the list can be chosen.
      RevealToyAt(Random.Range(0, Toys.Count));
    }

    private void RevealToyAt(int index)
    {
      CurrentIndex = index;
      CurrentToy.gameObject.SetActive(true);
    }

    private void StashToy(BathToy toy)
    {
      toy.gameObject.SetActive(false);
      toy.Position = Transform.position;
      toy.Velocity = Vector2.zero;
    }

    private void IncrementIndex()
    {
      // Wraps around: with 3 toys, index 2 advances to 0.
      CurrentIndex = (CurrentIndex + 1) % Toys.Count;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private List<BathToy> m_Toys;
    private Transform m_Transform;
  }
}
