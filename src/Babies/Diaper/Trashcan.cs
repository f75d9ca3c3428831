/*
 * Drives a trashcan lid and decides when thrown objects have landed inside. Each frame, UpdateLid
 * eases the lid toward its target angle, plays the open and close sounds and sets LidState.
 * UpdateIncomingItems then sets the target to open when any item is incoming or a touch is held on
 * the can, and to closed otherwise. Trashable objects add and remove themselves through
 * AddToIncoming and RemoveFromIncoming. An incoming item that is Eligible and below
 * TrashedPosition is told it landed and is dropped from the list.
 */
using UnityEngine;
using System.Collections.Generic;

using SagoTouch;

namespace Babies.Diaper
{
	public class Trashcan : MonoBehaviour
	{
		public enum States
		{
			Opening,
			Open,
			Closing,
			Closed
		}

		[SerializeField]
		public DiaperSceneController SceneController;

		[SerializeField]
		public AnimationCurve LidCurve;

		[SerializeField]
		public Transform Lid;

		[SerializeField]
		public Transform LidHeight;

		[SerializeField]
		public Transform ThrowHeight;

		[SerializeField]
		public Transform TrashedPosition;

		[SerializeField]
		public Transform LeftBound;

		[SerializeField]
		public Transform RightBound;

		Transform m_Transform;

		TouchAreaObserver m_TouchAreaObserver;

		List<Trashable> m_IncomingItems;

		BoxCollider2D m_OverlapCollider;

		public Transform Transform
		{
			get
			{
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		/// <summary>
		/// Opening and Closing follow the direction the lid moved this frame. Open and Closed are
		/// set only when the lid rests exactly at 70 or 0.
		/// </summary>
		public States LidState { get; set; }

		public BoxCollider2D OverlapCollider
		{
			get
			{
				m_OverlapCollider = m_OverlapCollider ?? GetComponent<BoxCollider2D>();
				return m_OverlapCollider;
			}
		}

		TouchAreaObserver TouchAreaObserver
		{
			get
			{
				m_TouchAreaObserver = m_TouchAreaObserver ?? GetComponent<TouchAreaObserver>();
				return m_TouchAreaObserver;
			}
		}

		List<Trashable> IncomingItems
		{
			get
			{
				m_IncomingItems = m_IncomingItems ?? new List<Trashable>();
				return m_IncomingItems;
			}
		}

		private float CurrentRotation { get; set; }

		private float TargetRotation { get; set; }

		float OpenRotation
		{
			get
			{
				return 70.0f;
			}
		}

		float RotationResponse
		{
			get
			{
				return 0.4f;
			}
		}

		Touch Touch { get; set; }

		void Start()
		{
			TouchAreaObserver.TouchDownDelegate = TouchDown;
			TouchAreaObserver.TouchUpDelegate = TouchUp;

			LidState = States.Closed;

			CurrentRotation = 0.0f;
			TargetRotation = 0.0f;
		}

		void Update()
		{

			UpdateLid();
			UpdateIncomingItems();
		}

		public void AddToIncoming(Trashable item)
		{

			// Items already flagged Trashed are refused and duplicates are skipped, so each item
			// appears at most once.
			if (!item.Trashed && !IncomingItems.Contains(item))
			{
				IncomingItems.Add(item);
			}
		}

		public void RemoveFromIncoming(Trashable item)
		{


			if (IncomingItems.Contains(item))
			{
				IncomingItems.Remove(item);
			}
		}

		void TouchDown(TouchArea touchArea, Touch touch)
		{
			Touch = touch;
		}

		void TouchUp(TouchArea touchArea, Touch touch)
		{
			// Only the touch stored on touch down clears it, and a newer touch down replaces the
			// stored one.
			if (touch == Touch)
			{
				Touch = null;
			}
		}

		void UpdateLid()
		{
			// The open sound is requested while the lid is within 1.5 degrees of shut and its
			// target is open. The close sound is requested while the lid is fully open and its
			// target is shut.
			if (CurrentRotation < 1.5f)
			{
				if (Mathf.Approximately(TargetRotation, OpenRotation))
				{
					DiaperSoundController.Instance.TrashcanOpen();
				}
			}

			if (Mathf.Approximately(CurrentRotation, OpenRotation))
			{
				if (Mathf.Approximately(TargetRotation, 0f))
				{
					DiaperSoundController.Instance.TrashcanClose();
				}
			}

			if (CurrentRotation != TargetRotation)
			{

				// The lid moves 40% of the remaining gap each frame, and at least 0.1 degree, so it
				// eases toward the target and reaches it.
				float deltaRotation = Mathf.Max(Mathf.Abs(CurrentRotation - TargetRotation) * RotationResponse, 0.1f);
				// For example, opening from 0 goes to 28, then 44.8, then about 54.9. The 0.1
				// floor lets MoveTowards land exactly on the target, which the == checks below
				// depend on.
				float newRotation = Mathf.MoveTowards(CurrentRotation, TargetRotation, deltaRotation);

				float oldRotation = CurrentRotation;
				CurrentRotation = newRotation;

				if (oldRotation < CurrentRotation)
				{
					LidState = States.Opening;
				}
				if (oldRotation > CurrentRotation)
				{
					LidState = States.Closing;
				}

				// The lid turns toward negative z by the current angle.
				Lid.eulerAngles = -Vector3.forward * Mathf.Abs(CurrentRotation);
			}


			if (CurrentRotation == TargetRotation)
			{
				if (CurrentRotation == 0f)
				{
					LidState = States.Closed;
				}
				else if (CurrentRotation == OpenRotation)
				{
					LidState = States.Open;
				}
			}

		}

		void UpdateIncomingItems()
		{

			// Because this runs after UpdateLid, a change of target shows in the lid's motion on
			// the next frame.
			if (IncomingItems.Count > 0 || Touch != null)
			{
				TargetRotation = OpenRotation;
			}
			else
			{
				TargetRotation = 0f;
			}


			bool tossedItems = false;

			foreach (var item in IncomingItems)
			{


				if (item.Eligible)
				{
					if (item.Transform.position.y < TrashedPosition.position.y)
					{

						item.LandedInsideTrashcan();
						item.Trashed = true;

						tossedItems = true;
					}
				}

			}

			if (tossedItems)
			{
				// Items cannot be removed inside the foreach, so trashed ones are swept out here.
				// Their Trashed flag is cleared, which lets them be added again later.
				int i = 0;
				while (i < IncomingItems.Count)
				{
					if (IncomingItems[i].Trashed)
					{
						IncomingItems[i].Trashed = false;
						IncomingItems.Remove(IncomingItems[i]);
					}
					else
					{
						i++;
					}

				}
			}
		}
	}

}
