/*
 * Drives the baby puppet's reactions in the feeding scene by setting its named face behaviour, its
 * body behaviour and its target. Public methods react to game events such as food being shown,
 * moved, eaten or discarded, the face being splatted or cleaned, a towel being taken, or a poke.
 * The state queries read back the current face behaviour name, so they depend on the exact names
 * set here. Coroutines handle the timed follow-ups: returning to idle after chewing, a splat or a
 * poke, tracking the towel's distance, and a neglect timer that runs while the puppet is idle.
 */
using System.Collections;
using UnityEngine;
using BabyPuppet;

namespace Babies.Food {
	public class PuppetMaster : MonoBehaviour {
		private Puppet m_Puppet;

		/// <summary>
		/// The Puppet is found lazily in the children on first use.
		/// </summary>
		private Puppet Puppet { get { m_Puppet = m_Puppet ?? GetComponentInChildren<Puppet>(); return m_Puppet; } }
		/// <summary>
		/// OnNeglect counts as idle, so the neglect countdown keeps running during a neglect
		/// reaction.
		/// </summary>
		public bool IsIdle { get { return Puppet.FaceBehaviour.name == "Idle" || Puppet.FaceBehaviour.name == "OnNeglect"; } }
		/// <summary>
		/// The mouth shows open only for moods from High upward or exactly Low; moods between Low
		/// and High want food with the mouth closed.
		/// </summary>
		public bool IsMouthOpen { get { return Puppet.FaceBehaviour.name == "WantFood" && (Puppet.Mood >= MoodKey.High || Puppet.Mood == MoodKey.Low); } }
		public bool WillEatFood { get { return Puppet.FaceBehaviour.name == "WantFood"; } }
		public bool IsWary { get { return Puppet.FaceBehaviour.name == "AvoidFood"; } }
		public bool IsChewing { get { return Puppet.FaceBehaviour.name == "Chew"; } }
		public BowlController WantedBowl { get; set; }

		/// <summary>
		/// False during the 2.5 s cooldown that PokeTimerAsync runs after each poke.
		/// </summary>
		private bool CanPoke { get; set; }
		private float MoodChangeTime { get { return 5.0f; } }
		/// <summary>
		/// The seconds of idle time left before the next neglect reaction. It is reset to 5 by a
		/// poke and after each neglect reaction.
		/// </summary>
		private float MoodDecreaseTimer { get; set; }

		private void Start() {
			CanPoke = true;
			MoodDecreaseTimer = MoodChangeTime;
			StartCoroutine("DecreaseMoodOverTimeAsync");
		}
		private void Update() {
			// Interested needs a target. Once the target is gone, the puppet falls back to Idle.
			if (Puppet.FaceBehaviour.name == "Interested" && Puppet.Target == null)
				Idle();
		}

		public void Idle() {
			Puppet.Target = null;
			Puppet.SetFaceBehaviour("Idle");
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
		}

		/// <summary>
		/// A poke raises the mood one step and restarts the neglect countdown. Any poke during the
		/// cooldown is ignored.
		/// </summary>
		public void PokePuppet() {
			if (!CanPoke)
				return;

			Puppet.ApplyMoodChange(MoodChange.StepUp);
			Puppet.SetFaceBehaviour("OnPoke");
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
			StartCoroutine("PokeTimerAsync");
			MoodDecreaseTimer = MoodChangeTime;
		}

		public void Interested(BowlController bowl) {
			Puppet.Target = bowl.Transform;
			Puppet.Mood = bowl.FoodMood;

			Puppet.SetFaceBehaviour("Interested");
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
		}
		public void Interested(FoodBlob foodBlob) {
			Puppet.Target = foodBlob.Transform;
			Puppet.Mood = foodBlob.BowlController.FoodMood;

			Puppet.SetFaceBehaviour("Interested");
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
		}

		/// <summary>
		/// A bowl mood of 0 makes the puppet avoid the food. Any other mood shows the wanting face.
		/// Hungry already sets the reach body, so the branch below decides it: moods above Low keep
		/// reaching, and Low or less swaps back to the idle body.
		/// </summary>
		public void ReactToFood(FoodBlob foodBlob) {
			int moodVal = (int)foodBlob.BowlController.FoodMood;
			Puppet.Mood = (MoodKey)moodVal;
			if (moodVal == 0.0f)
				Wary(foodBlob.Transform);
			else {
				Hungry(foodBlob.Transform);
				if (moodVal > (int)MoodKey.Low)
					Puppet.SetBodyBehaviour<ReachBodyBehaviour>();
				else
					Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
			}
		}
		/// <summary>
		/// Reacts only when the puppet isn't already targeting something, so a moved blob never
		/// steals attention from another target.
		/// </summary>
		public void ReactToMovedFood(FoodBlob foodBlob) {
			bool hasNoTarget = Puppet.Target == null;
			if (!hasNoTarget)
				return;

			Puppet.Target = foodBlob.Transform;
			ReactToFood(foodBlob);
		}

		public void Wary(Transform target) {
			Puppet.Target = target;
			Puppet.SetFaceBehaviour("AvoidFood");
			Puppet.SetBodyBehaviour<AvoidBodyBehaviour>();
		}
		public void Hungry(Transform target) {
			Puppet.Target = target;
			Puppet.SetFaceBehaviour("WantFood");
			Puppet.SetBodyBehaviour<ReachBodyBehaviour>();
		}
		public void Chew() {
			Puppet.Target = null;
			Puppet.SetFaceBehaviour("Chew");
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();

			// The follow-up waits for the chew face to end and reacts only if no new target has
			// appeared by then.
			StartCoroutine(ReactToFoodAfterChewAsync());
		}
		public void ReactToFeeding() {
			Puppet.SetFaceBehaviour("FedReaction");
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
		}

		public void OnFaceSplat() {
			Puppet.Target = null;
			Puppet.SetFaceBehaviour("OnFaceSplat");
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
			StartCoroutine(SplatTimeoutAsync());
		}
		public void CleanedFace() {
			// StopCoroutine with a string stops only coroutines started by that name, which is why
			// ReactToTowelAsync is always started by name.
			StopCoroutine("ReactToTowelAsync");
			Puppet.SetFaceBehaviour("Interested");
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
			Puppet.ApplyMoodChange(MoodChange.StepUp);
		}

		public void OnGetTowel(Transform towel) {
			// A repeat call for the current towel returns early, so its tracking coroutine isn't
			// restarted.
			if (towel == Puppet.Target)
				return;
			StopCoroutine("ReactToTowelAsync");
			Puppet.Target = towel;
			Puppet.SetFaceBehaviour("Interested");
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();

			StartCoroutine("ReactToTowelAsync");
		}

		public void OnBlobDiscard(FoodBlob foodBlob) {
			// Only the blob the puppet is watching triggers the discard reaction.
			if (Puppet.Target == foodBlob.Transform) {
				Puppet.Target = null;
				Puppet.SetFaceBehaviour("OnBlobDiscard");
				Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
			}
		}

		public void FinishedFood() {
			Puppet.ApplyMoodChange(MoodChange.StepUp);
			Puppet.Target = null;
			Puppet.SetFaceBehaviour("OnFinishedFood");
		}

		private IEnumerator SetIdleAsync(float delay) {
			yield return new WaitForSeconds(delay);
			if (Puppet.Target == null)
				Idle();
		}
		private IEnumerator ReactToFoodAfterChewAsync() {
			while (IsChewing)
				yield return null;

			if (Puppet.Target == null) {
				ReactToFeeding();
				StartCoroutine(SetIdleAsync(1.5f));
			}
		}

		/// <summary>
		/// The distances give hysteresis. The face switches to OnClean below 1.0 and back to
		/// Interested above 1.5, so at 1.2 it keeps whichever it last had. The loop ends once the
		/// target changes or is cleared.
		/// </summary>
		private IEnumerator ReactToTowelAsync() {
			Transform towelTarget = Puppet.Target;
			bool towelIsClose = false;
			while (true) {
				if (Puppet.Target == null || Puppet.Target != towelTarget)
					yield break;

				float towelDistance = Vector2.Distance(Puppet.Face.Transform.position, Puppet.Target.position);

				if (towelDistance < 1.0f && !towelIsClose) {
					towelIsClose = true;
					Puppet.SetFaceBehaviour("OnClean");
				} else if (towelDistance > 1.5f && towelIsClose) {
					towelIsClose = false;
					Puppet.SetFaceBehaviour("Interested");
				}
				yield return null;
			}
		}

		/// <summary>
		/// If anything replaces OnFaceSplat within 1.5 s, the coroutine quits and leaves that
		/// behaviour alone. Otherwise it returns the puppet to Idle.
		/// </summary>
		private IEnumerator SplatTimeoutAsync() {
			float timer = 0;
			float timeout = 1.5f;
			while (timer < timeout) {
				timer += Time.deltaTime;
				if (Puppet.FaceBehaviour.name == "OnFaceSplat")
					yield return null;
				else
					yield break;
			}
			Puppet.SetFaceBehaviour("Idle");
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
		}

		/// <summary>
		/// Each 5 s of idle time triggers a neglect face. On values 0 to 4 of a 0 to 9 roll, a 50%
		/// chance, the puppet reaches for WantedBowl if one is set; otherwise it clears its target.
		/// </summary>
		private IEnumerator DecreaseMoodOverTimeAsync() {
			while (true) {
				if (IsIdle) {
					MoodDecreaseTimer -= Time.deltaTime;
					if (MoodDecreaseTimer <= 0) {
						Puppet.SetFaceBehaviour("OnNeglect");
						MoodDecreaseTimer = MoodChangeTime;

						int rand = UnityEngine.Random.Range(0, 10);
						if (rand < 5 && WantedBowl != null) {
							Puppet.Target = WantedBowl.Transform;
							Puppet.SetBodyBehaviour<ReachBodyBehaviour>();
						} else {
							Puppet.Target = null;
							Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
						}
					}
				}

				yield return null;
			}
		}

		/// <summary>
		/// Blocks pokes for 2.5 s, then returns to Idle unless something became the target in the
		/// meantime.
		/// </summary>
		private IEnumerator PokeTimerAsync() {
			CanPoke = false;
			float pokeTimeOut = 2.5f;
			float timer = Mathf.Epsilon;
			while (timer < pokeTimeOut) {
				timer += Time.deltaTime;
				yield return null;
			}
			CanPoke = true;
			if (Puppet.Target == null)
				Idle();
		}
	}
}
