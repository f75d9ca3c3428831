// Stand-in for the maker's scene navigation library (SagoNavigation), written from the game's callers: the
// scene controller base, the transitions and the scene reference.
using System.Collections;
using UnityEngine;

namespace SagoNavigation {
	// The root of a scene's code. The navigator tells every active scene controller about each transition,
	// passing the controller whose scene goes out (or comes in).
	public class SceneController : MonoBehaviour {
		public string SceneName { get { return gameObject.SceneName; } }
		public Transform Transform { get { return transform; } }

		protected virtual void Awake() { SceneNavigator.Register(this); }

		public virtual void OnSceneWillTransitionIn(SceneController sceneController, SceneTransition transition) { }
		public virtual void OnSceneDidTransitionIn(SceneController sceneController, SceneTransition transition) { }
		public virtual void OnSceneWillTransitionOut(SceneController sceneController, SceneTransition transition) { }
		public virtual void OnSceneDidTransitionOut(SceneController sceneController, SceneTransition transition) { }
	}

	// A transition the navigator runs between scenes; this base takes no time.
	public class SceneTransition : MonoBehaviour {
		internal virtual IEnumerator Run(bool transitionIn) { yield break; }
	}

	// A fade to black (out) or from black (in) that takes Duration seconds of game time; nothing is drawn.
	public class FadeTransition : SceneTransition {
		public float Duration = 0.5f;

		// Kept across scenes until the navigator is done with it.
		public static FadeTransition Create() {
			var go = new GameObject("Fade Transition");
			DontDestroyOnLoad(go);
			return go.AddComponent<FadeTransition>();
		}

		internal override IEnumerator Run(bool transitionIn) {
			if (Duration > 0f) yield return new WaitForSeconds(Duration);
		}
	}

	public class SceneReference : ScriptableObject {
		[SerializeField] string m_LevelName;
		public string LevelName { get { return m_LevelName; } set { m_LevelName = value; } }
	}
}
