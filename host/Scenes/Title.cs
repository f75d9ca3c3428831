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
		/// <summary>
		/// Only Robin and Harvey get buttons, placed 5 apart at x -2.5 and 2.5 on either side of
		/// the centre.
		/// </summary>
		static void Title() {
			Services();
			GameObject root = Build.Object("Menu");
			Build.Camera(root.transform);
			Build.Add<MenuSceneController>(root, c => c.NextSceneName = "World");
			MenuButton(root.transform, BabyName.Robin, -2.5f);
			MenuButton(root.transform, BabyName.Harvey, 2.5f);
			GameObject sound = Build.Object("Sound", root.transform);
			Build.Add<MenuSoundController>(sound);
			Build.Add<AudioSet>(sound, s => { Build.Sound(s, "Button In"); Build.Sound(s, "Selected"); });
		}

		static void MenuButton(Transform parent, BabyName baby, float x) {
			GameObject go = Build.Object(baby + " Button", parent, new Vector3(x, 0f, 0f));
			Build.Add<MenuButton>(go, b => b.BabyName = baby);
			Build.Add<TouchArea>(go);
			Build.Add<BounceScaleBehaviour>(go);
			Build.Add<MeshAnimatorMultiplexer>(go);
			Build.Animator(go.transform, "Idle", 3f, 3f, 12, 12, true, true);
			// Only Idle is active at the start. Selected is built alongside it but switched off.
			Build.Animator(go.transform, "Selected", 3f, 3f, 12, 12, false, true).gameObject.SetActive(false);
			// Each button carries its own voiceover, named for the baby, such as "Robin
			// Voiceover".
			Build.Add<AudioSet>(Build.Object("Voiceover", go.transform), s => Build.Sound(s, "Voiceover", baby + " Voiceover"));
		}
	}
}
