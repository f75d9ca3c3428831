/*
 * Runs the baby-choosing menu: the buttons bounce in one at a time, and the first press picks the
 * baby and moves on to the next scene two seconds later.
 */
using System.Collections;
using UnityEngine;
using Babies.Activity;
using SagoApp;
using BabyPuppet;

namespace Babies.Menu {
	public class MenuSceneController : BaseSceneController {
		public void OnButtonPress(MenuButton button) {
			// Only the first press counts. Later presses are ignored, so the baby can't change
			// during the delay.
			if (!DidTriggerButton) {
				DidTriggerButton = true;
				ActivityBabyChooser.ActiveBaby = button.BabyName;
				button.Trigger();
				MenuSoundController.Instance.Selected();

				StartCoroutine(NavigateDelayed(2.0f));
			}
		}

		private bool DidTriggerButton { get; set; }

		protected override void Start() {
			base.Start();

			StartCoroutine(RunIntro(0.2f));
		}

		private IEnumerator RunIntro(float delay) {
			// Each button waits 0.2 s and then bounces in, in the order GetComponentsInChildren
			// returns them.
			foreach (MenuButton button in GetComponentsInChildren<MenuButton>()) {
				yield return new WaitForSeconds(delay);
				button.Bounce.Trigger();
				MenuSoundController.Instance.ButtonIn();
			}
		}

		private IEnumerator NavigateDelayed(float delay) {
			yield return new WaitForSeconds(delay);
			NavigateToNextScene();
		}
	}
}
