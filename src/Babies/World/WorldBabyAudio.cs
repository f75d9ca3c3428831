/*
 * Plays a rotating list of audio animations alongside a mesh animator and scales each playback's
 * volume by how far the animated mesh is from the visible screen area. Each time the mesh animator
 * plays, NextAudio takes the next entry in order and advances a wrapping index. OnPlaybackStart
 * then multiplies the player's volume by CalculateVolume, which gives full volume while the mesh
 * is visible and fades off-screen sounds with a sine ease over FadeDistance world units.
 */
using UnityEngine;
using System.Collections.Generic;
using Babies.Utils;
using SagoAudio;
using SagoEasing;
using MelvoRo;

namespace Babies.World
{
	public class WorldBabyAudio : MeshSlavedAudioAnimator
	{
        [SerializeField]
        public List<AudioAnimation> Audio;

		private Camera m_Camera;

		[SerializeField, Range(0.01f, 10f)]
		public float FadeDistance = 2.5f;

		//
		// Accessor
		//
		private Camera Camera
		{
			get { m_Camera = m_Camera ?? Camera.main; return m_Camera; }
		}
		//
		// State
		//
		private int AudioIndex { get; set; }
		private AudioAnimation NextAudio
		{
			get
			{
				AudioAnimation nextAudio = null;
				if (Audio.Count > 0)
				{
					nextAudio = Audio[AudioIndex];
					// The index wraps, so with three entries the order is 0, 1, 2, 0. An empty
					// list yields null, and OnMeshAnimatorPlay then keeps the current audio.
					AudioIndex = (AudioIndex + 1) % Audio.Count;
				}
				return nextAudio;
			}
		}
        public override void OnMeshAnimatorPlay(MeshAnimator animator)
        {
            this.CurrentAudio = this.NextAudio ?? this.CurrentAudio;
            base.OnMeshAnimatorPlay(animator);
        }
		//
		// MeshSlavedAudioAnimator
		//
		protected override void OnPlaybackStart(AudioPlayer audioPlayer)
		{
			base.OnPlaybackStart(audioPlayer);

			audioPlayer.Volume *= CalculateVolume();
		}
		//
		// Utility
		//
		float CalculateVolume()
		{
			if (!MeshAnimator)
			{
				return 0;
			}

			if (MeshAnimator.IsVisible)
			{
				return 1;
			}
			else
			{
				var cameraBounds = new Bounds();
				cameraBounds.min = Camera.ViewportToWorldPoint(Vector2.zero);
				cameraBounds.max = Camera.ViewportToWorldPoint(Vector2.one);

				var animatorBounds = MeshAnimator.Bounds;

				// Only horizontal distance counts, measured as the smaller gap to the left or
				// right viewport edge.
				var fromLeftDistance = Mathf.Abs(cameraBounds.min.x - animatorBounds.max.x);
				var fromRightDistance = Mathf.Abs(animatorBounds.min.x - cameraBounds.max.x);
				var distance = Mathf.Min(fromLeftDistance, fromRightDistance);

				// With FadeDistance 2.5, a distance of 1.25 gives 0.5 and about half volume after
				// easing. A distance of 2.5 or more gives silence.
				var fadeValue = Mathf.Clamp01(distance / FadeDistance);
				var volume = SagoEasing.Sine.EaseInOut(startValue:1, endValue:0, percentage:fadeValue);
				return volume;
			}
		}
	}
}
