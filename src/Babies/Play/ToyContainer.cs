/*
 * Keeps the list of toys in the play area and parents them under itself. It reports the combined
 * state: whether any toy has moved, is moving or is being dragged, and the world bounds of the
 * toys not being dragged. AddToy and RemoveToy update the list first and then notify the toy and
 * the scene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Babies.Play
{
	public class ToyContainer : MonoBehaviour
	{
		public bool AnyToyHasMoved 
		{ 
			get 
			{ 
				foreach (Toy toy in Toys)
				{
					if (toy.HasMoved)
					{
						return true;
					}
				}

				return false;
			} 
			// Writing the flag sets it on every current toy, for example to clear all HasMoved
			// values at once.
			set 
			{
				foreach (Toy toy in Toys)
				{
					toy.HasMoved = value;
				}
			}
		}

		public bool AnyToyIsDragging 
		{ 
			get 
			{ 
				foreach (Toy toy in Toys)
				{
					if (toy.IsDragging)
					{
						return true;
					}
				}

				return false;
			} 
		}

		public bool AnyToyIsMoving
		{
			get
			{
				foreach (Toy toy in Toys)
				{
					if (toy.IsMoving)
					{
						return true;
					}
				}

				return false;
			} 
		}

		public Bounds Bounds
		{
			get
			{
				Bounds bounds = new Bounds();
				bounds.center = Camera.main.ViewportToWorldPoint((0.5f * Vector3.right));
				
				foreach (Toy t in Toys)
				{
					if (!t.IsDragging)
					{
						// Zero extents mark the starting placeholder, so the first non-dragged toy
						// replaces it. With no such toy, the result is a zero-size box at the
						// bottom centre of the main camera's view.
						if (bounds.extents == Vector3.zero)
						{
							bounds = t.Bounds;
						}
						else
						{
							bounds.Encapsulate(t.Bounds);
						}
					}
				}
				
				return bounds;
			}
		} 

		public PlaytimeSceneController Scene { get { m_Scene = m_Scene ?? GetComponentInParent<PlaytimeSceneController>(); return m_Scene; } }
		public List<Toy> Toys { get { m_Toys = m_Toys ?? new List<Toy>(); return m_Toys; } }
		public Transform Transform { get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; } }

		#region MonoProperties

		[NonSerialized] protected PlaytimeSceneController m_Scene;
		[NonSerialized] private List<Toy> m_Toys;
		[NonSerialized] protected Transform m_Transform;

		#endregion

		public Toy AddToy (Toy toy)
		{
			if (toy)
			{
				toy.Transform.parent = Transform;
				Toys.Add(toy);

				toy.OnAddedToContainer(this);
				Scene.OnToyAddedToContainer(toy);
			}

			return toy;
		}

		public Toy RemoveToy (Toy toy)
		{
			if (toy)
			{
				toy.Transform.parent = Transform.parent;
				Toys.Remove(toy);

				// The toy destroys its GameObject here; Unity defers that to the end of the frame,
				// so the scene still gets a usable reference.
				toy.OnRemovedFromContainer(this);
				Scene.OnToyRemovedFromContainer(toy);
			}
			
			return toy;
		}
	}
}
