/*
 * Makes a menu button that stands for one baby. It starts hidden, bounces in when the menu scene
 * triggers it, and forwards a touch-down to MenuSceneController. Once selected, it bounces, plays
 * its voiceover if an audio set is present, and switches to its "Selected" animation.
 */
using System.Collections;
using SagoTouch;
using UnityEngine;
using BabyPuppet;
using MelvoRo;
using SagoApp;
using Touch = SagoTouch.Touch;

namespace Babies.Menu {
	public class MenuButton : MonoBehaviour, ITouchAreaObserver {
		[SerializeField]
		public BabyName BabyName;

		private MeshAnimatorMultiplexer m_AnimationSwitcher;
		private BounceScaleBehaviour m_Bounce;
		private MenuSceneController m_Scene;
		private Transform m_Transform;
		private SagoAudio.AudioSet m_AudioSet;

		public MeshAnimatorMultiplexer AnimationSwitcher { get { m_AnimationSwitcher = m_AnimationSwitcher ?? GetComponent<MeshAnimatorMultiplexer>(); return m_AnimationSwitcher; } }
		public BounceScaleBehaviour Bounce { get { m_Bounce = m_Bounce ?? GetComponent<BounceScaleBehaviour>(); return m_Bounce; } }
		/// <summary>
		/// Reads the x scale and writes the same value on every axis.
		/// </summary>
		public float Scale { get { return Transform.localScale.x; } set { Transform.localScale = value * Vector3.one; } }
		public MenuSceneController Scene { get { m_Scene = m_Scene ?? GetComponentInParent<MenuSceneController>(); return m_Scene; } }
		public Transform Transform { get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; } }
		public SagoAudio.AudioSet AudioSet { get { m_AudioSet = m_AudioSet ?? GetComponentInChildren<SagoAudio.AudioSet>(); return m_AudioSet; } }

		/// <summary>
		/// The voiceover plays 0.3 s after the trigger, and the "Selected" animation starts 1.1 s
		/// after it.
		/// </summary>
		public void Trigger() {
			Bounce.Trigger();
			StartCoroutine(VoiceoverDelay());
		}

		private void Start() {
			Bounce.Init();
			Bounce.enabled = false;
			// The button stays invisible at zero scale until the intro bounce triggers it.
			Scale = 0.0f;
		}
		public void OnTouchCancelled(TouchArea touchArea, Touch touch) {
		}
		public void OnTouchDown(TouchArea touchArea, Touch touch) {
			Scene.OnButtonPress(this);
		}
		public void OnTouchEnter(TouchArea touchArea, Touch touch) {
		}
		public void OnTouchExit(TouchArea touchArea, Touch touch) {
		}
		public void OnTouchUp(TouchArea touchArea, Touch touch) {
		}

		private IEnumerator VoiceoverDelay() {
			yield return new WaitForSeconds(0.3f);

			// Buttons without an AudioSet child skip the voiceover but still switch animation.
			if (AudioSet != null)
				AudioSet.Play("Voiceover");

			yield return new WaitForSeconds(0.8f);
			AnimationSwitcher.Jump(AnimationSwitcher.GetAnimator("Selected"));
		}
	}
}
