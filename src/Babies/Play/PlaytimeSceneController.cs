/*
 * Drives a puppet baby's reactions in the play scene by turning toy, poke, cannon and bomb events
 * into face behaviours, a look target (`Puppet.Target`) and a reaching or idle body behaviour.
 * Three coroutines, started and stopped by name, act as timers: a 7-second bored timer that most
 * reactions restart, a 3-second look timer that fires only if the puppet still watches the same
 * target, and a 0.8-second poke cooldown that gates `CanPoke`. Child components such as the
 * camera, puppet container, toy container, pool and rope spawners are found on first access and
 * cached. Each toy gets a random reach level once, and that level sets how hard the puppet pulls
 * toward it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BabyPuppet;
using Babies.Activity;

namespace Babies.Play
{
	public class PlaytimeSceneController : ActivitySceneController
	{

                /// <summary>
                /// False during the poke cooldown, so pokes are ignored for the first 0.8 s after
                /// `Start` and after each accepted poke.
                /// </summary>
                private bool CanPoke { get; set; }

		[System.NonSerialized] protected CameraController m_CameraController;
		[System.NonSerialized] protected PuppetContainer m_PuppetContainer;
		[System.NonSerialized] protected ToyContainer m_ToyContainer;
		/// <summary>
		/// Reach level from 0 to 3 for each toy, filled lazily by `GetLevel` and never cleared
		/// here.
		/// </summary>
		[System.NonSerialized] protected Dictionary<Toy, int> m_ToyReach;
		[System.NonSerialized] protected ToyPool m_ToyPool;
		[System.NonSerialized] protected RopeToySpawner[] m_ToySpawners;
		/// <summary>
		/// Rope spawners stop adding toys while `ToyCount` is at or above this value.
		/// </summary>
		[SerializeField] [Header("Toy Settings")] [Range(10, 100)] protected int m_ToyLimit;
		/// <summary>
		/// `SetFaceBehaviour` drops requests while the current face expression has been enabled for
		/// less than this many seconds.
		/// </summary>
		[Header("Face Expression Settings")] [Range(0, 1)] [SerializeField] protected float m_MinExpressionDuration = 0;

		public CameraController CameraController
		{
			get
			{
				// Searched for once on first access, then the cached reference is returned.
				m_CameraController = m_CameraController ?? GetComponentInChildren<CameraController>();
				return m_CameraController;
			}
		}

		public PuppetContainer PuppetContainer
		{
			get
			{
				if (m_PuppetContainer == null)
				{
					// `ApplyActiveBaby` runs only on the first access, before the container is
					// searched for.
					ApplyActiveBaby();
					m_PuppetContainer = GetComponentInChildren<PuppetContainer>();
				}
				return m_PuppetContainer;
			}
		}

		public ToyContainer ToyContainer
		{
			get
			{
				m_ToyContainer = m_ToyContainer ?? GetComponentInChildren<ToyContainer>();
				return m_ToyContainer;
			}
		}

		public Dictionary<Toy, int> ToyReach
		{
			get
			{
				m_ToyReach = m_ToyReach ?? new Dictionary<Toy, int>();
				return m_ToyReach;
			}
		}

		public ToyPool ToyPool
		{
			get
			{
				m_ToyPool = m_ToyPool ?? GetComponentInChildren<ToyPool>();
				return m_ToyPool;
			}
		}

		public RopeToySpawner[] RopeToySpawners
		{
			get
			{
				m_ToySpawners = m_ToySpawners ?? GetComponentsInChildren<RopeToySpawner>();
				return m_ToySpawners;
			}
		}

		public int ToyCount
		{
			get
			{
				// Counts container toys plus one for each spawner holding a toy, so 5 in the
				// container and 2 holding spawners give 7.
				var toyCount = this.ToyContainer.Toys.Count;

				foreach (var spawner in RopeToySpawners) if (spawner.Toy != null) toyCount++;
					
				return toyCount;
			}
		}

		public int ToyLimit
		{
			get { return m_ToyLimit; }
			set { m_ToyLimit = value; }
		}

		private void Start()
		{
			StartBoredTimeout();
			StartPokeTimeout();
		}
		
		private void CancelBoredTimeout()
		{
			// `StopCoroutine` with a string stops only coroutines that were started with the same
			// string overload.
			StopCoroutine("BoredTimeoutAsync");
		}
		
		private void StartBoredTimeout()
		{
			// Cancelling first keeps a single bored timer running, so each call restarts the
			// 7-second count.
			CancelBoredTimeout();
			StartCoroutine("BoredTimeoutAsync");
		}
		
		private IEnumerator BoredTimeoutAsync()
		{
			var duration = 7.0f;
			var elapsed = 0f;
			while (elapsed < duration)
			{
				// Sums scaled frame time, so the wait stretches or pauses with `Time.timeScale`.
				elapsed += Time.deltaTime;
				yield return null;
			}
			OnBoredTimeout();
		}

		private void CancelLookTimeout()
		{
			StopCoroutine("LookTimeoutAsync");
		}
		
		private void StartLookTimeout()
		{
			CancelLookTimeout();
			StartCoroutine("LookTimeoutAsync");
		}
		
		private IEnumerator LookTimeoutAsync()
		{
			var duration = 3.0f;
			var elapsed = 0f;
			// Captures the target at the start, so the timeout is skipped if the puppet looks
			// elsewhere meanwhile.
			var target = Puppet.Target;
			while (elapsed < duration)
			{
				elapsed += Time.deltaTime;
				yield return null;
			}
			if (Puppet.Target == target)
				OnLookTimeout();
		}

		private void StartPokeTimeout()
		{
			StopCoroutine("PokeTimeoutAsync");
			StartCoroutine("PokeTimeoutAsync");
		}

		private IEnumerator PokeTimeoutAsync()
		{
			var duration = 0.8f;
			var elapsed = 0f;
			CanPoke = false;
			while (elapsed < duration)
			{
				elapsed += Time.deltaTime;
				yield return null;
			}
			CanPoke = true;
		}

		public override void OnFaceBehaviourComplete(FaceBehaviour behaviour)
		{
			// The bored face is left in place when a behaviour finishes, and any other face
			// returns to Idle.
			if (!IsCurrentFaceBehaviour(PlaytimeEvent.OnBored))
				SetFaceBehaviour(PlaytimeEvent.Idle);
			
			StartBoredTimeout();
		}
		
		public override void OnPokePuppet(Puppet puppet)
		{
			OnPoke();
		}

		public void OnToySpawned(Toy toy)
		{
			// A spawned toy is noticed only when the puppet is not already looking at something.
			if (Puppet.Target == null)
			{
				StartLookingAtToy(toy);
				SetFaceBehaviour(PlaytimeEvent.OnToyDraggedFromFloor);
			}
		}
		
		public void OnToyDragBegan(Toy toy)
		{
			// Dragging a held toy first takes it out of the hand, then reacts as a removal from
			// the hand.
			if (toy.Hand)
			{
				var hand = toy.Hand;
				var draggingToy = hand.Toy;
				hand.RemoveToy(draggingToy);
				OnToyRemovedFromHand(draggingToy, hand);
			}
			else
			{
				StartLookingAtToy(toy);
				StartReachingForToy(toy);
				// The face chosen depends on whether the toy hangs from a rope spawner.
				SetFaceBehaviour((toy.Spawner) ? PlaytimeEvent.OnToyDraggedFromSpawner : PlaytimeEvent.OnToyDraggedFromContainer);

				// Both timers stay off while the puppet reaches, and they restart when a drag ends
				// without a hand taking the toy.
				CancelBoredTimeout();
				CancelLookTimeout();
			}
		}
		
		public void OnToyDragEnded(Toy toy)
		{
			var addedToy = false;
			
			// The first empty hand under the toy takes it; one toy fills one hand.
			foreach (var hand in PuppetContainer.Hands)
			{
				if (hand.Toy == null && hand.HitTest(toy))
				{
					hand.AddToy(toy);
					OnToyAddedToHand(toy, hand);
					addedToy = true;
					
					// The hands-full reaction runs after the added-to-hand one, so its face
					// request comes second.
					if (PuppetContainer.HandsFull)
						OnHandsFull();					
					break;
				}
			}

			// For a toy dropped outside any empty hand, the puppet keeps watching for 3 s before
			// the look timeout lowers its mood.
			if (!addedToy)
			{
				StartBoredTimeout();
				StartLookTimeout();
			}
		}
		
		public void OnBoredTimeout()
		{
			// The mood is set only on entering the bored state, and later bored timeouts just
			// retrigger the face.
			if (!IsCurrentFaceBehaviour(PlaytimeEvent.OnBored))
				Puppet.Mood = MoodKey.VeryHigh;
			
			SetFaceBehaviour(PlaytimeEvent.OnBored, true);
			StopLookingAtToy();
			StopReachingForToy();
			// The timer restarts itself, so while nothing happens this runs every 7 s and empties
			// both hands each time.
			StartBoredTimeout();
			CancelLookTimeout();
			
			foreach (var hand in PuppetContainer.Hands)
			{
				if (hand.Toy)
				{
					var draggingToy = hand.Toy;
					hand.RemoveToy(draggingToy);
					OnToyDroppedFromHand(draggingToy, hand);
				}
			}
		}
		
		public void OnHandsFull()
		{
			SetFaceBehaviour(PlaytimeEvent.OnHandsFull);
			StopReachingForToy();
			StartBoredTimeout();
			CancelLookTimeout();
		}

		public void OnLookTimeout()
		{
			// Lowers the mood by one step when a watched toy was left unattended for the look
			// timeout.
			Puppet.ShiftMood(-1);
			SetFaceBehaviour(PlaytimeEvent.Idle);
			StopLookingAtToy();
			StopReachingForToy();
			StartBoredTimeout();
			CancelLookTimeout();
		}
		
		public void OnPoke()
		{
			// Pokes during the cooldown are ignored entirely, with no face and no timer reset.
			if (CanPoke)
			{
				SetFaceBehaviour(PlaytimeEvent.OnPoke);
				StopLookingAtToy();
				StopReachingForToy();
				StartBoredTimeout();
				StartPokeTimeout();
			}
		}

		public void OnToyAddedToHand(Toy toy, HandOverlay hand)
		{
			SetFaceBehaviour(PlaytimeEvent.OnToyAddedToHand);
			StopReachingForToy();
			StartBoredTimeout();
			CancelLookTimeout();
		}
		
		public void OnToyRemovedFromHand(Toy toy, HandOverlay hand)
		{
			SetFaceBehaviour(PlaytimeEvent.OnToyDraggedFromHand);
			StartLookingAtToy(toy);
			StartReachingForToy(toy);
			CancelBoredTimeout();
			CancelLookTimeout();
		}
		
		public void OnToyDroppedFromHand(Toy toy, HandOverlay hand)
		{
		}
		
		public void OnToyAddedToContainer(Toy toy)
		{
			SetFaceBehaviour(PlaytimeEvent.OnToyRemovedFromSpawner);
		}
		
		public void OnToyRemovedFromContainer(Toy toy)
		{
			// Reacts only if the toy leaving the container is the one the puppet is watching.
			if (Puppet.Target == toy.Transform)
			{
				// Caps the mood at Neutral; a lower mood stays as it is.
				Puppet.Mood = (MoodKey) Mathf.Min((int)Puppet.Mood, (int)MoodKey.Neutral);
				SetFaceBehaviour(PlaytimeEvent.OnToyThrownOffScreen);
				StopLookingAtToy();
				StopReachingForToy();
				CancelBoredTimeout();
				CancelLookTimeout();
			}
		}
		
		public void OnCannonBallExploded(CannonToy toy, CannonBall ball)
		{
			// `ShouldNoticeSpecialToy` is a fresh 50% draw, so an explosion is noticed either by
			// chance or because the puppet was following the ball, and the gaze then returns to
			// the cannon.
			if (this.ShouldNoticeSpecialToy || Puppet.Target == ball.Transform)
			{
				Puppet.Target = toy.Transform;
				SetFaceBehaviour(PlaytimeEvent.OnBombFired, true);
			}

			PlaySoundController.Instance.CannonballExploded();
		}

		public void OnCannonBallFired(CannonToy toy, CannonBall ball)
		{
			// On firing, the gaze moves from the cannon to the ball, and the sound plays whether
			// or not the puppet noticed.
			if (this.ShouldNoticeSpecialToy || Puppet.Target == toy.Transform)
			{
				Puppet.Target = ball.Transform;
				SetFaceBehaviour(PlaytimeEvent.OnBombFired);
			}

			PlaySoundController.Instance.CannonballFired();
		}

		public void OnBombFired(BombToy toy)
		{
			if (this.ShouldNoticeSpecialToy)
			{
				Puppet.Target = toy.Transform;
				SetFaceBehaviour(PlaytimeEvent.OnBombFired);
			}

			PlaySoundController.Instance.BombFired();
		}
		
		public void OnToyDroppedOntoStack(Toy toy)
		{
		}
		
		public void OnToyStackFellOver()
		{
		}
		
		private string GetFaceBehaviourName(PlaytimeEvent playtimeEvent)
		{
			return playtimeEvent.ToString();
		}
		
		private void SetFaceBehaviour(PlaytimeEvent playtimeEvent)
		{
			SetFaceBehaviour(playtimeEvent, false);
		}
		
		private void SetFaceBehaviour(PlaytimeEvent playtimeEvent, bool retrigger)
		{
			// With no face expression the limit is skipped, and within the minimum duration even
			// retrigger requests are dropped.
			if (Puppet.FaceExpression && (Puppet.FaceExpression.TimeSinceEnabled < m_MinExpressionDuration))
				return;

			// Without `retrigger`, asking for the face already showing does nothing.
			if (retrigger || !IsCurrentFaceBehaviour(playtimeEvent))
				Puppet.SetFaceBehaviour(GetFaceBehaviourName(playtimeEvent));
		}

		private bool IsCurrentFaceBehaviour(PlaytimeEvent playtimeEvent)
		{
			// A face behaviour counts as current when its object name equals the enum name.
			return (Puppet.FaceBehaviour.name == GetFaceBehaviourName(playtimeEvent));
		}

		private void StartLookingAtToy(Toy toy)
		{
			Puppet.Target = toy.Transform;
		}
		
		private void StopLookingAtToy()
		{
			Puppet.Target = null;
		}
		
		private void StartReachingForToy(Toy toy)
		{
			var pull = 0.0f;
			// Maps level to pull strength: 0 gives 0, 1 gives 0.05, 2 gives 0.10 and 3 gives 0.25.
			switch (GetLevel(toy))
			{
				case 0: pull = 0.00f; break;
				case 1: pull = 0.05f; break;
				case 2: pull = 0.10f; break;
				case 3: pull = 0.25f; break;
			}
			// The cast on the next line relies on this call having made a `ReachBodyBehaviour`
			// current.
			Puppet.SetBodyBehaviour<ReachBodyBehaviour>();
			((ReachBodyBehaviour)Puppet.BodyBehaviour).PullStrength = pull;
		}

		private void StopReachingForToy()
		{
			Puppet.SetBodyBehaviour<IdleBodyBehaviour>();
		}

		private int GetLevel(Toy toy)
		{
			var level = 0;
			if (ToyReach.ContainsKey(toy))
			{
				level = ToyReach[toy];
			}
			else
			{
				// The integer overload excludes the maximum, so levels run from 0 to 3, and a toy
				// keeps its level on later reaches.
				level = Random.Range(0, 4);
				ToyReach.Add(toy, level);
			}
			return level;
		}

		private bool ShouldNoticeSpecialToy
		{
			// Each read is a new coin flip, so two reads in one call can differ.
			get { return Random.value < 0.5f; }
		}
	}
}
