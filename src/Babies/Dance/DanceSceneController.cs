/*
 * Runs the dance activity: once this scene has transitioned in, a coroutine reveals a random item
 * in each item stash, one stash per delay. Triggered items play their notes, emit bubbles and
 * start a dance move. Discarded items are replaced from their own stash. Poking the puppet starts
 * a move with the first active item found under the scene.
 */
using UnityEngine;
using System.Collections;
using Babies.Activity;
using SagoNavigation;

namespace Babies.Dance
{
	public class DanceSceneController : ActivitySceneController, IDanceItemObserver
	{
		DanceMoveController DanceMoveController
		{
			get
			{
				// Found on first use, then cached.
				m_DanceMoveController =m_DanceMoveController ?? GetComponentInChildren<DanceMoveController>();
				return m_DanceMoveController;
			}
		}
		
		DanceMoveController m_DanceMoveController;
		
		public override void OnSceneDidTransitionIn (SceneController sceneController, SceneTransition transition)
		{
			base.OnSceneDidTransitionIn (sceneController, transition);

			// Transition callbacks carry a scene controller, so the intro runs only when that
			// controller is this one.
			if (sceneController == this)
				StartCoroutine(RunIntro(0.6f));
		}

		IEnumerator RunIntro(float delay)
		{
			// wait 1 frame so the puppet can set his initial face
			yield return null;

			// Passing true includes inactive stashes. With the 0.6 s delay, three stashes reveal
			// at 0, 0.6 and 1.2 s.
			var itemStashes = GetComponentsInChildren<DanceItemStash>(true);
			foreach(var itemStash in itemStashes)
			{
				itemStash.RevealRandomItem();
				yield return new WaitForSeconds(delay);
			}
		}

		// IDanceItemObserver Handlers

		public void OnTriggerItem(DanceItem item)
		{
			// play item
			int notes = item.PlayNotes();
			// A zero note count means nothing played, so no bubbles or move follow.
			if (notes > 0)
			{
				item.EmitBubbles(notes);
				DanceMoveController.OnTriggerItem(item);
			}
		}

		public void OnDiscardItem(DanceItem item)
		{
			// replace item
			item.Stash.RevealNextItem();
		}
		
		// ActivitySceneController
		
		public override void OnPokePuppet (BabyPuppet.Puppet puppet)
		{
			var item = GetComponentInChildren<DanceItem>();
			if (item)
				DanceMoveController.OnTriggerItem(item);
		}
	}
}
