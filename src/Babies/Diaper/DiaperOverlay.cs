/*
 * Handles the diaper worn by the puppet. A touch on its area grabs it only once the scene reports
 * it full. On the next Update, a held touch hides the worn meshes and has the scene spawn a loose
 * dirty diaper carrying that same touch. Releasing or cancelling that touch asks the scene to
 * throw it. DirtyDiaperOnPuppet and PulledDiaperOff make the handoff happen once per cycle, until
 * ResetDiaper restores the meshes.
 */
using UnityEngine;
using System.Collections;
using BabyPuppet;
using SagoTouch;
using Touch = SagoTouch.Touch;

namespace Babies.Diaper
{
	public class DiaperOverlay : BodyPartOverlay, ITouchAreaObserver
	{
		[SerializeField]
		public DiaperSceneController SceneController;

		[SerializeField]
		public Transform DiaperCenter;

		[SerializeField]
		public Transform DiaperStretchMesh;

		[SerializeField]
		public MelvoRo.MeshAnimator DiaperAnimator;

		[SerializeField]
		public MelvoRo.MeshAnimator ParticleAnimator;

        public bool DirtyDiaperOnPuppet { get; set; }

        Vector2 Velocity { get; set; }
        Touch Touch { get; set; }
        bool PulledDiaperOff { get; set; }
        
        public void OnTouchDown(TouchArea touchArea, Touch touch)
		{
			GrabDiaper(touch);
		}
		
		public void OnTouchEnter(TouchArea touchArea, Touch touch)
		{
			GrabDiaper(touch);
		}
		
		public void OnTouchExit(TouchArea touchArea, Touch touch)
		{
		}
		
		public void OnTouchUp(TouchArea touchArea, Touch touch)
		{
			ReleaseDiaper(touch);
		}
		
		public void OnTouchCancelled(TouchArea touchArea, Touch touch)
		{
			ReleaseDiaper(touch);
		}
		
		void Start()
		{
            DirtyDiaperOnPuppet = true;
            PulledDiaperOff = false;
		}
		
		protected override void Update()
		{
            base.Update();

            if (!DirtyDiaperOnPuppet)
                return;

            // Touch is only set by GrabDiaper after the diaper is full. The early return above
            // already blocks a second spawn.
            if (this.Touch != null && !this.PulledDiaperOff)
            {
                this.DiaperAnimator.gameObject.SetActive(false);
                this.DiaperStretchMesh.gameObject.SetActive(false);
                this.DirtyDiaperOnPuppet = false;
                // The scene clears IsDiaperFull here, so further grabs are ignored until the next
                // fill. The touch stays stored so its release can still throw the diaper.
                this.SceneController.CreateDirtyDiaper(this.DiaperCenter.position, this.Touch);
                this.PulledDiaperOff = true;
            }
            else
                return;
		}
        
        public void ResetDiaper()
        {
            // Jumping to frame 0 and stopping rewinds the fill animation to the clean state.
            DiaperAnimator.Jump(0);
            DiaperAnimator.Stop();
            DiaperAnimator.gameObject.transform.localScale = Vector3.one;
            DiaperAnimator.gameObject.SetActive(true);
            DiaperStretchMesh.gameObject.SetActive(true);
            PulledDiaperOff = false;
            DirtyDiaperOnPuppet = true;
        }

        public void FillDiaper()
        {
            DiaperAnimator.Play();
            ParticleAnimator.Play();
        }

		// Internal

		void GrabDiaper(Touch touch)
		{
			// start drag of dirty diaper for cleanup!
			if (SceneController.IsDiaperFull)
            {
                Touch = touch;
            }
		}
		
		void ReleaseDiaper(Touch touch)
		{
			// Only the touch that grabbed the diaper can release it; other fingers are ignored.
			if (Touch != null && touch == Touch) {
                Touch = null;
                SceneController.ThrowDiaper();
			}
		}

		/// <summary>
		/// Coroutine form of ResetDiaper: it shows the meshes at zero scale and restores the state
		/// flags after about 0.65 s.
		/// </summary>
		IEnumerator ResetDiaperAsync()
        {
			DiaperAnimator.Jump(0);
			DiaperAnimator.Stop();

			float scaleTime = 0.65f;
			float timer = Mathf.Epsilon;
            DiaperAnimator.gameObject.transform.localScale = Vector3.zero;
			DiaperAnimator.gameObject.SetActive(true);
			DiaperStretchMesh.gameObject.SetActive(true);

			while (timer <= scaleTime) {
				timer += Time.deltaTime;
				yield return null;
			}

            DiaperAnimator.gameObject.transform.localScale = Vector3.one * SagoEasing.Back.EaseInOut(0f, 1f, timer / scaleTime, 2f);
			PulledDiaperOff = false;
			DirtyDiaperOnPuppet = true;
		}
	}
}
