/*
 * Keeps food splats stuck to the baby's face and lets a towel wipe them off. CreateFoodSplats
 * builds a splat mesh under this object and records it with the face socket it belongs to, and
 * LateUpdate then pins every recorded splat to its socket. A held towel calls CleanFoodSplats,
 * which starts a shrinking coroutine for each nearby splat and sometimes throws off a falling
 * spray. Splats are removed once they shrink small enough. When the last one goes, the scene, the
 * sparkle particles and the sound controller are told the face is clean.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BabyPuppet;

namespace Babies.Food {
	public class FoodSplatsController : MonoBehaviour {
		[SerializeField]
		public FoodSceneController SceneController;
		[SerializeField]
		public FaceFoodOverlay FaceFoodOverlay;
		[SerializeField]
		public GameObject PuppetHolder;
		[SerializeField]
		public List<Mesh> MainSplatMeshes;
		[SerializeField]
		public List<Mesh> SecondarySplatMeshes;

		/// <summary>
		/// Maps each live splat to the face socket it follows. Entries are added only by
		/// CreateFoodSplats and removed only when a cleanup shrinks a splat below the minimum size.
		/// </summary>
		private Dictionary<FoodSplat, BabyPuppet.FacePartSocket> m_FoodSplats;
		private ParticleSystem m_SparkleController;

		/// <summary>
		/// Set in Awake, so the last controller to wake is the one reached through Instance.
		/// </summary>
		public static FoodSplatsController Instance { get; set; }
		private Dictionary<FoodSplat, BabyPuppet.FacePartSocket> FoodSplats { 
			get {
				m_FoodSplats = m_FoodSplats ?? new Dictionary<FoodSplat, BabyPuppet.FacePartSocket>();
				return m_FoodSplats; 
			}
		}
		private ParticleSystem SparkleController {
			get {
				// Found lazily as the first ParticleSystem under PuppetHolder, on first use.
				m_SparkleController = m_SparkleController ?? PuppetHolder.GetComponentInChildren<ParticleSystem>();
				return m_SparkleController;
			}
		}
		/// <summary>
		/// Once 90 splats are tracked, CreateFoodSplats silently adds no more until some are
		/// cleaned away.
		/// </summary>
		private int MaxSplats { get { return 90; } }

		private void Awake() {
			Instance = this;
		}

		private void LateUpdate() {
			// LateUpdate runs after every Update, so each splat copies its socket's position for
			// the current frame. Only x and y follow the socket; z is held at 0.113, and the
			// splat's z rotation is set to the negative of the overlay's.
			foreach(KeyValuePair<FoodSplat, BabyPuppet.FacePartSocket> pair in FoodSplats) {
				BabyPuppet.FacePartSocket Socket = pair.Value;
				Vector3 SocketPos = Socket.Transform.position;

				FoodSplat Splat = pair.Key;
				Vector3 SplatPos = SocketPos;
				SplatPos.z = 0.113f;
				Splat.Transform.position = SplatPos;

				Splat.Transform.eulerAngles = -Vector3.forward * FaceFoodOverlay.Transform.eulerAngles.z;
			}
		}

		/// <summary>
		/// mainSplat chooses the mesh list and the scale range. A fresh object has unit scale, so a
		/// main splat ends up at 0.5 to 0.75 and a secondary one at 0.5 to 1.0. Both materials come
		/// from the blob's bowl: the splat material is shown now, and the spray material is kept
		/// for CreateFoodSpray.
		/// </summary>
		public void CreateFoodSplats(BabyPuppet.FacePartSocket socket, FoodBlob blob, bool mainSplat = true) {
			if (FoodSplats.Count >= MaxSplats)
				return;

			// Food splat
			GameObject splatObj = new GameObject();
			splatObj.name = "FoodSplat";
			FoodSplat newSplat = splatObj.AddComponent<FoodSplat>();
			newSplat.Transform.parent = transform;
			newSplat.IsBeingCleaned = false;
			newSplat.Transform.eulerAngles = Vector3.forward * UnityEngine.Random.Range(0.0f, 360.0f);
			newSplat.SplatMaterial = blob.BowlController.FaceSplatMaterial;
			newSplat.SprayMaterial = blob.BowlController.BlobMaterial;
			newSplat.MeshRenderer.material = newSplat.SplatMaterial;

			if (mainSplat) {
				splatObj.AddComponent<MeshFilter>().sharedMesh = MainSplatMeshes[UnityEngine.Random.Range(0, MainSplatMeshes.Count)];
				splatObj.transform.localScale *= UnityEngine.Random.Range(0.5f, 0.75f);
			} else {
				splatObj.AddComponent<MeshFilter>().sharedMesh = SecondarySplatMeshes[UnityEngine.Random.Range(0, SecondarySplatMeshes.Count)];
				splatObj.transform.localScale *= UnityEngine.Random.Range(0.5f, 1.0f);
			}

			FoodSplats.Add(newSplat, socket);
		}

		/// <summary>
		/// Called every frame while a towel is held, with a 0.5 radius measured in x and y only.
		/// CleanupSplat sets IsBeingCleaned before its first yield, so a splat that is already
		/// shrinking is not restarted on later frames. Each start adds one stain to the towel and
		/// plays one sound.
		/// </summary>
		public void CleanFoodSplats(Towel towel) {
			float splatDistance = 0.5f;
			foreach(KeyValuePair<FoodSplat, BabyPuppet.FacePartSocket> pair in FoodSplats) {
				FoodSplat Splat = pair.Key;
				Vector2 splatPos = (Vector2)Splat.Transform.position;
				if (Splat.IsBeingCleaned || Vector2.Distance(towel.Transform.position, splatPos) > splatDistance)
					continue;

				StartCoroutine(CleanupSplat(Splat));
				towel.AddFoodStain(Splat.MeshRenderer.material.color);
				FoodSoundController.Instance.CleanedFaceSplat();
			}
		}

		/// <summary>
		/// The spray sits 0.5 lower in z than its splat and copies its scale. It gets a dynamic
		/// Rigidbody2D with a quarter of normal gravity and speed 0.5 in a random direction, and
		/// ScaleOverTimeAsync later destroys it.
		/// </summary>
		public void CreateFoodSpray(FoodSplat splat) {
			GameObject sprayObj = new GameObject();

			Transform sprayTransform = sprayObj.GetComponent<Transform>();
			sprayTransform.position = splat.Transform.position - Vector3.forward * 0.5f;
			sprayTransform.parent = GetComponent<Transform>();
			sprayTransform.localScale = splat.Transform.localScale;

			sprayObj.AddComponent<MeshFilter>().sharedMesh = SecondarySplatMeshes[0];
			sprayObj.AddComponent<MeshRenderer>().material = splat.SprayMaterial;

			Rigidbody2D rigidbody = sprayObj.AddComponent<Rigidbody2D>();
			rigidbody.gravityScale = 0.25f;
			rigidbody.isKinematic = false;
			rigidbody.velocity = 0.5f * (Vector2)UnityEngine.Random.insideUnitCircle.normalized;

			StartCoroutine(ScaleOverTimeAsync(sprayObj.transform));
		}
		/// <summary>
		/// One wipe eases the scale down by at most 0.3 over 0.3 s, and it stops early once x
		/// reaches 0.2. For example, a 0.6 splat drops to about 0.3 and stays, and a second wipe
		/// takes it below 0.2 and removes it.
		/// </summary>
		private IEnumerator CleanupSplat(FoodSplat splat) {
			float splatMinSize = 0.2f;
			splat.IsBeingCleaned = true;

			float startScale = splat.Transform.localScale.x;
			// Range(0, 10) returns 0 to 9, so a spray appears on 4 of the 10 values, a 40% chance.
			if (UnityEngine.Random.Range(0, 10) < 4)
				CreateFoodSpray(splat);

			float shrinkTime = 0.3f;
			float shrinkTimer = Mathf.Epsilon;
			while (shrinkTimer <= shrinkTime && splat.Transform.localScale.x > splatMinSize) {
				float scaleVal = SagoEasing.Quadratic.EaseOut(0.0f, 1.0f, shrinkTimer / shrinkTime);
				splat.Transform.localScale = Vector3.one * (startScale - scaleVal * 0.3f);
				shrinkTimer += Time.deltaTime;
				yield return null;
			}

			splat.IsBeingCleaned = false;
			// The splat is removed from the map before the count is checked, so the clean-face
			// events fire only on the wipe that removes the last splat.
			if (splat.Transform.localScale.x < splatMinSize) {
				FoodSplats.Remove(splat);
				Destroy(splat.gameObject);

				if (FoodSplats.Count == 0) {
					SceneController.CleanedFace();
					SparkleController.Play();
					FoodSoundController.Instance.FaceSparklyClean();
				}
			}
		}
		private IEnumerator ScaleOverTimeAsync(Transform sprayTransform) {
			float startScale = sprayTransform.localScale.x * 1.75f;
			float scaleTime = 0.4f;

			float timer = Mathf.Epsilon;
			while (timer <= scaleTime) {
				// Shrinks by one unit of scale over 0.4 s from 1.75 times the start, so a large
				// spray is still visible when destroyed; a small one stops at zero.
				sprayTransform.localScale = Vector3.one * Mathf.Max(0.0f, startScale - timer / scaleTime);
				timer += Time.deltaTime;
				yield return null;
			}
			// The spray is destroyed after 0.4 s, whatever its scale.
			Destroy(sprayTransform.gameObject);
		}
	}
}
