/*
 * Moves a torn-off towel that follows the player's touch, wipes food splats it passes over and
 * collects their colour as a stain. While the touch lasts, Update asks FoodSplatsController to
 * clean around the towel every frame and pulls the towel toward the finger. After release the
 * towel crumples, falls, and destroys itself once it leaves the bounds. The touch must be passed
 * to Initialize right after the towel is made, as TowelDispenser does.
 */
using System.Collections;
using SagoTouch;
using UnityEngine;
using Touch = SagoTouch.Touch;

namespace Babies.Food {
	public class Towel : MonoBehaviour {
		[SerializeField]
		public FoodSplatsController FoodSplatsController;

		[SerializeField]
		public Transform TowelMesh;
		[SerializeField]
		public Transform CrumpleMesh;
		[SerializeField]
		public MeshRenderer TowelStain;
		[SerializeField]
		public MeshRenderer CrumpleStain;
		[SerializeField]
		public float StretchDamping;
		[SerializeField]
		public float Strength;

		private Transform m_Transform;

		public Transform Transform { get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform;  } }
		public float Stretch { get; set; }
		public float StretchVelocity { get; set; }
		public float TargetStretch { get; set; }
		private Touch Touch { get; set; }
		private Vector2 Velocity { get; set; }
		private float TargetStainScale { get; set; }

		private void Start() {
		}

		private void Update() {
			if (Touch != null) {
				if (Touch.IsCancelledOrEnded) {
					Touch = null;
					StartCoroutine(ConvertToCrumpleAsync());
				} else {
					FoodSplatsController.CleanFoodSplats(this);

					Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Touch.Position);
					// Each frame the towel moves 15% of the way to the finger, so from 1 unit away
					// it moves 0.15.
					Velocity = (mousePosition - (Vector2)Transform.position) * 0.15f;
				}
			} else
				Velocity -= Vector2.up * 0.0025f;

			// Move towel
			Transform.position += (Vector3)Velocity;

			// Stretch spring
			StretchVelocity += (TargetStretch - Stretch) * Strength;
			// A damped spring eases Stretch toward TargetStretch. The x scale of 1/Stretch keeps
			// width times height at 1, so stretching the towel also makes it thinner.
			Stretch += StretchVelocity;
			Stretch *= StretchDamping;

			// Update scale
			Transform.localScale = new Vector3(1 / Stretch, Stretch, 1.0f);

			// Self-destruct if out of bounds
			if (Transform.position.y < -3 || Mathf.Abs(Transform.position.x) > 5)
				Destroy(gameObject);

			// Stain scale
			TargetStainScale = Mathf.Lerp(0.65f, 1.0f, Mathf.InverseLerp(0.0f, 0.4f, TowelStain.material.color.a));
			// The stain grows toward a size set by its alpha: alpha 0 to 0.4 maps to 0.65 to 1.0,
			// so alpha 0.2 gives 0.825. Each frame closes 1.25% of the remaining gap.
			float curScale = TowelStain.gameObject.transform.localScale.x;
			float diffScale = TargetStainScale - curScale;
			TowelStain.gameObject.transform.localScale = Vector3.one * (curScale + diffScale * 0.0125f);
	   }
		public void Initialize(Touch touch) {
			Touch = touch;
			Color col = TowelStain.material.color;
			// Alpha is set to zero so the stain starts invisible and builds up through
			// AddFoodStain.
			TowelStain.material.color = new Color(col.r, col.g, col.b, 0.0f);
		}
		public void AddFoodStain(Color color) {
			Color currentColor = TowelStain.material.color;

			float lerpTo = 0.1f;
			Color lerpedColor = Color.Lerp(currentColor, color, lerpTo);

			// Each wiped splat moves the stain colour 10% toward the food colour and adds 0.0045
			// alpha. The alpha cap of 0.4 is reached after 89 splats.
			float newAlpha = currentColor.a + 0.0045f;
			newAlpha = Mathf.Clamp(newAlpha, 0.0f, 0.4f);
			TowelStain.material.color = new Color(lerpedColor.r, lerpedColor.g, lerpedColor.b, newAlpha);
		}

		/// <summary>
		/// The stain colour is carried over to the crumpled mesh, and the crumple gets a random
		/// spin. Over 0.75 s the towel mesh eases down to zero scale while the crumple grows to
		/// full size.
		/// </summary>
		private IEnumerator ConvertToCrumpleAsync() {
			CrumpleStain.material.color = TowelStain.material.color;

			float towelScale = TowelMesh.localScale.x;
			CrumpleMesh.eulerAngles = new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(0.0f, 360.0f));

			float scaleTime = 0.75f;
			float timer = Mathf.Epsilon;
			FoodSoundController.Instance.TowelCrumple();
			while (timer <= scaleTime) {
				timer += Time.deltaTime;
				TowelMesh.localScale = Vector3.one * SagoEasing.Back.EaseOut(towelScale, 0.0f, timer / scaleTime);
				CrumpleMesh.localScale = Vector3.one * SagoEasing.Back.EaseOut(0.0f, 1.0f, timer / scaleTime);
				yield return null;
			}
		}
	}
}
