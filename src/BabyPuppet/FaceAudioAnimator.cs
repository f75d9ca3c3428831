/*
 * Plays an expression's audio animation in step with the rendered frame rate. When an expression
 * starts its in phase, a random audio animation is picked, the previous sounds fade out, and frame
 * 0's clips start. Each ApplyUpdate counts down, and after FramesBetweenJump frames it advances
 * one clip frame, stopping on the last. Each started player's intended volume is kept in a
 * dictionary, so Mute can fade every tracked player to zero and Unmute can fade it back.
 */
using UnityEngine;

using System.Collections.Generic;

using SagoAudio;


namespace BabyPuppet
{
	public class FaceAudioAnimator : MonoBehaviour, IFaceAnimatorObserver
	{
		#region Settings

		[SerializeField, Range(0.0f, 1.0f)] public float FadeDuration = 0.25f;

		#endregion


		#region Properties

		public AudioAnimation Animation
		{
			get
			{
				return m_Animation;
			}
			private set
			{
				if (value)
				{
					// For example, a target of 60 fps and a clip of 15 fps step every 4 frames.
					// With 8 clip frames, FramesTotalInverse is 1/32. No target (-1) assumes 60, and
					// a clip faster than the target steps every frame.
					FramesBetweenJump = Mathf.Max(1, Mathf.RoundToInt((Application.targetFrameRate < 0 ? 60 : Application.targetFrameRate) / (1.0f * value.FramesPerSecond)));
					// The countdown restarts whenever a new animation is assigned, so frame 0
					// plays at once and frame 1 a full step later.
					FramesUntilJump = FramesBetweenJump;

					FramesTotalInverse = 1.0f / (1.0f * value.FrameCount * FramesBetweenJump);
				}
				m_Animation = value;
			}
		}

		public int CurrentIndex { get; private set; }

		public bool IsMuted { get; private set; }

		public bool IsPlaying { get; private set; }

		public Transform Transform
		{
			get
			{
				if (!m_Transform)
				{
					m_Transform = GetComponent<Transform>();
				}
				return m_Transform;
			}
		}

		#endregion


		#region Behaviour Methods

		public void ApplyUpdate()
		{
			UpdatePlayback();
		}

		#endregion


		#region Mute Methods

		public void Mute()
		{
			IsMuted = true;
			foreach (AudioPlayer p in AudioPlayers)
			{
				MuteAudioPlayer(p);
			}
		}

		public void Unmute()
		{
			IsMuted = false;
			foreach (AudioPlayer p in AudioPlayers)
			{
				UnmuteAudioPlayer(p);
			}
		}

		#endregion


		#region Observer Methods

		AudioAnimation m_Animation;

		public void OnFaceExpressionWillPlayIn(FaceExpression expression)
		{
			Animation = expression.GetAudioAnimation();
			// Animation is assigned even when it is null. IsPlaying then stays false and Jump
			// returns early.
			IsPlaying = (Animation != null);

			// Runs after the new animation is chosen and before Jump(0), so only players from the
			// previous expression are faded and forgotten.
			FadeAndStopAll();

			Jump(0);
		}

		public void OnFaceExpressionDidFinishIn(FaceExpression expression)
		{

		}

		public void OnFaceExpressionWillPlayOut(FaceExpression expression)
		{
			IsPlaying = false;
			FadeAndStopAll();
		}

		#endregion


		#region Collections

		List<AudioPlayer> AudioPlayers
		{
			get
			{
				// Returns a copy of the keys, so callers such as FadeAndStopAll can remove entries
				// while iterating.
				return new List<AudioPlayer>(AudioPlayerVolumes.Keys);
			}
		}

		Dictionary<AudioPlayer, float> AudioPlayerVolumes
		{
			get
			{
				m_AudioPlayerVolumes = m_AudioPlayerVolumes ?? new Dictionary<AudioPlayer, float>();
				return m_AudioPlayerVolumes;
			}
		}

		List<AudioPlayer> m_AudioPlayers;

		Dictionary<AudioPlayer, float> m_AudioPlayerVolumes;

		#endregion


		#region Frame Indexing

		int FramesBetweenJump { get; set; }

		int FramesUntilJump { get; set; }

		float FramesTotalInverse { get; set; }

		#endregion


		#region Private Methods

		Transform m_Transform;

		void UpdatePlayback()
		{
			if (!IsPlaying) return;

			// For example, with FramesBetweenJump at 4 the clip frame advances on every fourth
			// call.
			int remainingFrames = --FramesUntilJump;
			if (remainingFrames > 0) return;

			// On the last frame playback ends, and the countdown is still reset below.
			bool isLast = (CurrentIndex == Animation.FrameCount - 1);
			if (isLast)
			{
				// the animation has finished, the audio animator will remain in this state until
				// its parent face animator transitions or changes states

				IsPlaying = false;
			}
			else
			{
				Jump(CurrentIndex + 1);
			}

			FramesUntilJump = FramesBetweenJump;
		}

		void Jump(int index)
		{
			if (!Animation) return;

			// Clamping keeps Jump(0) and Jump(CurrentIndex + 1) inside the clip's frame range.
			CurrentIndex = Mathf.Clamp(index, 0, Animation.FrameCount - 1);
			foreach (AudioAnimationElement e in Animation.ElementsAt(CurrentIndex))
			{
				PlayElement(e);
			}
		}

		void PlayElement(AudioAnimationElement element)
		{
			AudioPlayer player = AudioManager.Instance.Play(element.AudioClip, Transform);
			// If the manager returns no player, the element is skipped and not tracked.
			if (player)
			{
				player.PlaybackCompleteDelegate = OnPlaybackComplete;

				player.Source.loop = element.IsLoop;
				player.Source.pitch = element.Pitch;

				// A muted animator starts new sounds at zero volume but still records the
				// element's own volume, so Unmute can restore it.
				player.Volume = (IsMuted) ? 0.0f : element.Volume;

				AudioPlayerVolumes.Add(player, element.Volume);
			}
		}

		void MuteAudioPlayer(AudioPlayer player)
		{
			player.FadeVolume(player.Volume, 0.0f, FadeDuration, null);
		}

		void UnmuteAudioPlayer(AudioPlayer player)
		{
			if (AudioPlayerVolumes.ContainsKey(player))
			{
				player.FadeVolume(player.Volume, AudioPlayerVolumes[player], FadeDuration, null);
			}
		}

		void FadeAndStopAll()
		{
			foreach (AudioPlayer p in AudioPlayers)
			{
				p.FadeVolume(p.Volume, 0.0f, FadeDuration, OnAudioPlayerFaded);
				// Dropping the player from tracking right away means later Mute or Unmute calls
				// leave a fading sound alone.
				AudioPlayerVolumes.Remove(p);
			}
		}

		void OnAudioPlayerFaded(AudioPlayer player)
		{
			// Once faded, looping is switched off so a looping clip ends instead of repeating
			// silently.
			player.Source.loop = false;
		}

		void OnPlaybackComplete(AudioPlayer player)
		{
			// Players that finish on their own are dropped from tracking.
			AudioPlayerVolumes.Remove(player);
		}

		#endregion
	}
}
