/*
 * Hangs toys from a rope whose top is pinned to a fixed point of the camera's view. The first toy
 * comes after a random 2 to 3 s delay, and each add waits while the scene is at its toy limit or a
 * container toy is being dragged. `AddToy` takes a toy from the pool and lowers the rope end.
 * `RemoveToyAsync` then waits until the toy is dragged with the rope stretched, and `RemoveToy`
 * hands the toy to the container, raises the end and schedules the next add 1 s later.
 * `StopAllCoroutines` before each scheduling keeps one pending step.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Babies.Play
{
	public class RopeToySpawner : MonoBehaviour
	{
		public Vector3 Anchor { get; protected set; }
		
		[NonSerialized] protected Renderer m_Renderer;
		[NonSerialized] protected RopeEnd m_RopeEnd;
		[NonSerialized] protected RopeStart m_RopeStart;
		[NonSerialized] protected PlaytimeSceneController m_Scene;
		[NonSerialized] protected Transform m_Transform;		[NonSerialized] protected AudioSource m_audio;
		
		public Camera Camera
		{
			get { return Scene.CameraController.Camera; }
		}
		
		public Transform CameraTransform
		{
			get { return Scene.CameraController.Transform; }
		}
		
		public Renderer Renderer
		{
			get
			{
				m_Renderer = m_Renderer ?? GetComponentInChildren<Renderer>();
				return m_Renderer;
			}
		}
		
		public RopeEnd RopeEnd
		{
			get
			{
				m_RopeEnd = m_RopeEnd ?? GetComponentInChildren<RopeEnd>();
				return m_RopeEnd;
			}
		}
		
		public float RopeLength
		{
			get
			{
				return Vector2.Distance(RopeStart.Transform.position, RopeEnd.Transform.position);
			}
		}
		
		public RopeStart RopeStart
		{
			get
			{
				m_RopeStart = m_RopeStart ?? GetComponentInChildren<RopeStart>();
				return m_RopeStart;
			}
		}
		
		public PlaytimeSceneController Scene
		{
			get
			{
				m_Scene = m_Scene ?? GetComponentInParent<PlaytimeSceneController>();
				return m_Scene;
			}
		}
		
		public Toy Toy { get; protected set; }
		
		public Transform Transform
		{
			get
			{
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}
		
		private void FixedUpdate()
		{
			// Re-projects the viewport anchor each physics step, so the rope top stays fixed on
			// screen as the camera moves.
			RopeStart.Body.MovePosition(Camera.ViewportToWorldPoint(Anchor));
		}

		private void Start()
		{
			// The anchor is taken once from the spawner's starting position, with the input z
			// offset by the camera's z.
			Anchor = Camera.WorldToViewportPoint(new Vector3(Transform.position.x, Transform.position.y, Transform.position.z - CameraTransform.position.z));
			// Hidden until the first toy is added.
			Renderer.enabled = false;
			StartCoroutine(AddToyAsyncFirst(UnityEngine.Random.Range(2.0f, 3.0f)));
		}
		
		private void AddToy()
		{
			if (Toy == null)
			{
				// If creating or attaching a toy throws, every coroutine stops and nothing is
				// rescheduled, so this spawner adds no more toys.
				try
				{
					Toy = Scene.ToyPool.CreateToy();
					Toy.OnAddedToRopeSpawner(this);
					RopeEnd.PutDown();
				}
				catch
				{
					StopAllCoroutines();
					return;
				}
			}
			
			// Reached with a new toy or one already held, and either way it waits for removal.
			StopAllCoroutines();
			StartCoroutine(RemoveToyAsync());
		}
		
		private void RemoveToy()
		{
			if (Toy != null)
			{
				PlaySoundController.Instance.Pluck();
				Toy.OnRemovedFromRopeSpawner(this);
				Scene.ToyContainer.AddToy(Toy);
				Toy = null;
				RopeEnd.PickUp();
			}
			
			StopAllCoroutines();
			// The next toy is attempted 1 s after removal, subject to the limit and drag waits.
			StartCoroutine(AddToyAsync(1.0f));
		}
		
		private IEnumerator AddToyAsyncFirst(float delay)
		{
			yield return new WaitForSeconds(delay);
			// After the delay, the capacity and drag conditions are polled every frame.
			while (Scene.ToyCount >= Scene.ToyLimit)
				yield return null;
			while (Scene.ToyContainer.AnyToyIsDragging)
				yield return null;

			// Only the first add plays the attached sound, delayed 0.35 s.
			m_audio = GetComponent<AudioSource>();
			m_audio.PlayDelayed (0.35f);

			
			Renderer.enabled = true;
			AddToy();
		}
		
		private IEnumerator AddToyAsync(float delay)
		{
			yield return new WaitForSeconds(delay);
			while (Scene.ToyCount >= Scene.ToyLimit)
				yield return null;
			while (Scene.ToyContainer.AnyToyIsDragging)
				yield return null;

			AddToy();
		}
		
		private IEnumerator RemoveToyAsync()
		{
			// Waits for both a drag and a rope length of at least 1, so a dragged toy at length
			// 0.8 stays attached.
			while (RopeLength < 1f || !Toy.IsDragging)
			{
				yield return null;
			}
			RemoveToy();
		}
	}
}
