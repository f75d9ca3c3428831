/*
 * Hands out copies of the inactive child toys it collects in Awake. It picks prefabs at random
 * without repeats until each has been drawn, then refills the list. History maps each prefab name
 * to the last copy made, so ToyExists can refuse a second live copy of a prefab that disallows
 * multiple instances.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TalveLio;

namespace Babies.Play
{
	public class ToyPool : MonoBehaviour
	{
		#region MonoProperties

		[NonSerialized] protected List<Toy> m_AllToys;
		[NonSerialized] protected Dictionary<string, Toy> m_History;
		[NonSerialized] protected Transform m_Transform;
		[NonSerialized] protected List<Toy> m_UnusedToys;

		#endregion
		#region CustomProperties

		protected bool AnyToyAllowsMultipleInstances { get; set; }
		protected List<Toy> AllToys { get { m_AllToys = m_AllToys ?? new List<Toy>(); return m_AllToys; } set { m_AllToys = value; } }
		protected Dictionary<string, Toy> History { get { m_History = m_History ?? new Dictionary<string, Toy>(); return m_History; } }
		public Transform Transform { get { m_Transform = m_Transform ?? GetComponent<Transform>();	return m_Transform; } }
		protected List<Toy> UnusedToys { get { m_UnusedToys = m_UnusedToys ?? new List<Toy>(); return m_UnusedToys; } set { m_UnusedToys = value; } }

		#endregion

		#region Lifecycle

		private void Awake ()
		{
			AllToys = new List<Toy>(GetComponentsInChildren<Toy>(false));
			
			foreach (Toy toy in AllToys)
			{
				// This is computed once. If no prefab allows multiple instances and every prefab
				// already has a live copy, CreateToy returns null instead of retrying.
				AnyToyAllowsMultipleInstances = AnyToyAllowsMultipleInstances || toy.AllowMultipleInstances;
				toy.gameObject.SetActive(false);
			}
		}

		#endregion

		public Toy CreateToy ()
		{
			if (AllToys.Count == 0)
			{
				return null;
			}

			// Get a random Toy
			Toy prefab = null;

			if (UnusedToys.Count == 0)
			{
				UnusedToys = new List<Toy>(AllToys);
				prefab = UnusedToys[UnityEngine.Random.Range(0, UnusedToys.Count)];
				UnusedToys.Remove(prefab);
			}
			else if (UnusedToys.Count == 1)
			{
				prefab = UnusedToys[0];
				UnusedToys = new List<Toy>();
				UnusedToys.Remove(prefab);
			}
			else
			{
				prefab = UnusedToys[UnityEngine.Random.Range(0, UnusedToys.Count)];
				UnusedToys.Remove(prefab);
			}

			if (!prefab.AllowMultipleInstances && 
				ToyExists(prefab))
			{
				// A retry draws the next prefab from UnusedToys. A copy only counts as existing
				// until it is destroyed, because Unity's null check treats a destroyed Toy as
				// null.
				if (AnyToyAllowsMultipleInstances || AllToys.Exists(toy => !ToyExists(toy)))
				{
					// If this toy doesn't allow multiple instances, look for another
					return CreateToy();
				}
				else
				{
					return null;
				}
			}
			
			// Instantiate and add to the top
			Toy newToy = GameObject.Instantiate(prefab.gameObject).GetComponent<Toy>();
			newToy.gameObject.SetActive(true);
			// Naming the copy after the prefab replaces the name Instantiate gives it, and this
			// name is the History key that ToyExists looks up.
			newToy.gameObject.name = prefab.name;
			newToy.Transform.parent = Transform.parent;
			newToy.Transform.position = prefab.Transform.position;
			
			// Add to history
			if (History.ContainsKey(newToy.name))
			{
				History[newToy.name] = newToy;
			}
			else
			{
				History.Add(newToy.name, newToy);
			}

			return newToy;
		}

		protected bool ToyExists (Toy toy)
		{
			return History.ContainsKey(toy.name) &&
				History[toy.name] != null;
		}
	}
}
