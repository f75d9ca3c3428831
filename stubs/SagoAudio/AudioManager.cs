// Stand-in for the maker's audio library (SagoAudio), written from the game's callers: the manager that
// plays clips on players of their own, and the player with its volume fades and completion callback.
using System;
using UnityEngine;

namespace SagoAudio {
	// Made on first use and kept across scenes (or placed in a scene by the host). Each Play makes a player
	// object of its own under the manager.
	public class AudioManager : MonoBehaviour {
		static AudioManager s_Instance;
		Transform m_Players;

		public static AudioManager Instance {
			get {
				if (!s_Instance) s_Instance = FindObjectOfType<AudioManager>();
				if (!s_Instance) {
					var go = new GameObject("Audio Manager");
					DontDestroyOnLoad(go);
					s_Instance = go.AddComponent<AudioManager>();
				}
				return s_Instance;
			}
		}

		void Awake() {
			if (!s_Instance) s_Instance = this;
		}

		// Prepares the manager: the object its players live under. Play does it when needed.
		public void Init() {
			if (m_Players) return;
			m_Players = new GameObject("Audio Players").transform;
			m_Players.SetParent(transform, false);
		}

		public AudioPlayer Play(AudioClip clip) { return Play(clip, null); }

		// Plays the clip on a new player placed at the transform; the sound stops when the transform goes
		// away or is deactivated. No clip, no player.
		public AudioPlayer Play(AudioClip clip, Transform transform) {
			if (!clip) return null;
			Init();
			var go = new GameObject("Audio Player " + clip.name);
			go.transform.SetParent(m_Players, false);
			if (transform) go.transform.position = transform.position;
			AudioSource source = go.AddComponent<AudioSource>();
			AudioPlayer player = go.AddComponent<AudioPlayer>();
			player.Begin(source, clip, transform);
			return player;
		}
	}

	// Plays one clip once (or looping) and then removes itself, after calling PlaybackCompleteDelegate.
	public class AudioPlayer : MonoBehaviour {
		public Action<AudioPlayer> PlaybackCompleteDelegate;

		AudioSource m_Source;
		Transform m_Owner;
		bool m_HasOwner, m_Done, m_Fading;
		float m_FadeFrom, m_FadeTo, m_FadeStart, m_FadeDuration;
		Action<AudioPlayer> m_FadeComplete;

		public AudioSource Source { get { return m_Source; } }
		public float Volume { get { return m_Source.volume; } set { m_Source.volume = value; } }
		public bool IsPlaying { get { return m_Source && m_Source.isPlaying; } }

		internal void Begin(AudioSource source, AudioClip clip, Transform owner) {
			m_Source = source;
			m_Owner = owner;
			m_HasOwner = owner;
			source.clip = clip;
			source.Play();
		}

		// Moves the volume from one value to another over duration seconds of game time, then calls
		// onComplete. A new fade replaces the one running.
		public void FadeVolume(float from, float to, float duration, Action<AudioPlayer> onComplete = null) {
			m_FadeFrom = from;
			m_FadeTo = to;
			m_FadeStart = Time.time;
			m_FadeDuration = duration;
			m_FadeComplete = onComplete;
			Volume = from;
			m_Fading = true;
			if (duration <= 0f) EndFade();
		}

		void Update() {
			if (m_Fading) {
				float p = (Time.time - m_FadeStart) / m_FadeDuration;
				if (p >= 1f) EndFade();
				else Volume = Mathf.Lerp(m_FadeFrom, m_FadeTo, p);
			}
			if (m_HasOwner && (!m_Owner || !m_Owner.gameObject.activeInHierarchy)) m_Source.Stop();
			if (!m_Done && !m_Source.isPlaying) {
				m_Done = true;
				try {
					PlaybackCompleteDelegate?.Invoke(this);
				} finally {
					Destroy(gameObject);
				}
			}
		}

		void EndFade() {
			m_Fading = false;
			Volume = m_FadeTo;
			Action<AudioPlayer> complete = m_FadeComplete;
			m_FadeComplete = null;
			complete?.Invoke(this);
		}
	}
}
