// Stand-in for the maker's scene navigation library (SagoNavigation), written from the game's callers: the
// navigator that leaves one scene and enters the next by name, with transitions and their callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SagoApp;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SagoNavigation {
	// Kept across scenes; made by the first scene controller that wakes up (or placed by the host on an
	// object of its own). A navigation runs, in order:
	//   WillTransitionOut(leaving controller), the out transition, DidTransitionOut(leaving controller);
	//   the scene left is unloaded, or with unloadCurrentScene false its root objects are deactivated;
	//   the new scene is loaded additively and then made the active scene (or a kept one re-activated);
	//   one frame (its Start), the loading spinner is removed;
	//   WillTransitionIn(entering controller), the in transition, DidTransitionIn(entering controller).
	// Each callback goes to every active scene controller.
	public class SceneNavigator : MonoBehaviour {
		static SceneNavigator s_Instance;
		static readonly List<SceneController> s_Controllers = new List<SceneController>();

		readonly Dictionary<string, List<GameObject>> m_Kept = new Dictionary<string, List<GameObject>>();
		string m_Entering;

		public static SceneNavigator Instance {
			get {
				if (!s_Instance) s_Instance = FindObjectOfType<SceneNavigator>();
				return s_Instance;
			}
		}

		public bool IsBusy { get; private set; }
		// The controller of the scene navigated to last (or of the scene the host loaded first).
		public SceneController CurrentSceneController { get; private set; }

		void Awake() {
			if (s_Instance && s_Instance != this) { Destroy(this); return; }
			s_Instance = this;
			DontDestroyOnLoad(gameObject);
		}

		public void NavigateToScene(string sceneName) {
			NavigateToScene(sceneName, null, null, null, true);
		}

		public void NavigateToScene(string sceneName, LoadingSpinner loadingSpinner) {
			NavigateToScene(sceneName, null, null, loadingSpinner, true);
		}

		// Missing transitions are fades of their default length.
		public void NavigateToScene(string sceneName, SceneTransition outTransition, SceneTransition inTransition, LoadingSpinner loadingSpinner, bool unloadCurrentScene) {
			if (!IsBusy) Player.Log("navigate " + sceneName);
			if (IsBusy || !Application.CanStreamedLevelBeLoaded(sceneName)) {
				if (IsBusy) Debug.LogWarning("SceneNavigator is busy; navigation to " + sceneName + " ignored");
				else Player.Log("scene " + sceneName + " is not there");
				foreach (Component c in new Component[] { outTransition, inTransition, loadingSpinner }) if (c) Destroy(c.gameObject);
				return;
			}
			if (!outTransition) outTransition = FadeTransition.Create();
			if (!inTransition) inTransition = FadeTransition.Create();
			StartCoroutine(Navigate(sceneName, outTransition, inTransition, loadingSpinner, unloadCurrentScene));
		}

		IEnumerator Navigate(string sceneName, SceneTransition outTransition, SceneTransition inTransition, LoadingSpinner loadingSpinner, bool unloadCurrentScene) {
			IsBusy = true;

			SceneController leaving = CurrentSceneController;
			string sceneLeft = leaving ? leaving.SceneName : SceneManager.GetActiveScene().name;
			Broadcast(c => c.OnSceneWillTransitionOut(leaving, outTransition));
			yield return outTransition.Run(false);
			Broadcast(c => c.OnSceneDidTransitionOut(leaving, outTransition));

			if (!string.IsNullOrEmpty(sceneLeft) && sceneLeft != "DontDestroyOnLoad") {
				if (unloadCurrentScene) {
					m_Kept.Remove(sceneLeft);
					SceneManager.UnloadScene(sceneLeft);
				} else {
					Keep(sceneLeft);
				}
			}

			// A loaded scene wakes up with the scene left still the active one (as an additive load does), so
			// it can tell it was navigated to rather than started directly; then it becomes the active scene.
			m_Entering = sceneName;
			Scene scene = SceneManager.GetSceneByName(sceneName);
			if (m_Kept.TryGetValue(sceneName, out List<GameObject> roots) && roots.Any(go => go)) {
				m_Kept.Remove(sceneName);
				SceneManager.SetActiveScene(scene);
				CurrentSceneController = FindController(sceneName);
				foreach (GameObject go in roots) if (go) go.SetActive(true);
			} else {
				m_Kept.Remove(sceneName);
				SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
				SceneManager.SetActiveScene(scene);
			}
			m_Entering = null;
			if (!IsIn(CurrentSceneController, sceneName)) CurrentSceneController = FindController(sceneName);
			SceneController entering = CurrentSceneController;

			yield return null;
			if (loadingSpinner) Destroy(loadingSpinner.gameObject);

			Broadcast(c => c.OnSceneWillTransitionIn(entering, inTransition));
			yield return inTransition.Run(true);
			Broadcast(c => c.OnSceneDidTransitionIn(entering, inTransition));

			if (outTransition) Destroy(outTransition.gameObject);
			if (inTransition) Destroy(inTransition.gameObject);
			IsBusy = false;
		}

		// Deactivates the scene's active root objects, to be re-activated when the game comes back to it.
		void Keep(string sceneName) {
			List<GameObject> roots = SceneManager.GetSceneByName(sceneName).GetRootGameObjects().Where(go => go.activeSelf).ToList();
			m_Kept[sceneName] = roots;
			foreach (GameObject go in roots) go.SetActive(false);
		}

		internal static void Register(SceneController controller) {
			s_Controllers.RemoveAll(c => !c);
			if (!s_Controllers.Contains(controller)) s_Controllers.Add(controller);
			SceneNavigator navigator = Instance;
			if (!navigator) navigator = new GameObject("Scene Navigator").AddComponent<SceneNavigator>();
			navigator.OnControllerAwake(controller);
		}

		void OnControllerAwake(SceneController controller) {
			if (m_Entering != null) {
				// The scene being navigated to: current at once, so its own objects can find it while they wake.
				if (controller.SceneName == m_Entering && !IsIn(CurrentSceneController, m_Entering)) CurrentSceneController = controller;
				return;
			}
			if (IsBusy || CurrentSceneController) return;
			// A scene the host loaded itself: it becomes current and comes in without a transition.
			CurrentSceneController = controller;
			StartCoroutine(EnterFirstScene(controller));
		}

		IEnumerator EnterFirstScene(SceneController controller) {
			IsBusy = true;
			yield return null;
			Broadcast(c => c.OnSceneWillTransitionIn(controller, null));
			Broadcast(c => c.OnSceneDidTransitionIn(controller, null));
			IsBusy = false;
		}

		static SceneController FindController(string sceneName) {
			s_Controllers.RemoveAll(c => !c);
			return s_Controllers.FirstOrDefault(c => c.SceneName == sceneName);
		}

		static bool IsIn(SceneController controller, string sceneName) { return controller && controller.SceneName == sceneName; }

		// A callback that throws is logged; the navigation goes on.
		static void Broadcast(Action<SceneController> callback) {
			s_Controllers.RemoveAll(c => !c);
			foreach (SceneController c in s_Controllers.ToArray()) {
				if (!c || !c.isActiveAndEnabled) continue;
				try { callback(c); } catch (Exception e) { Debug.LogException(e); }
			}
		}
	}
}
