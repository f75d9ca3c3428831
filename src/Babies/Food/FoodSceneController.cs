/*
 * Runs the feeding activity. Start builds three bowls from distinct prefabs and gives each a mood
 * drawn from a pool. The controller then forwards blob, towel and bowl events to PuppetMaster and
 * FoodSoundController. Face hits become food splats on sockets from the face overlay plus a
 * short-lived spray. Bowls are replaced one at a time or all together. A full replacement happens
 * when every bowl is emptied or after 15 seconds of counted idle time that starts with the first
 * grab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Babies.Activity;
using BabyPuppet;
using SagoTouch;
using Babies;
using Touch = SagoTouch.Touch;

namespace Babies.Food
{

	/// <summary>
	/// Holds the pair of transforms passed to BowlController.Initialize. ReplaceBowl reuses the old
	/// bowl's slot.
	/// </summary>
	[System.Serializable]
	public class BowlSlot
	{
		[SerializeField]
		public Transform SpawnPosition;
		[SerializeField]
		public Transform TablePosition;
	}

	public class FoodSceneController : ActivitySceneController 
	{	
		public enum FoodTypes
		{
			Apple,
			Banana,
			Strawberry,
			Pea,
			Broccoli,
			Carrot
		}

		public List<BowlController> Bowls { get; private set; }
		public PuppetMaster PuppetMaster
		{
			get
			{
				m_PuppetMaster = m_PuppetMaster ?? GetComponentInChildren<PuppetMaster>();
				return m_PuppetMaster;
			}
		}
		public FaceFoodOverlay FaceFoodOverlay
		{
			get
			{
				m_FaceFoodOverlay = m_FaceFoodOverlay ?? GetComponentInChildren<FaceFoodOverlay>();
				return m_FaceFoodOverlay;
			}
		}

		[SerializeField]
		public Transform KillPosition;
		[SerializeField]
		public Transform BowlParent;
		[SerializeField]
		public BowlSlot[] BowlSlots;
		[SerializeField]
		public List<GameObject> BowlPrefabs;

		private PuppetMaster m_PuppetMaster;
		private FaceFoodOverlay m_FaceFoodOverlay;
		private FoodSplatsController m_FoodSplatsController;

		/// <summary>
		/// Prefabs already placed in the current round. BowlPrefabs must hold more entries than
		/// this list, or the reroll loop cannot finish.
		/// </summary>
		private List<GameObject> UsedBowls { get; set; }

		private FoodSplatsController FoodSplatsController
		{
			get
			{
				m_FoodSplatsController = m_FoodSplatsController ?? GetComponentInChildren<FoodSplatsController>();
				return m_FoodSplatsController;
			}
		}

		private Touch Touch { get; set; }

		private int BowlCount { get; set; }

		private int EmptyBowlCount { get; set; }

		/// <summary>
		/// A pool of mood groups 0, 1 and 2, each drawn once per three bowls. Group 0 maps to
		/// MoodKey 0 or 1, group 1 to 2, and group 2 to 3 or 4, since the integer Random.Range
		/// excludes its maximum. The bowl drawn from group 2 becomes WantedBowl, so each full draw
		/// of three marks one wanted bowl.
		/// </summary>
		private List<int> UsedMoods { get; set; }

		private int NewBowlCount { get; set; }

		private float BowlTimeoutTimer { get; set; }

		private bool ShouldCountDown { get; set; }

		private void Start()
		{
			NewBowlCount = 0;
			Bowls = new List<BowlController>();
	
			UsedBowls = new List<GameObject>();
	
			// Reset moods on each level
			UsedMoods = new List<int>();
			UsedMoods.Add(0);
			UsedMoods.Add(1);
			UsedMoods.Add(2);
	
			for(int i = 0; i < 3; ++i)
			{
				GameObject bowlPrefab = BowlPrefabs[Random.Range(0, BowlPrefabs.Count)];
				while(UsedBowls.Contains(bowlPrefab))
				{
					bowlPrefab = BowlPrefabs[Random.Range(0, BowlPrefabs.Count)];
				}
				UsedBowls.Add(bowlPrefab);
				GameObject bowlObj = Instantiate(bowlPrefab);
				bowlObj.GetComponent<Transform>().parent = BowlParent;
				BowlController bowl = bowlObj.GetComponent<BowlController>();
				Bowls.Add(bowl);
				bowl.Initialize(this, BowlSlots[i], i);
	
				int moodIndex = UsedMoods[Random.Range(0, UsedMoods.Count)];
				// Remove by value takes the drawn group out of the pool for the rest of the round.
				UsedMoods.Remove(moodIndex);
				if(moodIndex == 0)
				{
					moodIndex = Random.Range(0, 2);
				}
				else if(moodIndex == 1)
				{
					moodIndex = Random.Range(2, 3);
				}
				else if(moodIndex == 2)
				{
					moodIndex = Random.Range(3, 5);
					// set this bowl to the one that is wanted
					PuppetMaster.WantedBowl = bowl;
				}
				bowl.FoodMood = (MoodKey)moodIndex;
				BowlCount++;
			}
	
			// Refilled after the three draws, so the first three ReplaceBowl calls, with
			// NewBowlCount 1 to 3, draw from a full pool. The fourth call resets the count to 1
			// and refills it again.
			UsedMoods.Add(0);
			UsedMoods.Add(1);
			UsedMoods.Add(2);
	
			StartCoroutine(IdleAsync(5.0f));
			StartCoroutine("BowlTimeoutAsync");
		}

		public override bool OnTouchBegan(Touch touch)
		{
			// Only the first touch is claimed. Returning true accepts it, and further touches are
			// refused until it ends.
			if(Touch == null)
			{
				Touch = touch;
				return true;
			}
			return false;
		}

		public override void OnTouchMoved(Touch touch)
		{
		}

		public override void OnTouchEnded(Touch touch)
		{
			if(Touch == touch)
			{
				Touch = null;
			}
		}

		public override void OnPokePuppet(Puppet puppet)
		{
			PuppetMaster.PokePuppet();
		}

		public void BowlSlidIn(BowlController bowl)
		{
			PuppetMaster.Interested(bowl);
		}

		/// <summary>
		/// The new bowl is added before the old one is removed and destroyed, so Bowls keeps its
		/// count while the slot changes hands.
		/// </summary>
		public void ReplaceBowl(BowlController oldBowl, float delay)
		{
			NewBowlCount++;
			if(NewBowlCount > 3)
			{
				NewBowlCount = 1;
				UsedMoods.Add(0);
				UsedMoods.Add(1);
				UsedMoods.Add(2);
			}

			GameObject bowlPrefab = BowlPrefabs[Random.Range(0, BowlPrefabs.Count)];
			while(UsedBowls.Contains(bowlPrefab))
			{
				bowlPrefab = BowlPrefabs[Random.Range(0, BowlPrefabs.Count)];
			}
			UsedBowls.Add(bowlPrefab);
			GameObject bowlObj = Instantiate(bowlPrefab);
			bowlObj.GetComponent<Transform>().parent = BowlParent;
			BowlController bowl = bowlObj.GetComponent<BowlController>();
			Bowls.Add(bowl);
			bowl.Initialize(this, oldBowl.Slot, delay);

			int moodIndex = UsedMoods[Random.Range(0, UsedMoods.Count)];
			UsedMoods.Remove(moodIndex);
			if(moodIndex == 0)
			{
				moodIndex = Random.Range(0, 2);
			}
			else if(moodIndex == 1)
			{
				moodIndex = Random.Range(2, 3);
			}
			else if(moodIndex == 2)
			{
				moodIndex = Random.Range(3, 5);
				// set this bowl to the one that is wanted
				PuppetMaster.WantedBowl = bowl;
			}
			bowl.FoodMood = (MoodKey)moodIndex;

			Bowls.Remove(oldBowl);
			Destroy(oldBowl.gameObject);
		}

		public void StartedPlayingWithFood(FoodBlob foodBlob)
		{
			// Every grab restarts the 15-second idle timeout and turns counting on.
			BowlTimeoutTimer = 0.0f;
			ShouldCountDown = true;
			FoodSoundController.Instance.GrabBlob();
			PuppetMaster.Interested(foodBlob);
		}

		public void PickedUpFood(FoodBlob foodBlob)
		{
			PuppetMaster.ReactToFood(foodBlob);
		}

		public void MovedFood(FoodBlob foodBlob)
		{
			PuppetMaster.ReactToMovedFood(foodBlob);
		}

		public void GotTowel(Towel towel)
		{
			FoodSoundController.Instance.GrabTowel();
			PuppetMaster.OnGetTowel(towel.Transform);
		}

		public void FoodGoingInMouth(FoodBlob blob)
		{
			PuppetMaster.Chew();
		}

		public void PutBackFood(FoodBlob foodBlob)
		{
			PuppetMaster.Idle();
		}

		public void SplatOnFace(FoodBlob foodBlob)
		{
			SplatOnFace(foodBlob, true);
		}

		/// <summary>
		/// A full splat creates a main socket, splats and a spray. There are then always 8 extra
		/// attempts within 0.15 of the blob, and only points inside the face make smaller splats.
		/// The sound and puppet reaction happen either way.
		/// </summary>
		public void SplatOnFace(FoodBlob foodBlob, bool fullSplat)
		{
			Vector3 pos = foodBlob.Transform.position;
			if(fullSplat)
			{
				FacePartSocket socket = FaceFoodOverlay.CreateSocket(pos);
				FoodSplatsController.CreateFoodSplats(socket, foodBlob, true);

				CreateFoodSpray(foodBlob);
			}

			int extraSplatNum = 8;
			float extraRadius = 0.15f;
			for(int i = 0; i < extraSplatNum; ++i)
			{
				Vector3 newPos = pos + (Vector3)Random.insideUnitCircle * extraRadius;
				if(FaceFoodOverlay.IsPointOnFace(newPos))
				{
					// Create a socket which fits against this blob
					FacePartSocket socket = FaceFoodOverlay.CreateSocket(newPos);
					FoodSplatsController.CreateFoodSplats(socket, foodBlob, false);
				}
			}

			FoodSoundController.Instance.SplatOnFace();
			PuppetMaster.OnFaceSplat();
		}

		public void CreateFoodSpray(FoodBlob blob)
		{
			// Creates 9 loose pieces 0.5 back in z, each with a random 0.5 speed outward and a
			// gravity scale of 0.25. ScaleOverTimeAsync shrinks each piece and then destroys it.
			int splatmeshCount = 9;
			for(int i = 0; i < splatmeshCount; ++i)
			{
				GameObject splatObj = new GameObject();
				Transform splatTransform = splatObj.GetComponent<Transform>();
				splatTransform.position = blob.Transform.position - Vector3.forward * 0.5f + (Vector3)Random.insideUnitCircle * 0.1f;
				splatTransform.parent = GetComponent<Transform>();
				MeshFilter filter = splatObj.AddComponent<MeshFilter>();
				filter.sharedMesh = FoodSplatsController.SecondarySplatMeshes[0];
				MeshRenderer renderer = splatObj.AddComponent<MeshRenderer>();
				renderer.material = blob.BowlController.BlobMaterial;
				Rigidbody2D body = splatObj.AddComponent<Rigidbody2D>();
				body.gravityScale = 0.25f;
				body.isKinematic = false;
				body.velocity = 0.5f * (Vector3)Random.insideUnitCircle.normalized;
				StartCoroutine(ScaleOverTimeAsync(splatTransform));
			}
		}

		public void CleanedFace()
		{
			PuppetMaster.CleanedFace();
		}

		public void DiscardedBlob(FoodBlob foodBlob)
		{
			FoodSoundController.Instance.BlobOutOfBounds();
			PuppetMaster.OnBlobDiscard(foodBlob);
		}

		public void EmptiedBowl()
		{
			EmptyBowlCount++;
			// Once as many empty reports as there are bowls arrive, the whole set is swapped.
			if(EmptyBowlCount >= BowlCount)
			{
				ReplaceAllBowls();
			}
		}

		private void ReplaceAllBowls()
		{
			BowlTimeoutTimer = 0.0f;
			ShouldCountDown = false;
			// The slide-outs are staggered at 1.0, 1.15 and 1.3 for three bowls. Clearing
			// UsedBowls lets the next round use any prefab again. Counting stops until the next
			// grab.
			for(int i = 0; i < BowlCount; ++i)
			{
				Bowls[i].ResetActiveBlobs();
				Bowls[i].SlideOut(1.0f + i * 0.15f);
			}
			EmptyBowlCount = 0;
			UsedBowls.Clear();
			PuppetMaster.FinishedFood();
		}

		private IEnumerator IdleAsync(float waitTime)
		{
			float timer = 0.0f;
			while(timer <= waitTime)
			{
				timer += Time.deltaTime;
				yield return null;
			}
			PuppetMaster.Idle();
		}

		private IEnumerator ScaleOverTimeAsync(Transform splatTransform)
		{
			// A new GameObject starts at scale 1, so the piece starts at 1.75. Subtracting
			// timer/0.4 brings it to about 0.75 after 0.4 seconds, when it is destroyed.
			float startScale = splatTransform.localScale.x * 1.75f;
			float scaleTime = 0.4f;
			float timer = Mathf.Epsilon;
			while(timer <= scaleTime)
			{
				splatTransform.localScale = Vector3.one * (startScale - (timer / scaleTime));
				timer += Time.deltaTime;
				yield return null;
			}
			Destroy(splatTransform.gameObject);
		}

		private IEnumerator BowlTimeoutAsync()
		{
			float timeout = 15.0f;
			BowlTimeoutTimer = 0.0f;
			// Resetting the timer after a replacement keeps the loop alive for the whole scene.
			// Time only accrues while ShouldCountDown is true.
			while(BowlTimeoutTimer <= timeout)
			{
				if(ShouldCountDown)
				{
					BowlTimeoutTimer += Time.deltaTime;
				}
				if(BowlTimeoutTimer >= timeout)
				{
					// The player hasn't done anything for a while so replace all bowls
					ReplaceAllBowls();
					BowlTimeoutTimer = 0.0f;
				}
				yield return null;
			}
		}
	}
}
