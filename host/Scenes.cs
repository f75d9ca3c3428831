// The scenes the host can start, by the names the game navigates to; each builder makes what that
// scene's file would hold.
using System;
using SagoNavigation;
using SagoTouch;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host {
	public static partial class Scenes {
		static bool s_Registered;

		public static void Register() {
			if (s_Registered) return;
			s_Registered = true;
			Player.RegisterScene("Title", Title);
			Player.RegisterScene("PuppetSetup", PuppetSetup);
			Player.RegisterScene("Bath", Bath);
			Player.RegisterScene("PuppetWorld", PuppetWorld);
			Player.RegisterScene("Diaper", Diaper);
			Player.RegisterScene("Drink", Drink);
			Player.RegisterScene("Dance", Dance);
			Player.RegisterScene("Swing", Swing);
			Player.RegisterScene("Play", Play);
			Player.RegisterScene("Food", Food);
			Player.RegisterScene("Birthday", Birthday);
			Player.RegisterScene("Dress", Dress);
			Player.RegisterResource("Activity/Continue Button", ContinueButton);
			Player.RegisterResource("PointMass", RopePointMass);
			Player.RegisterResource("Link", RopeLink);
			Player.RegisterScene("World", World);
			Player.RegisterResource("World/Music", Music);
			Player.RegisterResource("World/Shiny", Shiny);
			Player.RegisterResource("World/Painting", Painting);
		}

		/// <summary>Forgets what ran before, then loads the scene; false when no builder has that name.</summary>
		public static bool Start(string scene) {
			Register();
			if (!Player.HasScene(scene)) return false;
			Player.Reset();
			Screen.SetResolution(1024, 768, true);
			SceneManager.LoadScene(scene);
			return true;
		}

		/// <summary>The navigator and the touch dispatcher, kept across scenes: made by the first scene.</summary>
		static void Services() {
			if (SceneNavigator.Instance) return;
			GameObject go = Build.Object("Services");
			Build.Add<TouchDispatcher>(go);
			Build.Add<SceneNavigator>(go);
		}
	}
}
