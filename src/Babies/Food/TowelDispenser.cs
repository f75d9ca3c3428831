/*
 * Runs the towel dispenser: the player drags a towel down from it, and a drag past the bottom
 * tears off a separate Towel. Touch callbacks pick one touch, and Update stretches the visible
 * stretcher with a damped spring as the finger moves between Top and Bottom. Below Bottom,
 * CreateTowel hands the touch and the spring state to a new towel, resets the stretcher and tells
 * the scene controller. After a release or a sideways slip, the stretcher glides back up.
 */
using SagoTouch;
using UnityEngine;
using Touch = SagoTouch.Touch;

namespace Babies.Food {
	public class TowelDispenser : MonoBehaviour {
		[SerializeField]
		public FoodSceneController SceneController;

		[SerializeField]
		public GameObject TowelPrefab;
		[SerializeField]
		public Transform TowelStretcher;

		[SerializeField]
		public Transform TopTransform;
		[SerializeField]
		public Transform BottomTransform;

		[SerializeField]
		public float StretchDamping;
		[SerializeField]
		public float Strength;

		private Transform m_Transform;
		private TouchAreaObserver m_TouchAreaObserver;

		public Transform Transform { get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; } }
		public float Top { get { return TopTransform.position.y; } }
		public float Bottom { get { return BottomTransform.position.y; } }

		private TouchAreaObserver TouchAreaObserver { get { m_TouchAreaObserver = m_TouchAreaObserver ?? GetComponent<TouchAreaObserver>(); return m_TouchAreaObserver; } }
		private Touch Touch { get; set; }
		private float EndScale { get { return 1.3f; } }
		private float StartStretch { get { return 0.85f; } }
		private float Stretch { get; set; }
		private float StretchVelocity { get; set; }
		private float TargetStretch { get; set; }

		private void Awake() {
			// The touch area reports presses and releases through these delegates, so they must be
			// set before any touch arrives.
			TouchAreaObserver.TouchDownDelegate = OnTouchDown;
			TouchAreaObserver.TouchUpDelegate = OnTouchUp;
			Stretch = 0.0f;
			TargetStretch = StartStretch;
		}

		private void Start() {
			// Moves the dispenser to the world x of the screen's right edge.
			float towelX = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0)).x;
			Transform.position = new Vector3(towelX, Transform.position.y, Transform.position.z);
		}

		private void Update() {
			if (Touch != null) {
				Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Touch.Position);
				// The drag ends if the finger strays more than 1 unit sideways from the stretcher.
				if (Mathf.Abs(mousePosition.x - TowelStretcher.position.x) > 1)
					EndTouch();
				else if (mousePosition.y < Top) {
					// A finger below Bottom tears the towel off. The return skips this frame's
					// spring update, since CreateTowel has already reset it.
					if (mousePosition.y < Bottom) {
						CreateTowel();
						return;
					}

					// The y's position between Top and Bottom, as the blend factor.
					float diffTop = Mathf.InverseLerp(Top, Bottom, mousePosition.y);
					// A finger halfway between Top and Bottom gives 0.5, which sets the target
					// stretch to 1.075.
					TargetStretch = Mathf.Lerp(StartStretch, EndScale, diffTop);

					Vector3 targetPosition = new Vector3(TowelStretcher.position.x, mousePosition.y + 0.5f, TowelStretcher.position.z);
					// The stretcher's position tracks 0.5 above the finger, closing 20% of the
					// vertical gap each frame.
					targetPosition = Vector3.MoveTowards(TowelStretcher.position, targetPosition, Mathf.Abs(targetPosition.y - TowelStretcher.position.y) * 0.2f);
					TowelStretcher.position = targetPosition;
				}
			} else {
				// With no touch, the stretcher glides back to Top at 20% of the gap per frame.
				Vector3 targetPosition = new Vector3(TowelStretcher.position.x, TopTransform.position.y, TowelStretcher.position.z);
				targetPosition = Vector3.MoveTowards(TowelStretcher.position, targetPosition, Mathf.Abs(targetPosition.y - TowelStretcher.position.y) * 0.2f);
				TowelStretcher.position = targetPosition;
			}

			// Stretch spring
			StretchVelocity += (TargetStretch - Stretch) * Strength;
			Stretch += StretchVelocity;
			// Spring update: Strength pulls toward TargetStretch and StretchDamping scales it down
			// each frame.
			Stretch *= StretchDamping;

			// Update scale
			TowelStretcher.localScale = new Vector3(Mathf.Min(1.0f, 1 / Stretch), Stretch, 1.0f);
		}
		private void OnTouchDown(TouchArea touchArea, Touch touch) {
			// Only the first touch is kept. Other touches are ignored until it ends.
			if (Touch == null)
				Touch = touch;
		}
		private void OnTouchUp(TouchArea touchArea, Touch touch) {
			// Only the tracked touch's release ends the drag.
			if (Touch == touch)
				EndTouch();
		}

		/// <summary>
		/// The new towel starts from the stretcher's scale, stretch and stretch velocity, so its
		/// spring keeps moving smoothly toward a target of 1.
		/// </summary>
		private void CreateTowel() {
			// Instantiate
			GameObject towelObject = Instantiate(TowelPrefab);
			towelObject.SetActive(true);

			Towel towel = towelObject.GetComponent<Towel>();
			towel.Transform.parent = Transform;
			// The towel is placed at Bottom, 2 units lower in z than the dispenser's bottom point.
			towel.Transform.position = BottomTransform.position - Vector3.forward * 2.0f;
			towel.Transform.localScale = TowelStretcher.localScale;
			// Initialize runs before this Touch is cleared, so the towel keeps following the same
			// finger.
			towel.Initialize(Touch);

			// Set details
			towel.Stretch = Stretch;
			towel.TargetStretch = 1.0f;
			towel.StretchVelocity = StretchVelocity;
			
			// Reset
			Touch = null;
			Stretch = 0.0f;
			TargetStretch = StartStretch;
			// The stretcher returns to Top with zero height, and Stretch 0 then holds its width at
			// 1, because 1/0 in float arithmetic is positive infinity and Min picks 1.
			TowelStretcher.position = new Vector3(TowelStretcher.position.x, TopTransform.position.y, TowelStretcher.position.z);
			TowelStretcher.localScale = new Vector3(1.0f, 0.0f, 1.0f);
			StretchVelocity = 0.0f;

			// Send event
			SceneController.GotTowel(towel);
		}
		private void EndTouch() {
			Touch = null;
			TargetStretch = StartStretch;
		}
	}
}
