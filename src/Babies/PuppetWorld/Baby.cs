using UnityEngine;
using SagoTouch;
using BabyPuppet;
using Touch = SagoTouch.Touch;

namespace Babies.PuppetWorld
{
	/// <summary>
	/// Draggable puppet moved by its own velocity step rather than by Unity physics; the world
	/// controller drives it through ApplyUpdate.
	/// </summary>
	public class Baby : MonoBehaviour, ITouchAreaObserver
	{
		public bool IsAttached { get { return Socket != null; } }
		public bool IsGrabbed { get { return Touch != null; } }
		public Vector2 Position
		{
			get { return Transform.localPosition; }
			// Only x and y are set; the current local z is kept.
			set { Transform.localPosition = (Vector3)value + Transform.localPosition.z * Vector3.forward; }
		}
		public Transform Transform { get { m_Transform = m_Transform ??										GetComponent<Transform>();									return m_Transform; } }
		public Vector2 Velocity { get; set; }
		
		#region MonoProperties
		
		[Header("Motion")]
		[Range(0f, 1f)] [SerializeField] public float DragResponse;
		[Range(0f, 1f)] [SerializeField] public float Friction;
		[Range(0f, 1f)] [SerializeField] public float Gravity;
		
		[Header("Head Stencil")]
		[Range(0, 7)] [SerializeField] public int StencilRefBit;
		
		private BabyBehaviourController m_BehaviourController;
		private Puppet m_Puppet;
		private TouchArea m_TouchArea;
		private Transform m_Transform;
		private PuppetWorldController m_WorldController;
		
		#endregion
		#region CustomProperties
		
		private BabyBehaviourController BehaviourController { get { m_BehaviourController = m_BehaviourController ??			GetComponent<BabyBehaviourController>();															return m_BehaviourController; } }
		private Camera Camera { get { return TouchArea.Camera; } }
		private float Depth { get { return Transform.position.z; } set { Transform.position = (Vector3)(Vector2)Transform.position + value * Vector3.forward; } }
		private float Floor { get; set; }
		private bool IsAboveFloor { get { return Position.y > Floor; } }
		private Vector2 GrabOffset { get; set; }
		private Puppet Puppet { get { m_Puppet = m_Puppet ??													GetComponentInChildren<Puppet>();													return m_Puppet; } }
		private BabySocket Socket { get; set; }
		private float StartDepth { get; set; }
		private Touch Touch { get; set; }
		private TouchArea TouchArea { get { m_TouchArea = m_TouchArea ??										GetComponent<TouchArea>();									return m_TouchArea; } }
		private PuppetWorldController WorldController { get { m_WorldController = m_WorldController ??								GetComponentInParent<PuppetWorldController>();										return m_WorldController; } }

		#endregion
		#region Lifecycle

		private void Start ()
		{
			// The starting height becomes the floor, so the baby must begin standing on it.
			Floor = Position.y;
			StartDepth = Depth;
			
			ApplyStencilRefBit();
		}

		#endregion
		#region ITouchAreaObserver

		public void OnTouchCancelled (TouchArea touchArea, Touch touch)
		{
			Release(touch);
		}

		public void OnTouchDown (TouchArea touchArea, Touch touch)
		{
			Grab(touch);
		}
		
		public void OnTouchEnter(TouchArea touchArea, Touch touch)
		{
		}
		
		public void OnTouchExit (TouchArea touchArea, Touch touch)
		{
		}
		
		public void OnTouchUp (TouchArea touchArea, Touch touch)
		{
			Release(touch);
		}

		private void Grab (Touch touch)
		{
			if (!IsGrabbed)
			{
				RemoveFromSocket();
				
				// Holding the offset stops the baby from jumping to put its origin under the
				// finger.
				GrabOffset = Position - TouchPosition(touch);
				
				Touch = touch;
				
				BehaviourController.OnGrab();
				WorldController.OnGrabBaby(this);
			}
		}
		
		private void UpdateDrag ()
		{
			if (IsGrabbed)
			{
				Vector2 delta = TouchPosition(Touch) - Position + GrabOffset;

				// Detect floor
				if (!IsAboveFloor)
				{
					// At or below the floor a drag can only lift the baby, never push it down.
					delta.y = Mathf.Max(0f, delta.y);
				}

				Velocity = DragResponse * delta;
			} 
		}

		private void Release (Touch touch)
		{
			// Only the touch that grabbed can release, so a second finger lifting changes nothing.
			if (Touch == touch)
			{
				Touch = null;
				WorldController.OnReleaseBaby(this);
			}
		}

		private Vector2 TouchPosition (Touch touch)
		{
			return (Vector2)Transform.parent.InverseTransformPoint(Camera.ScreenToWorldPoint(touch.Position));
		}
		#endregion
		#region Socket

		public void AttachToSocket (BabySocket socket)
		{
			Velocity = Vector2.zero;
			Transform.position = socket.Transform.position;

			Socket = socket;
			Socket.OnAttachBaby(this);
			BehaviourController.OnAttach();
		}
		
		public void RemoveFromSocket ()
		{
			if (IsAttached)
			{
				Depth = StartDepth;
				Socket.OnRemoveBaby(this);
				Socket = null;
			}
		}

		#endregion
		#region Physics

		/// <summary>
		/// Order matters: drag and gravity set velocity, then it moves, then the floor clamps the
		/// result, and the ragdoll reacts to the final velocity.
		/// </summary>
		public void ApplyUpdate ()
		{
			UpdateDrag();
			ApplyGravity();
			ApplyVelocity();
			ApplyFloor();
			UpdateRagdoll();
		}

		private void ApplyGravity ()
		{
			if (!IsAttached &&
			    !IsGrabbed && 
			    IsAboveFloor)
			{
				// Gravity is a change in velocity per update, not per second, so its effect
				// depends on the update rate.
				Velocity = Velocity - Gravity * Vector2.up;
			}
		}

		private void ApplyFloor ()
		{
			if (IsAboveFloor)
			{
				return;
			}

			// Adjust Position and Velocity to compensate for Floor collision
			float dy = Position.y - Floor;
			// dy is zero or negative here; landing counts only when the velocity was heading down
			// faster than the gap.
			bool wasFallingTowardFloor = Velocity.y < dy;
			Vector2 impact = Velocity;
			
			// Apply floor offset
			Vector2 position = Position - dy * Vector2.up;
			Vector2 velocity = Velocity;

			if (!IsGrabbed)
			{
				velocity.x = velocity.x * Mathf.Clamp01(1f - Friction);
				velocity.y = Mathf.Max(0f, velocity.y);
			}
			
			Position = position;
			Velocity = velocity;

			if (wasFallingTowardFloor)
			{
				OnLand(impact);
			}
		}

		private void OnLand (Vector2 impact)
		{
			// Apply spin
			float threshold = 0.25f;
			// Spin grows with the downward impact and is full at 0.25 or more; a fall of 0.1 gives
			// 40%.
			float percent = Mathf.Clamp01(Mathf.Abs(impact.y) / threshold);
			float spin = 0.11f;
			
			Puppet.Torso.RadialVelocity = Puppet.Torso.RadialVelocity - percent * spin;

			// Update face
			BehaviourController.OnLand();
		}
		
		private void ApplyVelocity ()
		{
			Position = Position + Velocity;
		}

		private void UpdateRagdoll ()
		{	
			// The baby should reach the new position as the player is moving the baby around. The ragdoll puppets
			// are a level of abstraction away from the baby; they're a representation of the baby's state.
			
			Vector2 motion = Velocity;
			float strength = 2f * Puppet.PullController.Strength;
			float distanceLimit = Puppet.PullController.DistanceLimit;

			foreach (BodyPart part in Puppet.BodyParts)
			{
				// Since we just applied the Velocity to the Baby's object on screen, we need to know when to begin
				// yanking the original ragdoll backwards.
				Vector2 target = part.EndPoint - motion;
				Vector2 delta = target - part.RestingEndPoint;

				if (delta.magnitude > distanceLimit)
				{
					// Past the distance limit the target moves forward along the motion by the
					// excess, so the parts are not dragged further behind.
					target = target + (motion.normalized * (delta.magnitude - distanceLimit));
				}
				
				if (part is Torso)
				{
					// Pull TOWARD the target position
					Puppet.PullTorsoController.PullTowardPoint(target, strength);
				}
				else if (part is Leg)
				{
					// Pull TOWARD the target position with half the strength
					Puppet.PullBodyPartController.PullPartTowardPoint(part, target, strength * 0.5f);
				}
				else
				{
					// Pull TOWARD the target position
					Puppet.PullBodyPartController.PullPartTowardPoint(part, target, strength);
				}
			}
		}

		#endregion

		private void ApplyStencilRefBit ()
		{
			// Ref bits should be defined as powers of 2:
			// 2^0 = 1
			// 2^1 = 2
			// 2^2 = 4
			// 2^3 = 8
			// 2^4 = 16
			// 2^5 = 32
			// 2^6 = 64
			// 2^7 = 128
			// and so on
			
			int refBit = (int)Mathf.Pow(2f, StencilRefBit);	// Changing it into the real format that ref bits need to be in
			BodyPart headPart = Puppet.BodyPartsByKey[BodyPartKey.Head];
			Renderer headRenderer = headPart.GetComponentInChildren<Renderer>();
			
			// Get our object's material and apply the settings...
			Material headMaterial = headRenderer.material;
			headMaterial.SetInt("_Ref", refBit);
			headMaterial.SetInt("_WriteMask", refBit);
			
			// Now get all renderers of the same head object and apply the same settings (but change their ReadMask so they're all rendered)
			Renderer[] faceRenderers = Puppet.Face.GetComponentsInChildren<Renderer>();
			
			foreach (Renderer renderer in faceRenderers)
			{
				ApplyStencilValue(renderer, refBit);
			}
		}
		
		private void ApplyStencilValue (Renderer renderer, int value)
		{
			Material sharedMaterial = renderer.sharedMaterial;
			
			// The shared material is checked first so renderers without stencil properties do not
			// get a copied material.
			if (sharedMaterial.HasProperty("_Ref") && 
			    sharedMaterial.HasProperty("_ReadMask"))
			{
				Material material = renderer.material;
				material.SetInt("_Ref", value);
				material.SetInt("_ReadMask", value);
			}
		}
	}
}
