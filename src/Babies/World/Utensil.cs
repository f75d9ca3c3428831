/*
 * Makes an object swing like a damped pendulum around its pivot when grabbed, dragged or knocked.
 * TouchDispatcher delivers touches after OnEnable registers the object. OnTouchBegan claims one
 * touch that lands on the collider. OnTouchMoved turns finger movement into angular velocity, and
 * OnTriggerEnter2D adds a clamped knock. Update integrates AngularVelocity every frame, and
 * applies gravity and damping only while no touch is held. Grabbing and releasing both re-add the
 * object to its depth group.
 */
using System;
using UnityEngine;
using SagoTouch;
using Touch = SagoTouch.Touch;

namespace Babies.World {

public class Utensil : MonoBehaviour, ISingleTouchObserver, TalveLio.IDepthGroupElement {
    #region Public Properties

    public virtual float CenterOfMass { get { return m_CenterOfMass; } } // same units as scene
    public virtual Collider2D Collider { get {
        // Looked up on first use and cached in the field.
        m_Collider = m_Collider ?? GetComponentInChildren<Collider2D>();
        return m_Collider;
    } }
    public virtual float Damping { get { return m_Damping; } } // dimensionless [0,1), proportion to be stopped each frame
    public virtual TalveLio.DepthGroup DepthGroup { get { return m_DepthGroup; } set { m_DepthGroup = value; } }
    public virtual int Priority { get { return m_Priority; } }
    public virtual Touch Touch { get; protected set; }
    public virtual bool TouchesPassThrough { get { return m_TouchesPassThrough; } }
    public virtual Vector2 TouchOffset { get; protected set; } // touch position in Transform's local space
    public virtual Transform Transform { get {
        m_Transform = m_Transform ?? GetComponent<Transform>();
        return m_Transform;
    } }
    public SagoAudio.AudioSet AudioSet { get {
      m_AudioSet = m_AudioSet ?? GetComponentInChildren<SagoAudio.AudioSet>();
      return m_AudioSet;
    }}
    #endregion
    #region ISingleTouchObserver Interface

    /// <summary>
    /// Only one touch is held at a time, and a touch counts only if it lands on the collider. The
    /// grab point is stored in local space so later moves can compare against it.
    /// </summary>
    public virtual bool OnTouchBegan(Touch touch) {
        if (Touch == null) {
            var worldPoint = (Vector2)WorldTouchPosition(touch);
            if (Collider.OverlapPoint(worldPoint)) {
                Touch = touch;
                TouchOffset = Transform.InverseTransformPoint(worldPoint);
                PlayUtensilSound();
                ResetDepth();
                return true;
            }
        }
        return false;
    }

    public virtual void OnTouchMoved(Touch touch) {
        var worldPoint = (Vector2)WorldTouchPosition(touch);
        var localPoint = (Vector2)Transform.InverseTransformPoint(worldPoint);
        // Angles are measured from the local down axis, so a point straight below the pivot gives
        // 0. For example, local point (1,-1) gives 45 degrees.
        var touchAngle = Mathf.Rad2Deg
            *Mathf.Atan2(localPoint.x,-localPoint.y);
        var offsetAngle = Mathf.Rad2Deg
            *Mathf.Atan2(TouchOffset.x,-TouchOffset.y);
        // The gap between the finger's current angle and the grab angle adds to the velocity. A 10
        // degree gap adds 8.75, and the 0.9 factor then bleeds off 10% on each move event.
        AngularVelocity += (touchAngle - offsetAngle)*0.875f;
        AngularVelocity *= 0.9f;
    }

    public virtual void OnTouchEnded(Touch touch) {
        Touch = null;
        ResetDepth();
    }

    public virtual void OnTouchCancelled(Touch touch) { OnTouchEnded(touch); }

    #endregion
    #region MonoBehaviour Messages

    public virtual void Reset() {
        m_CenterOfMass = 1;
        m_Priority = 0;
        m_TouchesPassThrough = false;
        m_Damping = 0.01f;
    }
    #endregion

    #region C# Event Handlers

    protected virtual void OnEnable() {
        if (TouchDispatcher.Instance) {
            // The touch is registered with its priority, and the inverse of TouchesPassThrough is
            // passed as the third argument.
            TouchDispatcher.Instance.Add(this, Priority, !TouchesPassThrough);
        }
        ResetDepth();
    }

    protected virtual void OnDisable() {
        if (TouchDispatcher.Instance) {
            TouchDispatcher.Instance.Remove(this);
        }
    }

    protected virtual void Update() {
        if (Touch == null) {
            // Gravity torque grows with the sine of the tilt and with the pendulum length, and is
            // converted to degrees. It is zero when the object hangs at 0 degrees.
            var angle = Transform.eulerAngles.z*Mathf.Deg2Rad;
            AngularVelocity += Mathf.Rad2Deg*(
                Mathf.Sin(angle)
                *WorldSceneController.Current.Gravity*CenterOfMass*Time.deltaTime);
            // With the default Damping of 0.01, 1% of the velocity is removed each frame.
            AngularVelocity *= 1-Damping;
        }
        // Rotation is applied even while the object is held, so a touch moves it only through
        // AngularVelocity.
        var deltaAngle = AngularVelocity*Time.deltaTime;
        Transform.Rotate(0,0,deltaAngle);
    }

    protected virtual void OnDrawGizmosSelected() {
        Gizmos.matrix = Transform.localToWorldMatrix;
        // Marks the centre of mass CenterOfMass units down the local y axis.
        Gizmos.DrawWireSphere(new Vector3(0,-CenterOfMass,0),0.1f);
    }

    protected virtual void OnTriggerEnter2D(Collider2D collider) {
        // A knock is ignored while the object is held, or within 2 seconds of the last one.
        if (Touch == null && LastTriggerTime + 2 < Time.time) {
          if (this.AudioSet != null)
            AudioSet.Play("Utensil Sound");
          LastTriggerTime = Time.time;
          var touchPoint = collider.GetComponent<Transform>().position;
          // The contact point is kept no higher than the pivot, so its angle is measured from
          // below.
          touchPoint.y = Mathf.Min(touchPoint.y,Transform.position.y);
          var localPoint = Transform.InverseTransformPoint(touchPoint);
          // Measured from the local down axis, as in OnTouchMoved, since the point is below the pivot.
          var touchAngle = Mathf.Rad2Deg
            *Mathf.Atan2(localPoint.x,-localPoint.y);
          // With z at 10 and touchAngle at 80, the result is -70, which clamps to -45.
          var delta = Mathf.Clamp(Transform.eulerAngles.z-touchAngle,-45,45);
          AngularVelocity += delta;
        }
    }
    #endregion
    #region Protected Properties

    [SerializeField, Tooltip("Touch priority for TouchDispatcher")]
    protected int m_Priority;
    [SerializeField]
    protected bool m_TouchesPassThrough;
    [SerializeField, Tooltip("Offset down y-axis for center of mass, e.g. pendulum length")]
    protected float m_CenterOfMass;
    [SerializeField, Tooltip("Factor reducing angular velocity each frame")]
    protected float m_Damping;
    [SerializeField]
    protected TalveLio.DepthGroup m_DepthGroup;

    [NonSerialized]
    protected Collider2D m_Collider;
    [NonSerialized]
    protected Transform m_Transform;

    [NonSerialized]
    protected SagoAudio.AudioSet m_AudioSet;
    #endregion
    #region Protected Methods

    protected Vector3 WorldTouchPosition(Touch touch) {
        return CameraUtils.TouchToWorldPoint(touch, Transform, Camera.main);
    }

    protected float AngularVelocity { get; set; }

    protected float LastTriggerTime { get; set; }

    protected void PlayUtensilSound() {
        if (AudioSet != null)
            AudioSet.Play("Utensil Sound");
    }

    protected void ResetDepth() {
        if (DepthGroup) {
            // The group is held in a local so the same group receives the element again after
            // removal.
            var depthGroup = DepthGroup;
            DepthGroup.RemoveElement(this);
            depthGroup.AddElement(this);
            DepthGroup.CompactElements();
        }
    }
    #endregion
}

}
