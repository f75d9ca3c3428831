// Title: the menu where the player picks a baby, then on to the World.
using BabyPuppet;
using Babies.Menu;
using MelvoRo;
using SagoApp;
using SagoAudio;
using SagoTouch;
using UnityEngine;

namespace Host {
	public static partial class Scenes {
		static void Title() {
			Services();
			GameObject root = Build.Object("Menu");
			Build.Camera(root.transform);
			Build.Add<MenuSceneController>(root, c => c.NextSceneName = "World");
			MenuButton(root.transform, BabyName.Robin, -2.5f);
			MenuButton(root.transform, BabyName.Harvey, 2.5f);
			GameObject sound = Build.Object("Sound", root.transform);
			Build.Add<MenuSoundController>(sound);
			Build.Add<AudioSet>(sound, s => { Sound(s, "Button In"); Sound(s, "Selected"); });
		}

		static void MenuButton(Transform parent, BabyName baby, float x) {
			GameObject go = Build.Object(baby + " Button", parent, new Vector3(x, 0f, 0f));
			Build.Add<MenuButton>(go, b => b.BabyName = baby);
			Build.Add<TouchArea>(go);
			Build.Add<BounceScaleBehaviour>(go);
			Build.Add<MeshAnimatorMultiplexer>(go);
			Animator(go.transform, "Idle", 3f, 3f, 12, 12, true, true);
			Animator(go.transform, "Selected", 3f, 3f, 12, 12, false, true).gameObject.SetActive(false);
			Build.Add<AudioSet>(Build.Object("Voiceover", go.transform), s => Sound(s, "Voiceover", baby + " Voiceover"));
		}

		/// <summary>A mesh animator showing a quad, with an animation of blank frames at a rate.</summary>
		static MeshAnimator Animator(Transform parent, string name, float width, float height, int frames, int fps, bool loop, bool autoPlay) {
			GameObject go = Build.Quad(Build.Object(name, parent), width, height);
			var animation = ScriptableObject.CreateInstance<MeshAnimation>();
			animation.name = name;
			animation.FramesPerSecond = fps;
			animation.Frames = new MeshAnimationFrame[frames];
			for (int i = 0; i < frames; i++) animation.Frames[i] = new MeshAnimationFrame();
			Build.Add<MeshAnimationSource>(go, s => s.Animation = animation);
			return Build.Add<MeshAnimator>(go, a => { a.IsLoop = loop; a.AutoPlay = autoPlay; });
		}

		/// <summary>An entry of an audio set: a silent clip under a name.</summary>
		static void Sound(AudioSet set, string name, string clip = null) {
			set.Entries.Add(new AudioSet.Entry { Name = name, Clips = new[] { Build.Clip(clip ?? name) } });
		}
	}
}
