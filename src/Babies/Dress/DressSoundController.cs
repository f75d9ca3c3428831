/*
 * Plays the dress scene's named sound effects through a child AudioSet. The static Instance is set
 * on enable and cleared on disable, so callers may reach it only while the component is enabled.
 * The photo sounds mute and unmute the puppet's face audio animator.
 */
using UnityEngine;
using System.Collections;
using SagoAudio;
using BabyPuppet;

namespace Babies.Dress {
	public class DressSoundController : MonoBehaviour {

		/// <summary>
		/// The most recently enabled instance wins, and disabling any instance clears the
		/// reference.
		/// </summary>
		public static DressSoundController Instance {get; private set;}
		public AudioSet AudioSet {
			get {
				m_AudioSet = m_AudioSet ?? GetComponentInChildren<AudioSet>();
				return m_AudioSet;
			}
		}
		public Puppet Puppet {
			get {
				m_Puppet = m_Puppet ?? GetComponentInChildren<Puppet>();
				return m_Puppet;
			}
		}
		public Transform Transform {
			get {
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}
		private AudioSet m_AudioSet;
		private Puppet m_Puppet;
		private Transform m_Transform;

		private void OnEnable() {
			Instance = this;
		}
		private void OnDisable() {
			Instance = null;
		}
		public void TakePhoto() {
			Puppet.FaceAnimator.AudioAnimator.Mute();
			AudioSet.Play("Take Photo");
		}
		public void ApplyItem() {
			AudioSet.Play("Apply Item");
		}
		public void GrabItem() {
			AudioSet.Play("Grab Item");
		}
		public void DiscardItem() {
			AudioSet.Play("Discard Item");
		}
		/// <summary>
		/// Face audio is unmuted at once, while the "Photo Out" sound waits 0.25 seconds in a
		/// coroutine.
		/// </summary>
		public void PhotoOut() {
			Puppet.FaceAnimator.AudioAnimator.Unmute();
			StartCoroutine(PhotoOutDelayed(0.25f));
		}
		public void ItemReveal() {
			AudioSet.Play("Item Reveal");
		}
		public IEnumerator PhotoOutDelayed(float delay) {
			yield return new WaitForSeconds(delay);
			AudioSet.Play("Photo Out");
		}
	}
}
