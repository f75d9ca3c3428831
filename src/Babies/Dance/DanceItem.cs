/*
 * Makes a draggable toy item that a single touch picks up. Each frame, Update works in a fixed
 * order: drag, shake detection, gravity, movement, floor collision and discard. Velocity is a
 * displacement per frame and is added straight to the position. Grabs, shakes and hard landings
 * all go through Trigger. Trigger bumps TriggerCount and notifies an IDanceItemObserver found on
 * this object or its parents. The same events kick a squish on the child content, and EmitBubbles
 * spreads bubbles round-robin over the child emitters.
 */
using UnityEngine;
using System.Collections.Generic;

using SagoTouch;
using TalveLio;

namespace Babies.Dance
{
public class DanceItem : MonoBehaviour, ITouchAreaObserver, IDepthGroupElement
{
    #region Fields
    
    /// <summary>
    /// A zero size marks the rect as not yet computed; see CameraRect.
    /// </summary>
    private Rect m_CameraRect;
    private DanceItemContent m_Content;
    private List<DanceBubbleEmitter> m_Emitters;
    private DanceItemInstrument m_Instrument;
    private IDanceItemObserver m_Observer;
    private TouchArea m_TouchArea;
    private Transform m_Transform;
    
    #endregion
    
    #region Public Properties

    [SerializeField] public DanceBubbleController BubbleController;
    
    public Bounds Bounds {
        get { return TouchArea.Bounds; }
    }
    
    public Camera Camera {
        get { return TouchArea.Camera; }
    }
    
    public DepthGroup DepthGroup { get; set; }
    
    public bool IsGrabbed {
        get { return Touch != null; }
    }
    
    public Vector2 Position {
        get { return (Vector2)Transform.position; }
        // Only x and y change; the current z depth is kept.
        set { Transform.position = (Vector3)value + Transform.position.z * Vector3.forward; }
    }
    
    public DanceItemStash Stash {
        // Looked up again on every access, not cached.
        get { return GetComponentInParent<DanceItemStash>(); }
    }
    
    public TouchArea TouchArea {
        get {
            if(!m_TouchArea)
                m_TouchArea = GetComponent<TouchArea>();
            return m_TouchArea;
        }
    }
    
    public Transform Transform {
        get {
            if(!m_Transform)
                m_Transform = GetComponent<Transform>();
            return m_Transform;
        }
    }
    
    public int TriggerCount { get; protected set; }
    
    public Vector2 Velocity { get; set; }
    
    #endregion
    
    #region Public Methods
    
    /// <summary>
    /// Emitter i of a call is (offset + i) mod count, and the offset moves on by one per call. With
    /// 3 emitters and n = 2, the first call uses 0 and 1 and the next uses 1 and 2. Needs at least
    /// one emitter child because of the modulo.
    /// </summary>
    public void EmitBubbles(int n)
    {
        for(int i = 0; i < n; i++) {
            int emitterIndex = (EmitterIndexOffset + i) % Emitters.Count;
            EmitBubble(Emitters[emitterIndex]);
        }
        EmitterIndexOffset = (EmitterIndexOffset + 1) % Emitters.Count;
    }
    
    public void OnReveal()
    {
        // Restarts the trigger count each time the stash shows this item.
        TriggerCount = 0;
    }
    
    public int PlayNotes()
    {
        // Returns how many sounds the instrument started, or 0 without an instrument component.
        return Instrument ? Instrument.Step() : 0;
    }
    
    #endregion
    
    #region Protected Properties
    
    protected Rect CameraRect {
        get {
            // Computed on first use from the camera's viewport corners and then reused, so later
            // camera movement is not reflected.
            if(m_CameraRect.size == Vector2.zero) {
                m_CameraRect.min = Camera.ViewportToWorldPoint(Vector2.zero);
                m_CameraRect.max = Camera.ViewportToWorldPoint(Vector2.one);
            }
            return m_CameraRect;
        }
    }
    
    protected DanceItemContent Content {
        get {
            m_Content = m_Content ?? GetComponentInChildren<DanceItemContent>();
            return m_Content;
        }
    }
    
    protected List<DanceBubbleEmitter> Emitters {
        get {
            // Collected once, on first access.
            m_Emitters = m_Emitters ?? new List<DanceBubbleEmitter>(GetComponentsInChildren<DanceBubbleEmitter>());
            return m_Emitters;
        }
    }
    
    protected int EmitterIndexOffset { get; set; }
    
    protected DanceItemInstrument Instrument {
        get {
            m_Instrument = m_Instrument ?? GetComponent<DanceItemInstrument>();
            return m_Instrument;
        }
    }
    
    protected bool IsAboveFloor {
        // The comparison is strict, so an item resting exactly on the floor counts as not above
        // it. That stops gravity from acting on it.
        get { return Position.y > Floor; }
    }
    
    protected bool IsMoving {
        get { return Velocity.sqrMagnitude > 0.0001f; }
    }
    
    protected bool IsShakeReady { get; set; }
    
    /// <summary>
    /// True when any part of the touch area's x/y bounds overlaps the camera rect.
    /// </summary>
    protected bool IsVisible {
        get {
            Rect bounds = new Rect();
            bounds.min = (Vector2)Bounds.min;
            bounds.max = (Vector2)Bounds.max;
            return CameraRect.Overlaps(bounds);
        }
    }
    
    protected float Floor { get; set; }
    
    protected Vector2 GrabPoint { 
        // Converts the stored local grab point back to world space, so it follows the item as it
        // moves.
        get { return (Vector2)Transform.TransformPoint(LocalGrabPoint); }
    }
    
    protected Vector2 LocalGrabPoint { get; set; }
    
    protected IDanceItemObserver Observer {
        get {
            // The search repeats until an observer is found.
            if(m_Observer == null) {
                m_Observer = GetComponentInParent<IDanceItemObserver>();
            }
            return m_Observer;
        }
    }
    
    protected Vector2 ShakeDirection { get; set; }
    
    protected Touch Touch { get; set; }
    
    #endregion
    
    #region Protected Methods
    
    protected virtual void Awake()
    {
        // The floor height is the y position the item has when it wakes.
        Floor = Position.y;
    }
    
    protected virtual void Update()
    {
        // Drag sets the velocity before the shake test reads it. Gravity and movement run before
        // the floor clamp, so sinking is corrected in the same frame. Discard sees the position
        // only after it has settled.
        UpdateDrag();
        DetectShake();
        ApplyGravity();
        ApplyVelocity();
        ApplyFloor();
        UpdateDiscard();
    }
    
    #endregion
    
    #region ITouchAreaObserver Methods
    
    public void OnTouchDown(TouchArea touchArea, Touch touch) { Grab(touch); }
    /// <summary>
    /// Sliding a finger onto the item grabs it as well. Leaving the area does nothing, so the item
    /// stays held until the touch ends or is cancelled.
    /// </summary>
    public void OnTouchEnter(TouchArea touchArea, Touch touch) { Grab(touch); }
    public void OnTouchExit(TouchArea touchArea, Touch touch) { }
	public void OnTouchUp(TouchArea touchArea, Touch touch) { Release(touch); }
	public void OnTouchCancelled(TouchArea touchArea, Touch touch) { Release(touch); }
    
    #endregion
    
    #region Touch Handling
    
    protected virtual void Grab(Touch touch)
    {
        // A second touch is ignored while the item is held.
        if(!IsGrabbed) {
            // The grab spot is stored in local space, so dragging keeps that spot under the
            // finger.
            LocalGrabPoint = (Vector2)Transform.InverseTransformPoint(WorldPointForTouch(touch));
            Touch = touch;
            SquishOnGrab();
            Trigger();
        }
    }
    
    protected virtual void Release(Touch touch)
    {
        // Only the touch that did the grabbing can release the item.
        if(IsGrabbed && Touch == touch) {
            Touch = null;
        }
    }
    
    #endregion

    #region Dragging
    
    protected void UpdateDrag()
    {
        if(IsGrabbed) {
            // The velocity closes 20% of the gap each frame, so a gap of 1 unit gives 0.2 per
            // frame. At or below the floor, downward pull is zeroed so the item can't be dragged
            // through it.
            Vector2 delta = WorldPointForTouch(Touch) - GrabPoint;
            if(!IsAboveFloor) delta.y = Mathf.Max(0, delta.y);
            Velocity = DragResponse * delta;
        }
    }
    
    protected float DragResponse {
        get { return 0.2f; }
    }
    
    #endregion
    
    #region Shaking
    
    /// <summary>
    /// Works in two phases. After a shake, movement along the last shake direction must fall to
    /// 0.01 or below, or reverse, to re-arm. Once armed, any speed of 0.08 or more fires a shake.
    /// ShakeDirection starts at zero, so the dot product is 0 and the first check arms at once.
    /// </summary>
    protected void DetectShake()
    {
        if(!IsGrabbed) return;
        
        if(IsShakeReady) {
            if(Velocity.magnitude >= ShakeTriggerSpeed) {
                Shake();
            }
        }
        else {
            if(Vector2.Dot(Velocity, ShakeDirection) <= ShakeReadySpeed) {
                IsShakeReady = true;
            }
        }
    }
    
    protected void Shake()
    {
        IsShakeReady = false;
        // Stored for the re-arm test in DetectShake.
        ShakeDirection = Velocity.normalized;
        SquishOnShake();
        Trigger();
    }
    protected float ShakeTriggerSpeed {
        get { return 0.08f; }
    }
    
    protected float ShakeReadySpeed {
        get { return 0.01f; }
    }
    
    #endregion
    
    #region Triggering Events
    
    protected void Trigger()
    {
        TriggerCount += 1;
        // Expects an observer on this object or a parent.
        Observer.OnTriggerItem(this);
    }
    
    #endregion
    
    #region Squish Forces
    
    protected void SquishOnGrab()
    {
        Content.AddSquishForce(0.6f);
    }
    
    protected void SquishOnShake()
    {
        Content.AddSquishForce(0.6f);
    }
    
    protected void SquishOnLand(float impact)
    {
        // Impact is scaled against 0.2, so 0.1 gives a half squish and 0.2 or more a full one.
        float amount = Mathf.Clamp01(impact / FullSquishImpact);
        Content.AddSquishForce(amount);
    }
    protected float FullSquishImpact {
        get { return 0.2f; }
    }
    
    #endregion
    
    
    #region Bubble Emission
    
    protected void EmitBubble(DanceBubbleEmitter emitter)
    {
        // The spawn point leads by one frame of item motion. The bubble drifts at 0.1 along the
        // emitter direction plus the item's own velocity.
        Vector2 position = emitter.Position + Velocity;
        Vector2 velocity = 0.1f * emitter.Direction + 1f * Velocity;
        BubbleController.CreateBubble(position, velocity);
    }

    #endregion
    
    #region Gravity
    
    protected void ApplyGravity()
    {
        // Gravity, 0.004 per frame, acts only on a free item above the floor.
        if(!IsGrabbed && IsAboveFloor) {
            Velocity -= Gravity * Vector2.up;
        }
    }
    
    #endregion
    
    #region Velocity
    
    protected void ApplyVelocity()
    {
        Position += Velocity;
    }
    
    #endregion
    
    #region Floor Collision
    
    protected void ApplyFloor()
    {
        if(IsAboveFloor) return;
        
        // Penetration is zero or negative: how far below the floor the item sank this frame. The
        // next step lifts it back by that amount.
        float penetration = Position.y - Floor;
        // Counts as a hit only when the item moved down more than it sank. Floor 0, previous y
        // 0.05, vy -0.1 gives penetration -0.05, so it is a hit. A resting item has penetration 0
        // and vy 0, so no hit.
        bool hasHitFloor = Velocity.y < penetration;
        // Read before the downward speed is cleared below.
        float impact = Mathf.Abs(Velocity.y);
        
        Vector2 position = Position - penetration * Vector2.up;
        Vector2 velocity = Velocity;
        
        if(!IsGrabbed) {
            // A free item on the floor keeps 80% of its sideways speed each frame and loses its
            // downward speed.
            velocity.x *= Friction;
            velocity.y = Mathf.Max(0, velocity.y);
        }
        
        Position = position;
        Velocity = velocity;
        
        if(hasHitFloor)
            OnHitFloor(impact);
    }
    
    protected void OnHitFloor(float impact)
    {
        // Every landing squishes, but only impacts above 0.05 count as a trigger.
        if(impact > FloorTriggerThreshold) {
            Trigger();
        }
        SquishOnLand(impact);
    }
    
    protected float FloorTriggerThreshold {
        get { return 0.05f; }
    }
    
    protected float Friction {
        get { return 0.8f; }
    }
    
    protected float Gravity {
        get { return 0.004f; }
    }
    
    #endregion
    
    #region Default Discard
    
    protected void UpdateDiscard()
    {
        // Only a free item lying on the floor is discarded. If its position is off screen it gets
        // pushed outward. Floor friction runs first, then the push adds 0.008, so the speed
        // settles where v = 0.8v + 0.008, that is 0.04 per frame. The observer is told once no
        // part of the bounds overlaps the view.
        if(IsGrabbed || IsAboveFloor) return;
        if(!CameraRect.Contains(Position)) {
            PushOffScreen();
        }
        if(!IsVisible) {
            Observer.OnDiscardItem(this);
        }
    }
    
    protected void PushOffScreen()
    {
        // The push points away from the horizontal centre of the camera rect.
        float direction = Mathf.Sign(Position.x - CameraRect.center.x);
        float push = 0.008f;
        Velocity += push * direction * Vector2.right;
    }
    
    #endregion
    
    #region Utility Methods
    
    protected Vector2 WorldPointForTouch(Touch touch)
    {
        // Converts the touch's screen position to a world point through the touch area's camera.
        return (Vector2)TouchArea.Camera.ScreenToWorldPoint((Vector2)touch.Position);
    }
    
    #endregion
}
}
