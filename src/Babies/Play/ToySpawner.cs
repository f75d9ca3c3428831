/*
 * When the scene starts, spawns one toy from the scene's pool at its own position and adds it to
 * the container, then deactivates itself, so it spawns only once.
 */
using UnityEngine;

namespace Babies.Play
{
	public class ToySpawner : MonoBehaviour
	{
		#region Properties

		public PlaytimeSceneController Scene { get { m_Scene = m_Scene ??		GetComponentInParent<PlaytimeSceneController>();		return m_Scene; } }
		public Transform Transform { get { m_Transform = m_Transform ??			GetComponent<Transform>();								return m_Transform; } }
		
		#endregion

		#region MonoProperties
		
		private PlaytimeSceneController m_Scene;
		private Transform m_Transform;

		#endregion

		#region Lifecycle

		private void Start ()
		{
			SpawnToy();
			gameObject.SetActive(false);
		}

		#endregion

		private void SpawnToy ()
		{
			Toy newToy = Scene.ToyPool.CreateToy();

			// An exhausted pool returns null, and then nothing is spawned.
			if (newToy)
			{
				newToy.OnCreatedBySpawner(this);
				Scene.ToyContainer.AddToy(newToy);
			}
		}
	}
}
