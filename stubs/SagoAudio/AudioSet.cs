// Stand-in for the maker's audio library (SagoAudio), written from the game's callers: sets of named sounds
// played through the audio manager, and the audio animations (sounds per frame) the host fills in.
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SagoAudio {
	// Named sounds, each one or more clips; Play picks one of them (never the same twice running).
	public class AudioSet : MonoBehaviour {
		[Serializable]
		public class Entry {
			public string Name;
			public AudioClip[] Clips = new AudioClip[0];
			public bool Loop;
		}

		public List<Entry> Entries = new List<Entry>();

		readonly Dictionary<string, List<AudioPlayer>> m_Players = new Dictionary<string, List<AudioPlayer>>();
		readonly Dictionary<string, int> m_LastClip = new Dictionary<string, int>();

		// Plays the sound at this object; null (and a warning) for a name the set doesn't have.
		public AudioPlayer Play(string name) {
			Entry entry = Entries.Find(e => e.Name == name);
			AudioClip clip = entry != null ? PickClip(entry) : null;
			if (!clip) {
				Debug.LogWarning("AudioSet " + this.name + " has no sound \"" + name + "\"");
				return null;
			}
			AudioPlayer player = AudioManager.Instance.Play(clip, transform);
			player.Source.loop = entry.Loop;
			Players(name).Add(player);
			return player;
		}

		public bool IsPlaying(string name) { return Players(name).Exists(p => p.IsPlaying); }

		// Plays the sound from silence up to full volume over duration seconds.
		public AudioPlayer FadeIn(string name, float duration) {
			AudioPlayer player = Play(name);
			if (player) player.FadeVolume(0f, 1f, duration);
			return player;
		}

		// Fades every player of the sound down to silence over duration seconds, then stops it.
		public void FadeOut(string name, float duration) {
			foreach (AudioPlayer player in Players(name))
				if (player.IsPlaying) player.FadeVolume(player.Volume, 0f, duration, p => p.Source.Stop());
		}

		// The live players of a sound.
		List<AudioPlayer> Players(string name) {
			if (!m_Players.TryGetValue(name, out List<AudioPlayer> players)) m_Players[name] = players = new List<AudioPlayer>();
			players.RemoveAll(p => !p);
			return players;
		}

		AudioClip PickClip(Entry entry) {
			int count = entry.Clips == null ? 0 : entry.Clips.Length;
			if (count <= 1) return count == 1 ? entry.Clips[0] : null;
			int index;
			if (m_LastClip.TryGetValue(entry.Name, out int last)) {
				index = Random.Range(0, count - 1);
				if (index >= last) index++;
			} else {
				index = Random.Range(0, count);
			}
			m_LastClip[entry.Name] = index;
			return entry.Clips[index];
		}
	}

	[Serializable]
	public class AudioAnimationElement {
		public AudioClip AudioClip;
		public bool IsLoop;
		public float Pitch = 1f;
		public float Volume = 1f;
	}

	// Sounds to start on each frame of an animation, at FramesPerSecond.
	public class AudioAnimation : ScriptableObject {
		[Serializable]
		public class Frame {
			public AudioAnimationElement[] Elements = new AudioAnimationElement[0];
		}

		public int FramesPerSecond = 30;
		public List<Frame> Frames = new List<Frame>();

		public int FrameCount { get { return Frames.Count; } }

		// The sounds that start on a frame; none for a frame outside the animation.
		public AudioAnimationElement[] ElementsAt(int frame) {
			if (frame < 0 || frame >= Frames.Count || Frames[frame] == null || Frames[frame].Elements == null) return new AudioAnimationElement[0];
			return Frames[frame].Elements;
		}
	}
}
