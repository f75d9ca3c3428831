/*
 * A draggable piece of food that is taken from a bowl and thrown at the puppet. Touch callbacks
 * grab and release it, and while grabbed its per-frame Velocity chases the finger. Inside the bowl
 * it moves through Rigidbody2D.MovePosition. Once pulled higher than the bowl radius it becomes
 * kinematic and is moved by hand under manual gravity. Each frame predicts whether it will reach
 * the mouth or land on the face and raises the matching delegate before deactivating. Owners
 * subscribe to these delegates and must set BowlController and FaceOverlay before Update runs.
 */
using UnityEngine;
using SagoTouch;
using Touch = SagoTouch.Touch;

namespace Babies.Food
{
	public class FoodBlob : MonoBehaviour, ITouchAreaObserver
	{
		public delegate void BlobDelegate(FoodBlob blob);

		public Transform Transform
		{
			get
			{
				// The Unity bool test makes the getter fetch the component again if the cached
				// reference was destroyed.
				if(!m_Transform)
				{
					m_Transform = GetComponent<Transform>();
				}
				return m_Transform;
			}
		}
		public BowlController BowlController { get; set; }
		public FaceFoodOverlay FaceOverlay { get; set; }
		public Mesh BlobMesh
		{
			get
			{
				return m_Mesh;
			}
			set
			{
				m_Mesh = value;
				// Assigning a mesh pushes it straight to MeshFilter, so MeshFilter has to be wired
				// before this setter is used.
				MeshFilter.sharedMesh = m_Mesh;
			}
		}
		public Material BlobMaterial
		{
			get
			{
				return m_Material;
			}
			set
			{
				m_Material = value;
				MeshRenderer.material = m_Material;
			}
		}
		public bool IsGrabbed
		{
			get
			{
				return Touch != null;
			}
		}
		public bool IsInAir
		{
			get
			{
				// Only true after release once the blob has left the bowl. CheckTrajectory does
				// nothing otherwise.
				return !IsGrabbed && Activated && RemovedFromBowl;
			}
		}
		public float DistanceFromBowl
		{
			get
			{
				// Vertical offset only. UpdateBounds compares it against BowlController.Radius to
				// decide when the blob leaves the bowl.
				return Transform.position.y - BowlController.Transform.position.y;
			}
		}
		public bool IsMouthOpen
		{
			get
			{
				return BowlController.SceneController.PuppetMaster.IsMouthOpen;
			}
		}
		public bool WillEatFood
		{
			get
			{
				return BowlController.SceneController.PuppetMaster.WillEatFood;
			}
		}
		[SerializeField]
		public Transform MeshContainer;
		[SerializeField]
		public MeshFilter MeshFilter;
		[SerializeField]
		public MeshRenderer MeshRenderer;
		[SerializeField]
		public Transform RotationParent;
		[SerializeField]
		public Transform MetaballMeshTransform;

		public BlobDelegate Grabbed;
		public BlobDelegate PickedUp;
		public BlobDelegate Deactivated;
		public BlobDelegate TargetAcquired;
		public BlobDelegate InMouth;
		public BlobDelegate DroppedOnFace;

		private Transform m_Transform;
		private TouchArea m_TouchArea;
		private Rigidbody2D m_Rigidbody2D;
		private Mesh m_Mesh;
		private Material m_Material;
		private BlobDrip m_BlobDrip;

		private Rigidbody2D Body
		{
			get
			{
				m_Rigidbody2D = m_Rigidbody2D ?? GetComponent<Rigidbody2D>();
				return m_Rigidbody2D;
			}
		}

		private BlobDrip BlobDrip
		{
			get
			{
				m_BlobDrip = m_BlobDrip ?? GetComponentInChildren<BlobDrip>();
				return m_BlobDrip;
			}
		}

		private TouchArea TouchArea
		{
			get
			{
				m_TouchArea = m_TouchArea ?? GetComponent<TouchArea>();
				return m_TouchArea;
			}
		}

		private Touch Touch { get; set; }

		private Vector2 TouchPosition
		{
			get
			{
				Vector2 pos = Vector2.zero;
				if(Touch != null)
				{
					// ScreenToWorldPoint returns a Vector3, and converting it to Vector2 drops the
					// depth.
					pos = Camera.main.ScreenToWorldPoint(Touch.Position);
				}
				return pos;
			}
		}

		private Vector2 TouchDelta
		{
			get 
			{
				Vector2 delta = Vector2.zero;
				if(Touch != null)
				{
					delta = TouchPosition - (Vector2)Transform.position;
				}
				return delta;
			}
		}

		private float TouchDistance
		{
			get
			{
				float dist = 0.0f;
				if(Touch != null)
				{
					dist = (TouchPosition - (Vector2)Transform.position).magnitude;
				}
				return dist;
			}
		}

		/// <summary>
		/// The fraction of the finger-to-blob gap closed each frame. A finger 0.4 units above the
		/// blob gives a velocity of 0.1 for that frame.
		/// </summary>
		private float TouchResponse
		{
			get
			{
				return 0.25f;
			}
		}

		private float Gravity
		{
			get
			{
				// Subtracted from Velocity once per Update, so the value is in units per frame
				// squared, not per second.
				return 0.0025f;
			}
		}

		/// <summary>
		/// A displacement per frame, added to the position in UpdatePosition. It is kept after
		/// release, which is what throws the blob.
		/// </summary>
		private Vector2 Velocity { get; set; }

		private bool Activated { get; set; }

		private bool RemovedFromBowl { get; set; }

		private bool IsGoingInMouth { get; set; }

		private bool IsAlive { get; set; }

		public void OnTouchDown(TouchArea touchArea, Touch touch)
		{
			Grab(touch);
		}

		/// <summary>
		/// Grabbing on enter as well as on down lets a finger slide onto the blob and pick it up.
		/// </summary>
		public void OnTouchEnter(TouchArea touchArea, Touch touch)
		{
			Grab(touch);
		}

		public void OnTouchExit(TouchArea touchArea, Touch touch)
		{
		}

		public void OnTouchUp(TouchArea touchArea, Touch touch)
		{
			Release(touch);
		}

		public void OnTouchCancelled(TouchArea touchArea, Touch touch)
		{
			Release(touch);
		}

		void Start()
		{
			TouchArea.Camera = Camera.main;
			IsAlive = true;
			Touch = null;
			Velocity = Vector2.zero;
			Activated = false;
			IsGoingInMouth = false;
			// A random spin so blobs do not all look the same.
			RotationParent.eulerAngles = new Vector3(0.0f, 0.0f, Random.Range(0.0f, 360.0f));
		}
			
		void Update() 
		{
			if(!IsAlive)
			{
				return;
			}
			// Gravity is applied before the position step so its change moves the blob in the same
			// frame. The trajectory check runs after the move, so its prediction starts from the
			// new position.
			UpdateBounds();
			UpdateGravity();
			UpdatePosition();
			UpdateMetaball();
			CheckTrajectory();
		}

		void LateUpdate()
		{
			UpdateRotation();
			UpdateScale();
		}

		public void Grab(Touch touch)
		{
			Touch = touch;
			Activated = true;
			// Grabbed fires only while the blob is still in the bowl. A blob caught again in the
			// air just takes the new touch.
			if(Grabbed != null && !RemovedFromBowl)
			{
				Grabbed.Invoke(this);
			}
		}

		public void Release(Touch touch)
		{
			// Any touch other than the one holding the blob is ignored.
			if(Touch != touch)
			{
				return;
			}
			Touch = null;
			if(!RemovedFromBowl)
			{
				// Inside the bowl, gravity is not applied. A release moving upward at 0.04 or more
				// per frame keeps the blob Activated, and it coasts at that speed until it crosses
				// the bowl radius. Slower releases stop being driven and settle.
				if(Velocity.y < 0.04f)
				{
					Activated = false;
				}
			}
			else if(WillEatFood)
			{
				// If the mouth is open already and the blob was released near enough then try to eat it
				// If the mouth is emphasized then the blob needs to be near the head to count
				Vector3 mouthPos = FaceOverlay.MouthSocket.Transform.position;
				float mouthRadius = FaceOverlay.MouthRadius;
				if(!IsMouthOpen)
				{
					// With the mouth closed, the target moves 0.15 up and the radius grows to
					// 0.25. With the mouth open the target is the mouth socket and MouthRadius,
					// 0.12 by default.
					mouthPos += Vector3.up * 0.15f;
					mouthRadius = 0.25f;
				}
				if(Vector2.Distance(Transform.position, mouthPos) < mouthRadius)
				{
					TargetAcquired(this);
					InMouth(this);
					// Deactivate comes last so both delegates see the blob while it is still
					// active.
					Deactivate();
				}
			}
		}

		public void Deactivate()
		{
			// Listeners are told before the object is disabled. Clearing IsAlive makes later
			// Update calls return at once.
			if(Deactivated != null)
			{
				Deactivated(this);
			}
			IsAlive = false;
			gameObject.SetActive(false);
		}

		private void UpdateBounds()
		{
			
			// Leaving 5 units above or below the origin deactivates the blob.
			if(Mathf.Abs(Transform.position.y) > 5.0f)
			{
				Deactivate();
				return;
			}

			// If the blob is still active and has been pulled up far enough then remove it from the
			// bowl and make it an "air" blob
			if(Activated && !RemovedFromBowl 
				&& DistanceFromBowl > BowlController.Radius)
			{
				MovedOutOfBowl();
			}
		}

		private void UpdateGravity()
		{
			if(!IsGrabbed && RemovedFromBowl)
			{
				Velocity -= Vector2.up * Gravity;
			}
		}

		private void UpdatePosition()
		{
			if(!Activated)
			{
				return;
			}

			// Physics velocity is zeroed so the rigidbody does not add its own motion to the
			// hand-driven step.
			Body.velocity = Vector2.zero;

			if(IsGrabbed)
			{
				Velocity = TouchDelta * TouchResponse;
			}
			Vector2 newPosition = (Vector2)Transform.position + Velocity;

			// When the blob is "in the air" we can't simulate using rigidbody2d so move it by hand
			if(RemovedFromBowl)
			{
				// The z value is kept, including the -2.5 shift applied in MovedOutOfBowl.
				Transform.position = new Vector3(newPosition.x, newPosition.y, Transform.position.z);
			}
			else
			{
				Body.MovePosition(newPosition);
			}
		}

		/// <summary>
		/// The metaball keeps a scale of 0.8 near the bowl base and fades to 0 over the last
		/// quarter of a 0.35 horizontal or 0.8 vertical range. The minScale value is reused as that
		/// 75% threshold. For example, xDist 0.3 gives t = (0.3 - 0.2625) / 0.0875, about 0.43, so
		/// the scale is about 0.46. Mathf.Lerp clamps t, so beyond the range the scale is 0.
		/// </summary>
		private void UpdateMetaball() 
		{
			float maxScale = 0.8f;
			float minScale = 0.75f;
			float xDist = Mathf.Abs(Transform.position.x - BowlController.BaseBowlPosition.position.x);
			float yDist = Mathf.Abs(Transform.position.y - BowlController.BaseBowlPosition.position.y);
			float distXWidth = 0.35f;
			float distYHeight = 0.8f;
			float scale = maxScale;
			// Start lerping scale when (dist) > (max dist * 0.75f)
			if(xDist > distXWidth * minScale)
			{
				// The 't' will climb from 0-1 as it goes from 0.75f-1.0f
				float t = (xDist - distXWidth * minScale) / (distXWidth - distXWidth * minScale);
				scale *= Mathf.Lerp(1.0f, 0.0f, t);
			}
			if(yDist > distYHeight * minScale)
			{
				// The 't' will climb from 0-1 as it goes from 0.75f-1.0f
				float t = (yDist - distYHeight * minScale) / (distYHeight - distYHeight * minScale);
				scale *= Mathf.Lerp(1.0f, 0.0f, t);
			}
			MetaballMeshTransform.localScale = Vector3.one * scale;
		}

		/// <summary>
		/// Runs up to 20 future frames forward with the same position and gravity steps as Update.
		/// A mouth hit within 6 steps fires TargetAcquired once and sets IsGoingInMouth. After that
		/// the prediction keeps running even if the mouth closes. A hit at step 0 means the blob is
		/// in the mouth now, so it is eaten. Without a predicted hit, a blob currently over the
		/// face splats.
		/// </summary>
		private void CheckTrajectory()
		{
			if(!IsInAir)
			{
				return;
			}

			Transform mouthSocket = FaceOverlay.MouthSocket.Transform;
			float mouthRadius = FaceOverlay.MouthRadius;
			bool futureFaceFood = false;

			int loop = 20;
			Vector2 position = Transform.position;
			Vector2 velocity = Velocity;
			if(IsMouthOpen || IsGoingInMouth)
			{
				for(int i = 0; i < loop; ++i)
				{
					if(Vector2.Distance(position, mouthSocket.position) < mouthRadius)
					{
						if(i <= 6 && !IsGoingInMouth)
						{
							TargetAcquired(this);
							IsGoingInMouth = true;
						}
						if(i == 0)
						{
							InMouth(this);
							Deactivate();
							return;
						}
						Debug.DrawRay(Transform.position, (Vector3)position - Transform.position, Color.blue);
						futureFaceFood = true;
						break;
					}

					position += velocity;
					velocity -= Vector2.up * Gravity;
				}
			}

			if(!futureFaceFood && FaceOverlay.IsPointOnFace(Transform.position))
			{
				DroppedOnFace(this);
				Deactivate();
			}
		}

		private void MovedOutOfBowl()
		{
			// Kinematic, so the physics engine stops moving it. From here UpdatePosition and
			// UpdateGravity drive it by hand. RemovedFromBowl makes this run and fire PickedUp
			// only once.
			Body.isKinematic = true;
			RemovedFromBowl = true;
			Transform.position -= Vector3.forward * 2.5f;
			if(PickedUp != null)
			{
				PickedUp(this);
			}
		}

		private void UpdateRotation()
		{
			// Have the blog tilt with the direction of travel
			// We don't rely on Velocity for this because we don't want it to swivel while on the bowl
			Vector2 travelDir = Activated ? Velocity : Body.velocity * 0.05f;
			if(travelDir.magnitude > 0.005f)
			{
				float angle = Mathf.Atan2(travelDir.y, travelDir.x) * Mathf.Rad2Deg;
				float deltaAngle = MeshContainer.eulerAngles.z - angle;
				MeshContainer.eulerAngles = new Vector3(0, 0, angle);
				// The container turns to face the travel direction while the renderer turns back
				// by the same delta. This moves the stretch axis without visibly spinning the
				// mesh.
				MeshRenderer.transform.eulerAngles += new Vector3(0, 0, deltaAngle);
			}
		}

		private void UpdateScale()
		{
			// Have the blob stretch with the direction of travel
			Vector2 travelDir = Activated ? Velocity : Body.velocity * 0.05f;
			if(travelDir.magnitude > 0.0f)
			{
				// The size across the travel direction shrinks and the size along it grows by the
				// same amount. A speed of 0.02 gives 0.86 by 1.14. The effect caps at 0.75 by 1.25
				// from a speed of about 0.036.
				float scale = Mathf.Max(1.0f - travelDir.magnitude * 7.0f, 0.75f);
				float perpScale = 1.0f + (1.0f - scale);
				MeshContainer.localScale = new Vector3(perpScale, scale, 1.0f);
			}
		}

		private void UpdateBlobDrips()
		{
			if(!BlobDrip.IsFree)
			{
				BlobDrip.UpdateDrip();
			}
		}
	}
}
