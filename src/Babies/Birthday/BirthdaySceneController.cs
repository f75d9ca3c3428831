using UnityEngine;
using System.Collections;
using Babies.Activity;
using BabyPuppet;

namespace Babies.Birthday {
	/// <summary>
	/// Runs the birthday scene: a wrapped gift arrives; handed to the baby it is unwrapped and opened
	/// and the baby dances, thrown away it is gone; either way a new gift comes.
	/// </summary>
	public class BirthdaySceneController : ActivitySceneController {
		private GiftController m_GiftController;
		private PuppetMaster m_PuppetMaster;
		private OpenGiftAnimator m_OpenGiftAnimator;
		private Table m_Table;

		#region Properties
		public GiftController GiftController {
			get {
				m_GiftController = m_GiftController ?? GetComponentInChildren<GiftController>();
				return m_GiftController;
			}
		}

		public PuppetMaster PuppetMaster {
			get {
				m_PuppetMaster = m_PuppetMaster ?? GetComponentInChildren<PuppetMaster>();
				return m_PuppetMaster;
			}
		}

		public OpenGiftAnimator OpenGiftAnimator {
			get {
				m_OpenGiftAnimator = m_OpenGiftAnimator ?? GetComponentInChildren<OpenGiftAnimator>();
				return m_OpenGiftAnimator;
			}
		}

		public Table Table {
			get {
				m_Table = m_Table ?? GetComponentInChildren<Table>();
				return m_Table;
			}
		}

		private float NewGiftDelay {
			get { return 1.0f; }
		}

		private float OpenDelay {
			// The box opens away for 1 s after the gift lands; the contents come out after it.
			get { return 1.5f; }
		}

		private float DanceStepTime {
			get { return 0.4f; }
		}
		#endregion

		#region Methods
		private void Start() {
			// wait 1 frame so the puppet master can set the puppet's initial face
			StartCoroutine(NewGiftAsync(0.0f));
		}

		public override void OnPokePuppet(Puppet puppet) {
			PuppetMaster.OnPoke();
		}

		private void SpawnGift() {
			Gift gift = GiftController.SpawnGift();
			gift.TableCorner = Table.Transform.position;
			gift.OnPickUp = OnPickUpGift;
			gift.OnLetGo = OnLetGoGift;
			gift.OnUnwrap = OnUnwrapGift;
			gift.OnDiscard = OnDiscardGift;
			PuppetMaster.OnNewGift(gift.Transform);
		}

		private void OnPickUpGift(Gift gift) {
			PuppetMaster.OnGrabGift(gift);
		}

		private void OnLetGoGift(Gift gift) {
			// Let go slowly by the baby, the gift is handed over; anywhere else it just drops.
			if (gift.CheckGiveBounds(Puppet)) {
				gift.Give(Puppet);
			} else {
				PuppetMaster.OnDroppedGift(gift);
			}
		}

		private void OnUnwrapGift(Gift gift) {
			// A balloon rises out of its box, so the baby looks up for it; other gifts stay at its feet.
			PuppetMaster.OnUnwrapGift(gift.Type == Gift.GiftTypes.Balloon);
			StartCoroutine(OpenGiftAsync(gift));
		}

		private void OnDiscardGift(Gift gift) {
			PuppetMaster.OnDiscardGift(gift.Transform);
			Destroy(gift.gameObject);
			StartCoroutine(NewGiftAsync(NewGiftDelay));
		}

		private IEnumerator OpenGiftAsync(Gift gift) {
			yield return new WaitForSeconds(OpenDelay);

			PuppetMaster.OnGiftOpened(gift);
			OpenGiftAnimator.SetMove(gift.Type.ToString());
			YieldInstruction opening = gift.Open();

			// The baby dances the gift's move through once, a pose a step.
			do {
				OpenGiftAnimator.Step();
				yield return new WaitForSeconds(DanceStepTime);
			} while (!OpenGiftAnimator.CurrentMove.IsComplete);
			yield return opening;

			OpenGiftAnimator.Reset();
			PuppetMaster.Idle();
			StartCoroutine(NewGiftAsync(NewGiftDelay));
		}

		private IEnumerator NewGiftAsync(float delay) {
			yield return new WaitForSeconds(delay);

			SpawnGift();
		}
		#endregion
	}
}
