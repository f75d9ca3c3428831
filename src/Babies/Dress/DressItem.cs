/*
 * A draggable dress-up piece that moves between a stash, free flight on screen and a socket on the
 * baby. Touches on its child TouchArea call Grab and Release. Each Update runs a scale spring and
 * eases rotation back to upright. When attached, Update pins the item to its socket; otherwise it
 * steers the item toward the finger, applies gravity and velocity, and sends it back to its stash
 * once it leaves the camera view. A parent IDressItemObserver is told of each grab, drag, release
 * and discard, and the stash calls OnReveal and OnStash as items enter and leave it.
 */
using MelvoRo;
using SagoTouch;
using TalveLio;
using UnityEngine;
using Babies.Dress;
using BabyPuppet;

namespace Babies.Dress
{
    public class DressItem : MonoBehaviour, SagoTouch.ITouchAreaObserver, IDepthGroupElement
    {
        // Motion
        [SerializeField] [Header("Motion")] [Range(0f, 1f)] public float DragResponse = 0.2f;
        /// <summary>
        /// Subtracted from vertical velocity once per frame while gravity is on, in world units per
        /// frame with no frame-time scaling.
        /// </summary>
        [SerializeField] [Range(0f, 0.01f)] public float Gravity = 0.003f;

        // Scale
        [SerializeField] [Header("Scale")] [Range(0, 0.5f)] public float ScaleStrength = 0.15f;
        /// <summary>
        /// Fraction of scale velocity removed each frame in UpdateScale; ScaleStrength above is
        /// both the spring stiffness and the size of each bounce kick.
        /// </summary>
        [SerializeField] [Range(0, 0.5f)] public float ScaleDamping = 0.25f;

        // Sockets
        [SerializeField] [Header("Sockets")] [EnumMask(typeof(DressItemSocketKey))] public int SocketKeys;
        /// <summary>
        /// When set, attaching gives a spring bounce; otherwise the item snaps straight to scale 1.
        /// </summary>
        [SerializeField] public bool BounceOnAttach;

        // Internal
        Rect m_CameraRect;
        MeshAnimator m_MeshAnimator;
        IDressItemObserver m_Observer;
        TouchArea m_TouchArea;
        Transform m_Transform;

        public Babies.Dress.DressItemSocketKey[] AllSocketKeys {
            get {
                // SocketKeys holds several DressItemSocketKey flags as one inspector bitmask; this
                // returns them as an array of the set flags.
                return EnumUtils.UnpackFlags<Babies.Dress.DressItemSocketKey>(SocketKeys);
            }
        }

        public Babies.Dress.DressItemStash Stash {
            get; protected set;
        }

        public BabyPuppet.MoodKey Appeal {
            get; set;
        }

        public UnityEngine.Bounds Bounds {
            get {
                return TouchArea.Bounds;
            }
        }

        public UnityEngine.Camera Camera {
            get {
                return TouchArea.Camera;
            }
        }

        public UnityEngine.Rect CameraRect {
            get {
                // Computed from the viewport corners on first use and then cached; a zero size
                // means not yet computed, so later camera moves or resizes are not picked up.
                if (m_CameraRect.size == Vector2.zero) {
                    Vector2 min = Camera.ViewportToWorldPoint(Vector2.zero);
                    Vector2 max = Camera.ViewportToWorldPoint(Vector2.one);

                    m_CameraRect = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
                }

                return m_CameraRect;
            }
        }

        public TalveLio.DepthGroup DepthGroup {
            get; set;
        }

        public bool IsAttached {
            get {
                // Socket is set in AttachToSocket and cleared in RemoveFromSocket, so this decides
                // which branch Update takes.
                return Socket != null;
            }
        }

        public bool IsGrabbed {
            get {
                // Touch is only set by Grab and cleared by Release with the same touch.
                return Touch != null;
            }
        }

        public int Layer {
            get {
                return gameObject.layer;
            }
            set {
                gameObject.layer = value;

                // Iterating a Transform visits direct children only, so grandchildren keep their
                // old layer.
                foreach (Transform child in Transform) {
                    child.gameObject.layer = value;
                }
            }
        }

        public MelvoRo.MeshAnimator MeshAnimator {
            get {
                if (!m_MeshAnimator) {
                    m_MeshAnimator = GetComponent<MeshAnimator>();
                }

                return m_MeshAnimator;
            }
        }

        public Vector2 Position {
            get {
                return Transform.position;
            }
            set {
                // Only x and y change; the existing z is kept so depth ordering is untouched.
                Transform.position = (Vector3)value + Transform.position.z * Vector3.forward;
            }
        }

        public UnityEngine.Rect Rect {
            get {
                Bounds bounds = Bounds;

                // The touch area's bounds flattened to x and y, used for the on-screen overlap
                // test.
                return Rect.MinMaxRect(bounds.min.x, bounds.min.y, bounds.max.x, bounds.max.y);
            }
        }

        public float Scale {
            get {
                // Scale is uniform, so the x component stands for all three.
                return Transform.localScale.x;
            }
            set {
                Transform.localScale = value * Vector3.one;
            }
        }

        protected Vector2 GrabOffset {
            get; set;
        }

        protected bool IsGravityEnabled {
            get; set;
        }

        protected IDressItemObserver Observer {
            get {
                if (m_Observer == null) {
                    // GetComponentInParent also checks this object and then walks up, so the first
                    // observer found up the hierarchy receives the events.
                    m_Observer = GetComponentInParent<IDressItemObserver>();
                }

                return m_Observer;
            }
        }

        protected float ScaleTarget {
            get; set;
        }

        protected float ScaleVelocity {
            get; set;
        }

        protected DressItemSocket Socket {
            get; set;
        }

        protected Vector3 StashedPosition {
            get; set;
        }

        protected float StashedScale {
            get; set;
        }

        protected SagoTouch.Touch Touch {
            get; set;
        }

        public SagoTouch.TouchArea TouchArea {
            get {
                if (!m_TouchArea) {
                    m_TouchArea = GetComponentInChildren<TouchArea>();
                }

                return m_TouchArea;
            }
        }

        public UnityEngine.Transform Transform {
            get {
                if (!m_Transform) {
                    m_Transform = GetComponent<Transform>();
                }

                return m_Transform;
            }
        }

        public Vector2 Velocity {
            get; set;
        }

        public virtual void AttachToSocket(DressItemSocket socket)
        {
            // Leaves its depth group so sorting no longer manages an item now parented under a
            // socket.
            if (DepthGroup) {
                DepthGroup.RemoveElement(this);
            }

            if (MeshAnimator) {
                MeshAnimator.Play();
            }

            IsGravityEnabled = false;
            // Attached items move to the Default layer; RemoveFromSocket puts them back on UI.
            Layer = LayerMask.NameToLayer("Default");
            Socket = socket;
            // The socket keeps a back-reference so RemoveFromSocket can clear it.
            Socket.Item = this;
            // Parenting under the container makes the item follow the socket, and zeroing local
            // position and rotation seats it exactly on the container.
            Transform.parent = Socket.ItemContainer;
            Transform.localPosition = Vector3.zero;
            Transform.localRotation = Quaternion.identity;

            if (BounceOnAttach) {
                TriggerBounce();
            } else {
                ScaleVelocity = 0f;
                Scale = 1f;
            }

            // Sets world x and y to the socket's own transform, which can differ from the
            // container's position, and Update repeats this every frame while attached.
            ApplySocket();
        }

        public virtual void RemoveFromSocket()
        {
            if (MeshAnimator) {
                MeshAnimator.Stop();
            }

            // Only clears the back-reference if the socket still points at this item, so a socket
            // that now holds a different item keeps it.
            if (Socket.Item == this) {
                Socket.Item = null;
            }

            Layer = LayerMask.NameToLayer("UI");
            // With Socket cleared, IsAttached turns false and Update resumes free motion on the
            // next frame.
            Socket = null;
        }

        public virtual void OnReveal(DressItemStash stash)
        {
            Stash = stash;
            // Random.Range with int bounds excludes the upper bound, so Appeal is one of MoodKey
            // values 0 through MoodCount - 1.
            Appeal = (MoodKey)UnityEngine.Random.Range(0, Puppet.MoodCount);
            // Starts at zero size with the target set to the size recorded in Awake, so
            // UpdateScale springs the item up as it appears.
            Scale = 0f;
            ScaleVelocity = 0f;
            ScaleTarget = StashedScale;
        }

        public virtual void OnStash()
        {
            if (DepthGroup) {
                DepthGroup.RemoveElement(this);
            }

            IsGravityEnabled = false;
            // Returns to the world position recorded in Awake and drops any motion, ready for the
            // next reveal.
            Transform.position = StashedPosition;
            Transform.localRotation = Quaternion.identity;
            Velocity = Vector2.zero;
        }

        protected virtual void Awake()
        {
            // Records the scene-placed position and scale as the item's home, used by OnStash and
            // OnReveal.
            StashedPosition = Transform.position;
            StashedScale = Scale;
        }

        // ITouchAreaObserver

        public void OnTouchDown(SagoTouch.TouchArea touchArea, SagoTouch.Touch touch)
        {
            // Both touch down and a finger sliding onto the item pick it up.
            Grab(touch);
        }

        public void OnTouchEnter(SagoTouch.TouchArea touchArea, SagoTouch.Touch touch)
        {
            Grab(touch);
        }

        public void OnTouchExit(SagoTouch.TouchArea touchArea, SagoTouch.Touch touch)
        {
        }

        public void OnTouchCancelled(SagoTouch.TouchArea touchArea, SagoTouch.Touch touch)
        {
            // Cancel and lift both end the grab through Release, which ignores touches other than
            // the grabbing one.
            Release(touch);
        }

        public void OnTouchUp(SagoTouch.TouchArea touchArea, SagoTouch.Touch touch)
        {
            Release(touch);
        }

        protected void ApplyGravity()
        {
            if (IsGravityEnabled) {
                // Falls faster each frame: from rest, ten frames at 0.003 give a velocity of -0.03
                // units per frame.
                Velocity -= Gravity * Vector2.up;
            }
        }

        protected void ApplySocket()
        {
            Position = Socket.Position;
        }

        protected void ApplyVelocity()
        {
            Position = Position + Velocity;
        }

        protected bool CameraRectCheck {
            get {
                // Any overlap counts as on screen, so an item is discarded only once its bounds
                // are fully outside the view.
                return CameraRect.Overlaps(Rect);
            }
        }

        protected virtual void Grab(SagoTouch.Touch touch)
        {
            // Ignores further touches while one touch already holds the item.
            if (!IsGrabbed) {
                Observer.OnGrabItem(this);

                // Grabbing an attached item pulls it off its socket, after the observer has been
                // told.
                if (IsAttached) {
                    RemoveFromSocket();
                }

                // Grabbing always grows the item to full size, whatever size it was revealed at.
                ScaleTarget = 1f;

                // The kick pushes the scale spring inward, so the item dips and then recovers,
                // giving a pickup pop.
                TriggerBounce();

                // Keeps the point under the finger fixed on the item instead of jumping its centre
                // to the touch.
                GrabOffset = WorldPointForTouch(touch) - Position;
                Touch = touch;
            }
        }

        protected virtual void Release(SagoTouch.Touch touch)
        {
            if (IsGrabbed && Touch == touch) {
                Touch = null;
                // Gravity turns on at release so the item falls with the last drag velocity and
                // can drop off screen.
                IsGravityEnabled = true;

                Observer.OnReleaseItem(this);
            }
        }

        protected void TriggerBounce()
        {
            ScaleVelocity -= ScaleStrength;
        }

        protected void UpdateDiscard()
        {
            if (!IsGrabbed && !CameraRectCheck) {
                // The stash reparents and resets the item before the observer hears of the
                // discard.
                Stash.StashItem(this);
                Observer.OnDiscardItem(this);
            }
        }

        protected void UpdateDrag()
        {
            if (IsGrabbed) {
                // Distance from the item to where the grab point should be; Velocity is replaced
                // with a fraction of it each frame, so with DragResponse 0.2 an item 1 unit behind
                // moves 0.2 units this frame.
                Vector2 delta = WorldPointForTouch(Touch) - Position - GrabOffset;

                Velocity = DragResponse * delta;

                // Gravity and ApplyVelocity still run after this in the same Update, so any
                // enabled gravity slightly lowers the held item each frame.
                Observer.OnDragItem(this);
            }
        }

        protected void UpdateRotation()
        {
            // Closes the DragResponse fraction of the remaining angle each frame, so a tilted item
            // settles upright.
            Transform.localRotation = Quaternion.Lerp(Transform.localRotation, Quaternion.identity, DragResponse);
        }

        protected void UpdateScale()
        {
            // Damped spring toward ScaleTarget: from scale 0 to a target of 1, with strength 0.15
            // and damping 0.25, velocity becomes 0.15 and then 0.1125, so scale reaches 0.1125
            // after one frame.
            ScaleVelocity += ScaleStrength * (ScaleTarget - Scale);
            ScaleVelocity *= Mathf.Clamp01(1f - ScaleDamping);

            Scale += ScaleVelocity;
        }

        protected Vector2 WorldPointForTouch(SagoTouch.Touch touch)
        {
            // The resulting z is dropped by the Vector2 conversion.
            return TouchArea.Camera.ScreenToWorldPoint(touch.Position);
        }

        protected virtual void Update()
        {
            // Scale and rotation are updated in every state; the remaining steps depend on whether
            // the item sits in a socket.
            UpdateScale();
            UpdateRotation();

            if (IsAttached) {
                ApplySocket();
            } else {
                UpdateDrag();
                ApplyGravity();
                ApplyVelocity();
                UpdateDiscard();
            }
        }


    }
}
