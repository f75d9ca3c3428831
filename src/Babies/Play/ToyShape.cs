/*
 * Sits on a toy's collider and tracks its contacts: the set of other toy shapes now touching it,
 * and a flag for touching a collider tagged "Floor". Collisions with other shapes are passed to
 * the parent Toy. A floor hit faster than a relative speed of 1 plays a sound.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Babies.Play
{
	public class ToyShape : MonoBehaviour
	{
		#region Properties
		
		public HashSet<ToyShape> CollidingToyShapes { get { m_CollidingToyShapes = m_CollidingToyShapes ?? new HashSet<ToyShape>();		return m_CollidingToyShapes; } }
		public bool IsColliding { get { return CollidingToyShapes.Count != 0; } }
		public bool IsCollidingWithFloor { get; protected set; }
		public Toy Toy { get { m_Toy = m_Toy ??											GetComponentInParent<Toy>();	return m_Toy; } }
		public Transform Transform { get { m_Transform = m_Transform ??							GetComponent<Transform>();		return m_Transform; } }
		
		#endregion
		#region MonoProperties
		
		[System.NonSerialized] protected HashSet<ToyShape> m_CollidingToyShapes;
		[System.NonSerialized] protected Toy m_Toy;
		[System.NonSerialized] protected Transform m_Transform;
		
		#endregion
		
		#region Lifecycle
		
		private void OnCollisionEnter2D (Collision2D collision)
		{
			ToyShape toyShape = collision.collider.GetComponent<ToyShape>();
			
			if (toyShape)
			{
				// The shape is added before the Toy is told and removed after it on exit, so
				// IsColliding includes this contact during both callbacks.
				CollidingToyShapes.Add(toyShape);
				Toy.OnToyShapeCollisionEnter2D(toyShape, collision);
			}
			
			if (collision.gameObject.tag == "Floor")
			{
				if (collision.relativeVelocity.magnitude > 1f)
				{
					PlaySoundController.Instance.HitFloor();
				}

				IsCollidingWithFloor = true;
			}
		}
		
		private void OnCollisionStay2D (Collision2D collision)
		{
			ToyShape toyShape = collision.collider.GetComponent<ToyShape>();
			
			if (toyShape)
			{
				Toy.OnToyShapeCollisionStay2D(toyShape, collision);
			}
		}
		
		private void OnCollisionExit2D (Collision2D collision)
		{
			ToyShape toyShape = collision.collider.GetComponent<ToyShape>();
			
			if (toyShape)
			{
				Toy.OnToyShapeCollisionExit2D(toyShape, collision);
				CollidingToyShapes.Remove(toyShape);
			}
			
			if (collision.gameObject.tag == "Floor")
			{
				// This is a single flag, not a count, so leaving any floor collider clears it even
				// if another floor collider still touches.
				IsCollidingWithFloor = false;
			}
		}
		
		#endregion
	}
}
