/*
 * Plays the food scene's sound effects by name through an AudioSet found in its children. OnEnable
 * publishes the enabled instance in the static Instance and OnDisable clears it, so callers reach
 * it without a reference. BlobOutOfBounds and CleanedFaceSplat play nothing.
 */
using UnityEngine;
using SagoAudio;

namespace Babies.Food
{
	public class FoodSoundController : MonoBehaviour
	{
		public static FoodSoundController Instance { get; private set; }

		public Transform Transform
		{
			get
			{
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}
		public AudioSet AudioSet
		{
			get
			{
				m_AudioSet = m_AudioSet ?? GetComponentInChildren<AudioSet>();
				return m_AudioSet;
			}
		}

		private Transform m_Transform;
		private AudioSet m_AudioSet;

		void OnEnable()
		{
			Instance = this;
		}

		void OnDisable()
		{
			Instance = null;
		}

		public void GrabBlob()
		{
			AudioSet.Play("PickUp");
		}

		public void SplatOnFace()
		{
			AudioSet.Play("Splat");
		}

		public void BlobOutOfBounds()
		{
		}

		public void GrabTowel()
		{
			AudioSet.Play("GrabPaperTowel");
		}

		public void TowelCrumple()
		{
			AudioSet.Play("TowelCrumple");
		}

		public void BowlSlideIn()
		{
			AudioSet.Play("BowlsIn");
		}

		public void BowlSlideOut()
		{
			// Skipping the clip while it already plays means several bowls sliding out together
			// make one sound.
			if(!AudioSet.IsPlaying("BowlsOut"))
			{
				AudioSet.Play("BowlsOut");
			}
		}

		public void CleanedFaceSplat()
		{
		}

		public void FaceSparklyClean()
		{
			AudioSet.Play("Sparkle");
		}

		public void FoodHitBowl()
		{
			AudioSet.Play("Hit Bowl");
		}
	}
}
