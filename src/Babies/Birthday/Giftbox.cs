/*
 * The box a gift is wrapped in. Gift uses its Renderer for squish and off-screen checks, and calls
 * StartParticles once the box lands at the puppet, which shows the hidden MeshAnimator child after
 * a delay.
 */
using UnityEngine;
using System.Collections;
using MelvoRo;
using System.Collections.Generic;

namespace Babies.Birthday {
	public class Giftbox : MonoBehaviour {
		public List<UnityEngine.Color> BoxColors;
		
		private GameObject m_Particles;
		private Transform m_Transform;
		private MeshRenderer m_GiftboxRenderer;

		#region Properties
		public Transform Transform {
			get {
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		public MeshRenderer Renderer {
			get {
				m_GiftboxRenderer = m_GiftboxRenderer ?? GetComponentInChildren<MeshRenderer>();
				return m_GiftboxRenderer;
			}
		}
		
		private GameObject Particles {
			get {
				// Searches inactive children because the particle object stays hidden until
				// StartParticles.
				m_Particles = m_Particles ?? GetComponentInChildren<MeshAnimator>(true).gameObject;
				return m_Particles;
			}
		}
		#endregion
		
		#region Methods
		public void StartParticles(float delay) {
			StartCoroutine(StartParticlesAsync(delay));
		}
		
		private IEnumerator StartParticlesAsync(float delay) {
			yield return new WaitForSeconds(delay);
			
			Particles.SetActive(true);
		}
		#endregion
	}
}
