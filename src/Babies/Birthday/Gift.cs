/*
 * A present the player drags with touch, throws, lands on a table and hands to the puppet. Touch
 * callbacks go to Grab and Release, which set or clear the held Touch. Every frame Update runs
 * drag, gravity, movement with table collision, offscreen discard and then the squish spring, in
 * that order, on velocities measured per frame. Give disables touch and flies the gift to the
 * puppet's feet along a SetTrajectory arc; on landing it raises OnUnwrap, starts the box particles
 * and shrinks the box away. Open sets WasOpened, which stops Update, then shows the contents and
 * runs OpenAsync.
 */
using UnityEngine;
using BabyPuppet;
using System.Collections;
using SagoTouch;
using SagoAudio;

using Touch = SagoTouch.Touch;

namespace Babies.Birthday {
	public class Gift : MonoBehaviour, ITouchAreaObserver {
		#region Enums
		public enum GiftTypes {
			Animation,
			Food,
			Balloon
		}
		#endregion
		
		#region Delegates
		public delegate void OnInteract(Gift gift);
		#endregion

		#region Members
		public OnInteract OnPickUp;
		public OnInteract OnLetGo;
		public OnInteract OnDiscard;
		public OnInteract OnOpen;
		public OnInteract OnUnwrap;
		public OnInteract OnFeed;

		private Transform m_Transform;
		private TouchArea m_TouchArea;
		private MeshRenderer m_Renderer;
		private ParticleSystem m_ParticleSystem;
		private Transform m_RendererTransform;
		private AudioSet m_AudioSet;
		#endregion
		
		#region Properties
		public Transform Transform {
			get {
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		public Transform LookTarget {
			get; set;
		}

		public Vector2 Position {
			get {
				return Transform.position;
			}

			set {
				Transform.position = new Vector3(value.x, value.y, Transform.position.z);
			}
		}

		public AudioSet AudioSet {
			get {
				// Searches inactive children too, and activates the found object on every read so
				// that Play works even if the audio started disabled.
				m_AudioSet = m_AudioSet ?? GetComponentInChildren<AudioSet>(true);
				if (m_AudioSet != null) {
					m_AudioSet.gameObject.SetActive(true);
				}
				return m_AudioSet;
			}
		}

		public GiftTypes Type {
			get; private set;
		}

		public Vector2 TableCorner {
			get; set;
		}

		/// <summary>
		/// A touch is held from Grab until Release with that same touch, or until Give clears it.
		/// </summary>
		public bool IsGrabbed {
			get {
				return Touch != null;
			}
		}
		
		/// <summary>
		/// Fraction of the gap between finger and grab point closed each frame: a finger 1 unit
		/// away gives a velocity of 0.2 units per frame.
		/// </summary>
		public float DragResponse {
			get { return 0.2f; }
		}
		
		/// <summary>
		/// Subtracted from Velocity once per frame, not scaled by frame time.
		/// </summary>
		public float Gravity {
			get { return 0.0035f; }
		}
		
		public float OffscreenKillTime {
			get { return 1.0f; }
		}
		
		public virtual Transform GrabTarget {
			get { return Transform; }
		}
		
		public virtual string FaceReaction {
			get { return "OnGrabGift"; }
		}
		
		public virtual string BodyReaction {
			get { return "Reach"; }
		}

		public virtual bool StartUnwrapped {
			get { return false; }
		}

		/// <summary>
		/// Distance from Position down to the gift's bottom edge, so TablePoint is the bottom that
		/// rests on the table.
		/// </summary>
		protected virtual float Height {
			get { return 0; }
		}

		private float TablePoint {
			get { return Position.y - Height; }
		}
		
		protected ParticleSystem ParticleSystem {
			get {
				m_ParticleSystem = m_ParticleSystem ?? GetComponentInChildren<ParticleSystem>();
				return m_ParticleSystem;
			}
		}
		
		protected TouchArea TouchArea {
			get {
				m_TouchArea = m_TouchArea ?? GetComponent<TouchArea>();
				return m_TouchArea;
			}
		}
		
		private Giftbox Giftbox {
			get; set;
		}
		
		/// <summary>
		/// Once wrapped, the box's renderer stands in for the gift, for the visibility check in
		/// UpdateDiscard and for squish scaling.
		/// </summary>
		protected MeshRenderer Renderer {
			get {
				if (Giftbox != null) {
					return Giftbox.Renderer;
				}
				
				m_Renderer = m_Renderer ?? GetComponentInChildren<MeshRenderer>(true);
				return m_Renderer;
			}
		}
		
		protected Transform RendererTransform {
			get {
				// Cached on first read and never refreshed, so it stays on whichever renderer
				// Renderer returned at that time.
				m_RendererTransform = m_RendererTransform ?? Renderer.gameObject.GetComponent<Transform>();
				return m_RendererTransform;
			}
		}
		
		private Touch Touch {
			get; set;
		}

		public Vector2 Velocity {
			get; protected set;
		}
		
		/// <summary>
		/// Kept in the gift's local space so the held point moves with the gift.
		/// </summary>
		private Vector2 LocalGrabPoint {
			get; set;
		}
		
		protected Vector2 GrabPoint {
			get {
				return Transform.TransformPoint(LocalGrabPoint);
			}
		}
		
		private bool WasGrabbed {
			get; set;
		}
		
		private bool IsOpening {
			get; set;
		}
		
		private bool WasOpened {
			get; set;
		}
		
		private float OffscreenTimer {
			get; set;
		}

		#region Squish Properties
		private float Squish {
			get {
				return 1.0f - RendererTransform.localScale.y;
			}

			// Keeps area constant: a value of 0.2 gives y scale 0.8 and x scale 1.25, and a value
			// of -0.25 stretches to y 1.25 and x 0.8.
			set {
				const float minSquish = 0.01f; // since we are dividing by this number, we don't want it to go all the way to zero
				float squish = Mathf.Max(minSquish, 1.0f - value);
				float stretch = 1.0f / squish;
				
				RendererTransform.localScale = new Vector3(stretch, squish, 1.0f);
			}
		}
		
		private float SquishDamping {
			get {
				return 0.85f;
			}
		}
		
		/// <summary>
		/// Kinetic plus spring energy of the squish. AddSquishForce adds nothing once this reaches
		/// SquishEnergyLimit.
		/// </summary>
		private float SquishEnergy {
			get {
				float velocityComponent = 0.5f * SquishVelocity * SquishVelocity;
				float displacementComponent = 0.5f * SquishStiffness * Squish * Squish;

				return velocityComponent + displacementComponent;
			}
		}

		private float SquishEnergyLimit {
			get {
				const float squishExtent = 0.2f;
				// The energy of a resting squish of 0.2: 0.5 * 0.08 * 0.04 = 0.0016.
				return 0.5f * SquishStiffness * squishExtent * squishExtent;
			}
		}

		private float SquishStiffness {
			get {
				return 0.08f;
			}
		}
		
		private float SquishVelocity {
			get; set;
		}

		protected bool ShouldSquish {
			get; set;
		}

		#endregion
		#endregion
		
		#region Methods
		public void OnTouchDown(TouchArea touchArea, Touch touch) {
			Grab(touch);
		}

		/// <summary>
		/// Sliding a finger onto the gift grabs it as a touch-down does. Grab ignores a second
		/// finger while one is held.
		/// </summary>
		public void OnTouchEnter(TouchArea touchArea, Touch touch) {
			Grab(touch);
		}

		/// <summary>
		/// Leaving the area does not release the gift, so dragging goes on until the touch ends.
		/// </summary>
		public void OnTouchExit(TouchArea touchArea, Touch touch) {
		
		}

		public void OnTouchUp(TouchArea touchArea, Touch touch) {
			Release(touch);
		}

		public void OnTouchCancelled(TouchArea touchArea, Touch touch) {
			Release(touch);
		}

		private void Awake() {	
			OffscreenTimer = OffscreenKillTime;
			// The gift looks at itself until a subclass points LookTarget elsewhere.
			LookTarget = Transform;
			ShouldSquish = true;
		}
		
		private void Update() {
			// After Open, physics, discard and squish all stop, and the contents animate on their
			// own.
			if (WasOpened) {
				return;
			}

			UpdateDrag();
			UpdateGravity();
			UpdatePosition();
			UpdateDiscard();
			UpdateSquish();
		}
		
		/// <summary>
		/// A slow gift within 1 unit of the puppet always counts. Past that distance it counts only
		/// if it moves sideways toward the puppet. Example: puppet at x 3, gift at x 0 with
		/// velocity (0.05, 0): both signs are 1, so it returns true. Mathf.Sign gives 1 for zero,
		/// so a gift with no sideways speed counts as moving right.
		/// </summary>
		public virtual bool CheckGiveBounds(Puppet puppet) {
			Transform puppetTransform = puppet.Transform;
			
			const float velocityGiveThreshold = 0.2f;
			// If it's moving too fast to give
			if (Velocity.magnitude >= velocityGiveThreshold) {
				return false;
			}
			
			const float giveDistance = 1.0f;
			// If it's really close to the puppet, always give it
			if (Vector2.Distance(Position, puppetTransform.position) <= giveDistance) {
				return true;
			}
			
			// Allow for some weirdness in the independent axes
			const float downwardThreshold = -0.6f;
			// If it's moving down too fast, return false
			if (Velocity.y <= downwardThreshold) {
				return false;
			}
			
			float sign = Mathf.Sign(puppetTransform.position.x - Position.x);
			if (Mathf.Sign(Velocity.x) == sign) {
				return true;
			}
			
			return false;
		}
		
		public void Wrap(Giftbox giftbox) {
			// Hides the current contents. The box is parented only after this loop, so it stays
			// visible, and z -1 puts it in front.
			foreach (Transform child in Transform) {
				child.gameObject.SetActive(false);
			}
			
			Giftbox = giftbox;
			Giftbox.Transform.parent = Transform;
			Giftbox.Transform.localPosition = new Vector3(0, 0, -1);
			Giftbox.gameObject.SetActive(true);
		}
		
		public void Give(Puppet puppet) {
			TouchArea.enabled = false;
			// Clears the touch directly instead of calling Release, so OnLetGo is not raised and
			// no table hop is applied.
			Touch = null;
			GiveGiftToPuppet(puppet);
		}
		
		/// <summary>
		/// Returns the coroutine so a caller can yield until opening finishes.
		/// </summary>
		public YieldInstruction Open() {
			IsOpening = false;
			WasOpened = true;
			ActivateContents();
			
			return StartCoroutine(OpenAsync());
		}
		
		protected virtual void Grab(Touch touch) {	
			if (!IsGrabbed) {		
				if (AudioSet != null) {
					AudioSet.Play("Pickup");
				}
				
				// Stores the point 0.08 below the finger. Drag then pulls that point up under the
				// finger, so the gift lifts by about 0.08 on pickup.
				LocalGrabPoint = Transform.InverseTransformPoint(WorldPointForTouch(touch));
				
				const float grabOffset = 0.08f;
				
				LocalGrabPoint -= (Vector2.up) * grabOffset;
				
				Touch = touch;
				WasGrabbed = true;
			
				if (OnPickUp != null) {
					OnPickUp(this);
				}
			}
		}
		
		/// <summary>
		/// Only the touch that grabbed the gift can release it. A gift let go to the left of the
		/// corner, with its bottom less than 0.5 below the table top, hops straight up. Example:
		/// 0.2 below gives 0.03 + 0.03 + 0.0035 = 0.0635 per frame. Otherwise it keeps its drag
		/// velocity and is thrown.
		/// </summary>
		protected virtual void Release(Touch touch) {
			if (IsGrabbed && Touch == touch) {
				Touch = null;
				
				float distanceToTable = TableCorner.y - TablePoint;
				float velocity = 0.03f + distanceToTable * 0.15f + Gravity;
				if (Position.x <= TableCorner.x && distanceToTable > 0 && distanceToTable < 0.5f) {
					Velocity = Vector2.up * velocity;
				}
				
				if (OnLetGo != null) {
					OnLetGo(this);
				}
			}
		}
		
		protected virtual void GiveGiftToPuppet(Puppet puppet) {
			// Gifts that start unwrapped do not fly. Subclasses override this to handle them.
			if (!StartUnwrapped) {
				StartCoroutine(MoveAsync(puppet.Transform));
			}
		}
		
		private void UpdateDrag() {
			if (IsGrabbed) {
				Vector2 traction = WorldPointForTouch(Touch) - GrabPoint;
				Velocity = DragResponse * traction;
			}
		}
		
		private void UpdateGravity() {
			// Gravity is suspended while the gift sits opening at the puppet.
			if (!IsGrabbed && !IsOpening) {
				Velocity -= Gravity * Vector2.up;
			}
		}
		
		private void UpdatePosition() {
			// The table counts only when the gift is left of the corner and its bottom is on or
			// above the table top before this frame's move. Otherwise the gift falls to -5. On
			// contact the gift snaps to the surface, squishes in proportion to the speed of impact
			// (a fall of 0.05 per frame gives an impact of 0.15), and stops.
			const float tableNormal = -5.0f; // far away, we do not want TablePoint < tableNormal
			float tablePoint = tableNormal;
			if (Position.x <= TableCorner.x) {
				if (TablePoint >= TableCorner.y) {
					tablePoint = TableCorner.y;
				}
			}
			
			Position += Velocity;
			
			if (!IsGrabbed && !WasOpened && TablePoint < tablePoint) {
				Position = new Vector2(Position.x, tablePoint + Height);
				SquishOnLand(Mathf.Abs(Velocity.y * 3.0f));
				Velocity = Vector2.zero;
			}
		}
		
		private void UpdateDiscard() {
			if (!WasOpened) {
				// Only a gift that has been grabbed at least once, is not held, is not opening and
				// is off camera counts down. Any other state resets the one-second timer.
				bool canDestroy = WasGrabbed && !IsOpening && !Renderer.isVisible;
				if (!IsGrabbed && canDestroy) {
					OffscreenTimer -= Time.deltaTime;
					if (OffscreenTimer <= 0.0f && OnDiscard != null) {
						OnDiscard(this);
					}
				} else {
					OffscreenTimer = OffscreenKillTime;
				}
			}
		}
		
		protected virtual void ActivateContents() {
			Renderer.gameObject.SetActive(true);
			
			// Sends the contents up and to the left at 0.02–0.07 across and 0.1–0.15 up per frame.
			Velocity = new Vector2(-Random.Range(0.2f, 0.7f), Random.Range(1.0f, 1.5f) );
			Velocity *= 0.1f;
		}
		
		private IEnumerator MoveAsync(Transform puppet) {
			// Update moves the gift along the arc while this waits out the estimated frame count;
			// gravity applies because IsOpening is still false.
			int framesUntilTarget = SetTrajectory(puppet.position - Vector3.up * 0.1f); // Our target is the puppet's feet, the origin of the puppet
			while (framesUntilTarget > 0) {
				framesUntilTarget--;
				yield return null;
			}
			
			SquishOnLand(Mathf.Abs(Velocity.y * 3.0f));
			
			// Freezes gravity and discard while the box is opened. Giftbox must have been set by
			// Wrap for the particle call below.
			IsOpening = true;
			Velocity = Vector2.zero;
			
			if (!StartUnwrapped && AudioSet != null) {
				AudioSet.Play("Land");
			}
			
			if (OnUnwrap != null) {
				OnUnwrap(this);
			}
			
			const float particleDelay = 0.5f;
			Giftbox.StartParticles(particleDelay);
			
			StartCoroutine(ScaleDownAndKillAsync());
		}
		
		/// <summary>
		/// Turns off squish first so it cannot overwrite the scale. It then scales the renderer
		/// from 1 to 0 over half a second; Lerp clamps, so the final frame reaches 0. Clearing
		/// Giftbox makes Renderer return the contents again.
		/// </summary>
		private IEnumerator ScaleDownAndKillAsync() {
			const float scaleDelay = 0.5f;
			yield return new WaitForSeconds(scaleDelay);
			
			ShouldSquish = false;
			
			const float scaleTime = 0.5f;
			float timer = 0.0f;
			
			while (timer < scaleTime) {
				timer += Time.deltaTime;
				RendererTransform.localScale = Vector3.one * Mathf.Lerp(1.0f, 0.0f, timer / scaleTime);
				yield return null;
			}
			
			Giftbox = null;
		}
		
		/// <summary>
		/// The base version destroys the gift at once; subclasses can override it.
		/// </summary>
		protected virtual IEnumerator OpenAsync() {
			Destroy(gameObject);
			yield break;
		}
		
		/// <summary>
		/// Ballistic arc whose peak is 0.7 above the higher of start and target. Rise frames are
		/// vy/g and fall frames are sqrt(2d/g). Example: start and target at y 0 give vy =
		/// sqrt(2*0.0035*0.7) = 0.07 and 20 frames up plus 20 down. A dx of 2 then gives vx 0.05,
		/// and the method returns the total truncated to 40 frames.
		/// </summary>
		protected virtual int SetTrajectory(Vector2 target) {
			Vector2 velocity = Velocity;
			
			const float peakHangTime = 0.7f;
			float peakHeight;
			
			if (Position.y <= target.y) {
				peakHeight = target.y + peakHangTime;
			} else {
				peakHeight = Position.y + peakHangTime;
			}
			
			velocity.y = Mathf.Sqrt(2.0f * Mathf.Abs(Gravity) * ((peakHeight) - Position.y));
			
			float timeToTarget = velocity.y / Mathf.Abs(Gravity);
			
			float displacement = peakHeight - target.y;
			float fallTimeSquared = 2.0f * displacement / Mathf.Abs(Gravity);
			timeToTarget += Mathf.Sqrt(fallTimeSquared);
			
			float dx = target.x - Position.x;
			velocity.x = dx / timeToTarget;
			
			Velocity = velocity;
			return (int)timeToTarget;
		}
		
		private void AddSquishForce(float amount) {
			if (SquishEnergy < SquishEnergyLimit) {
				const float squishForce = 0.2f * 0.6f;
				// The clamp keeps any one kick within ±0.12 of squish velocity.
				amount = Mathf.Clamp(amount, -1.0f, 1.0f);
				
				SquishVelocity += amount * squishForce;
			}
		}
		
		protected void SquishOnGrab() {
			AddSquishForce(0.6f);
		}
		
		protected void SquishOnLand(float impact) {
			const float impactMax = 0.2f;
			// An impact of 0.2 or more gives the full force.
			float normalizedImpact = Mathf.Clamp01(impact / impactMax);
			
			AddSquishForce(normalizedImpact);
		}
		
		private void UpdateSquish() {
			if (!ShouldSquish) {
				return;
			}
			
			ApplySquishForces();
			ApplySquishVelocity();
		}
		
		/// <summary>
		/// Damped spring: squish is pulled back toward zero by 0.08 times its size, then the
		/// velocity keeps 85% each frame.
		/// </summary>
		private void ApplySquishForces() {
			SquishVelocity -= SquishStiffness * Squish;
			SquishVelocity *= SquishDamping;
		}
		
		private void ApplySquishVelocity() {
			Squish += SquishVelocity;
		}
		
		protected Vector2 WorldPointForTouch(Touch touch) {
			// Projects through the touch area's camera; callers use only x and y.
			return TouchArea.Camera.ScreenToWorldPoint(touch.Position);
		}
		#endregion
	}
}
