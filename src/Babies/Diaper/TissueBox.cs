/*
 * Lets the player pull a tissue out of the box by dragging. The first touch down on the box is
 * captured, and each frame Update turns that touch's position into a rotation for RotationParent
 * and a target length for the PullTissue strip. Once the drag is long enough, a tissue is taken
 * from a pool of 30 inactive copies built in Start. That tissue is handed the live touch and
 * passed to the scene's puppet master, and the strip snaps back. RemoveTissue returns a tissue to
 * the pool by deactivating it, which is how GetTissue finds free ones.
 */
using UnityEngine;
using System.Collections.Generic;

using SagoTouch;

using Babies.Diaper;

namespace Babies.Diaper
{
	public class TissueBox : MonoBehaviour
	{

		[SerializeField]
		public DiaperSceneController SceneController;

		[SerializeField]
		public Trashcan Trashcan;

		[SerializeField]
		public Transform RotationParent;

		[SerializeField]
		public GameObject TissuePrefab;

		[SerializeField]
		public Transform PullBottom;

		[SerializeField]
		public Transform PullTop;

		[SerializeField]
		public Transform PullTissue;

		TouchAreaObserver m_TouchAreaObserver;

		Transform m_Transform;

		List<Tissue> m_ActiveTissues;

		List<Tissue> m_PooledTissues;

		TouchAreaObserver TouchAreaObserver
		{
			get
			{
				m_TouchAreaObserver = m_TouchAreaObserver ?? GetComponent<TouchAreaObserver>();
				return m_TouchAreaObserver;
			}
		}

		public Transform Transform
		{
			get
			{
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		List<Tissue> ActiveTissues
		{
			get
			{
				m_ActiveTissues = m_ActiveTissues ?? new List<Tissue>();
				return m_ActiveTissues;
			}
		}

		List<Tissue> PooledTissues
		{
			get
			{
				m_PooledTissues = m_PooledTissues ?? new List<Tissue>();
				return m_PooledTissues;
			}
		}

		/// <summary>
		/// The drag the box currently owns, or null when idle. It is cleared when the touch ends or
		/// when it is handed to a new tissue.
		/// </summary>
		Touch Touch{get;set;}

		float Rotation{ get; set; }

		void Start()
		{
			
			TouchAreaObserver.TouchDownDelegate = OnTouchDown;
			Rotation = 0.0f;

			PoolTissues();


		}

		void Update()
		{

			float lenghtOfTissue = 1f;

			if (Touch != null)
			{
				if (Touch.IsCancelledOrEnded)
				{
					Touch = null;
				}
				else
				{

					Vector2 touchPos = Camera.main.ScreenToWorldPoint(Touch.Position);
					// Touch points far below the slot are held 0.15 units under PullBottom.
					if (touchPos.y < PullBottom.position.y - 0.15f)
						touchPos.y = PullBottom.position.y - 0.15f;
					
					Vector2 toTouch  = touchPos - (Vector2)Transform.position;

					// tissue rotation
					// -------------------------------------------
					float targetRotation = Mathf.Rad2Deg * Mathf.Atan2(toTouch.y, toTouch.x) - 90f;
					float maxLength = PullTissue.localScale.y * 20;

					targetRotation = Mathf.Clamp(targetRotation, 5 - maxLength, -5 + maxLength);
					float delta = Mathf.Abs(targetRotation - Rotation);
					// Step size is 40% of the gap between the target and current rotation, so
					// rotation eases in and slows near the target.
					Rotation = Mathf.MoveTowards(Rotation, targetRotation, delta * .4f);
					//-------------------------------------------------------

					// tissue length
					// -------------------------------------------
					lenghtOfTissue = (touchPos - (Vector2)PullBottom.position).magnitude + 1;

					// add to tissue length to account for pulling down
					float downPull = touchPos.y - PullBottom.position.y;
					// Pulling below the slot shortens the target length, by at most 0.15 because
					// of the clamp above.
					if (downPull < 0)
						lenghtOfTissue += downPull;

					// -------------------------------------------------------

					float puppetTouchLimit = 2f;

					// At a target length of 2, a pooled tissue is spawned at PullTop and given the
					// touch. The strip's height is zeroed so that it regrows from nothing.
					if (lenghtOfTissue >= puppetTouchLimit)
					{

						Tissue newTissue =  GetTissue();

						if (newTissue != null)
						{
							newTissue.Transform.position = new Vector3(PullTop.position.x, PullTop.position.y, -2);
							SceneController.PuppetMaster.OnGetTissue(newTissue);
						}
						PullTissue.localScale = new Vector3(1, 0, 1);
					}




				}

				
			}
			else
			{
				// With no drag, the rotation decays by 10% of its value each frame back toward
				// upright.
				Rotation = Mathf.MoveTowards(Rotation, 0f, Mathf.Abs(Rotation) * .1f);

			}


			RotationParent.eulerAngles = new Vector3(0.0f, 0.0f, Rotation);


			// Create visual length of tissue
			// -------------------------------------------
			float deltaLength = Mathf.Abs(lenghtOfTissue - PullTissue.localScale.y);
			// The strip's height moves 15% of the way to the target each frame. Its width is
			// 1/height once it is taller than 1, so a strip of height 2 is drawn at half width.
			float newTissueLength = Mathf.MoveTowards(PullTissue.localScale.y, lenghtOfTissue, deltaLength * .15f);
			float newTissueThickness = Mathf.Min(1f, 1f / newTissueLength);

			PullTissue.localScale = new Vector3(newTissueThickness, newTissueLength, 1);
			// -------------------------------------------------------
		}

		public int ActiveTissueCount()
		{
			return ActiveTissues.Count;
		}

		public void RemoveTissue(Tissue tissue)
		{

			// Deactivating the tissue is what marks it as free for GetTissue.
			tissue.gameObject.SetActive(false);
			ActiveTissues.Remove(tissue);
			tissue.Reset();
		}

		void PoolTissues()
		{

			Tissue tissueToPlace = GetComponentInChildren<Tissue>();
			if (tissueToPlace == null)
			{
				Debug.Log("Couldn't find Tissue source object, can't create tissues");
				return;
			}

			// Thirty copies are made of the Tissue found under the box and parented to it, and the
			// template is then hidden. If there is no child Tissue, no pool is built and GetTissue
			// returns null.
			for (int i = 0; i < 30; i++)
			{

				GameObject newTissue = GameObject.Instantiate(tissueToPlace.gameObject);

				Tissue tissue = newTissue.GetComponent<Tissue>();
				tissue.Transform.parent = Transform;

				PooledTissues.Add(tissue);

				newTissue.SetActive(false);
			}

			tissueToPlace.gameObject.SetActive(false);

		}


		void OnTouchDown(TouchArea touchArea, Touch touch)
		{
			// Only the first touch is kept, and later touches are ignored while a drag is held.
			if (Touch == null)
			{
				Touch = touch;

				SceneController.PuppetMaster.SetTarget(PullTop);
			}


		}

		Tissue GetTissue()
		{

			Tissue newTissue = null;

			// A pooled tissue is free when its GameObject is inactive in the hierarchy. If none is
			// free, this returns null, and Update still resets the strip.
			for (int i = 0; i < PooledTissues.Count; i++)
			{
				Tissue item = PooledTissues[i];

				if (!item.gameObject.activeInHierarchy)
				{
					newTissue = item;
					break;
				}

			}


			if (newTissue == null)
			{
				return null;
			}

	
			ActiveTissues.Add(newTissue);

			newTissue.gameObject.SetActive(true);
			newTissue.Reactivate();
			newTissue.Box = this;

			// Ownership of the drag moves to the tissue, so the box's next Update treats it as
			// idle.
			newTissue.SupplyTouch(Touch);

			Touch = null;

			DiaperSoundController.Instance.GrabTissue();

			return newTissue;
		}

	}

}
