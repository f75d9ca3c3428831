/*
 * A simulated point in the SagoPhysics rope, moved by position Verlet integration: its velocity is
 * the gap between CurrentPosition and PreviousPosition. UpdatePhysics applies gravity or, while
 * the mass is grabbed, a drag toward the touch. SolveConstraints then drops queued links, solves
 * each link and forces pinned masses back to their pin before writing the result to the
 * Rigidbody2D or Transform. A Grabbable mass registers with TouchDispatcher and holds the first
 * touch that begins within TouchGrabDistance until that touch ends or is cancelled.
 */
using UnityEngine;
using SagoTouch;
using System.Collections.Generic;
using Touch = SagoTouch.Touch;

public class SagoPointMass : MonoBehaviour, ISingleTouchObserver
{
    public bool PinHere;
    public bool PinToParent;
    public Transform PinToTransform;
    public bool Grabbable;

    [Range(0.01f, 5.0f)] public float Mass = 1;

    private Transform m_Transform;

    public Transform Transform
    {
		get
		{
			m_Transform = m_Transform ?? GetComponent<Transform>();
			return m_Transform;
		}
	}

    public float TouchGrabDistance = 0.1f;
    public Touch Touch { get; set; }

    private SagoPhysics PhysicsController { get; set; }
    /// <summary>
    /// Simulated position; it reaches the Transform or Body only at the end of UpdatePhysics and
    /// SolveConstraints.
    /// </summary>
    public Vector3 CurrentPosition { get; set; }

    private List<SagoLink> m_Links;

    private List<SagoLink> Links
    {
        get
        {
            m_Links = m_Links ?? new List<SagoLink>();
            return m_Links;
        }
    }

    private List<SagoLink> m_LinksToRemove;

    private List<SagoLink> LinksToRemove
    {
        get
        {
            m_LinksToRemove = m_LinksToRemove ?? new List<SagoLink>();
            return m_LinksToRemove;
        }
    }

    protected Rigidbody2D Body { get; set; }
    private Vector3 PinPosition { get; set; }
    public Vector3 PreviousPosition { get; set; }
    private Vector3 Acceleration { get; set; }
    protected Vector3 Offset { get; set; }

    protected void OnEnable()
    {
        // Only Grabbable masses register, but OnDisable removes every mass.
        if (Grabbable && TouchDispatcher.Instance)
        {
            TouchDispatcher.Instance.Add(this, TouchDispatcher.TouchesMode.OneByOne, true);
        }
    }

    protected void OnDisable()
    {
        if (TouchDispatcher.Instance)
        {
            TouchDispatcher.Instance.Remove(this);
        }
    }

    public virtual bool OnTouchBegan(Touch touch)
    {
        // A held touch blocks all others; the new touch is turned down by returning false.
        if (Touch == null)
        {
            Vector3 worldTouchPosition = Camera.main.ScreenToWorldPoint(touch.Position);
            worldTouchPosition.z = this.Transform.position.z;

            if (Vector2.Distance(worldTouchPosition, CurrentPosition) < TouchGrabDistance)
            {
                // Offset is shared with transform pins, so a grab also sets a transform pin's
                // offset to zero.
                Offset = Vector3.zero;

                Touch = touch;
                TouchBegan();
                return true;
            }
        }

        return false;
    }

    public void OnTouchMoved(Touch touch)
    {
    }

    public void OnTouchEnded(Touch touch)
    {
        this.EndTouch(touch);
    }

    public void OnTouchCancelled(Touch touch)
    {
        this.EndTouch(touch);
    }

    protected void EndTouch(Touch touch)
    {
        // Only the touch that made the grab can release it.
        if (touch == Touch)
        {
            TouchEnded();
            Touch = null;
        }
    }

    //Physics Controller calls this
    public void Initialize(SagoPhysics physicsController)
    {
        PhysicsController = physicsController;
        CurrentPosition = Transform.position;
        // Equal current and previous positions mean the mass starts with zero velocity.
        PreviousPosition = CurrentPosition;
        Acceleration = Vector3.zero;

        // PinHere wins over PinToTransform, which wins over PinToParent; the parent pin keeps the
        // present distance to the parent as its offset.
        if (PinHere)
        {
            PinTo(CurrentPosition);
        }
        else if (PinToTransform != null)
        {
            PinTo(PinToTransform, Vector3.zero);
        }
        else if (PinToParent)
        {
            PinTo(Transform.parent, Transform.position - Transform.parent.position);
        }

        Body = GetComponent<Rigidbody2D>();

        // Subclass hook, called after the pins and Body are set up.
        Init();
    }

    protected virtual void Init()
    {
    }

    protected virtual void TouchBegan()
    {
    }

    protected virtual void TouchEnded()
    {
    }

    public void AddLink(SagoLink link)
    {
        Links.Add(link);
    }

    public void Pin()
    {
        PinTo(CurrentPosition);
    }

    public void PinTo(Vector3 pinPoint)
    {
        PinHere = true;
        PinPosition = pinPoint;
    }

    public void PinTo(Transform pinTrans)
    {
        PinToTransform = pinTrans;

        this.Offset = Vector3.zero;
    }

    public void PinTo(Transform pinTrans, Vector3 offset)
    {
        PinToTransform = pinTrans;

        this.Offset = offset;
    }

    public virtual void UpdatePhysics(float timeStep, float gravity)
    {
        //advanced euler integration
        
        if (Touch != null)
        {
            MoveTowardTouch();
        }
        else
        {
            // Force is Mass times gravity and ApplyForce divides by Mass, so acceleration equals
            // gravity for any mass.
            ApplyForce(0, Mass * gravity);
        }

        //calculate new position
        Vector3 velocity = CurrentPosition - PreviousPosition;
        // Damping of 1 keeps all velocity; 0 removes it.
        velocity *= PhysicsController.Damping;
        float timeStepSqr = timeStep * timeStep;
        // With a step of 0.02 and an acceleration of -10, the acceleration term adds -0.002 to y
        // each step.
        Vector3 newPosition = new Vector3(
                               CurrentPosition.x + velocity.x + 0.5f * Acceleration.x * timeStepSqr,
                               CurrentPosition.y + velocity.y + 0.5f * Acceleration.y * timeStepSqr, 
                               Transform.position.z);

        //apply it
        Acceleration = Vector3.zero;
        PreviousPosition = CurrentPosition;
        CurrentPosition = newPosition;

        if (Body != null)
        {
            Body.MovePosition(newPosition);
        }
    }

    public void ResetLinks()
    {
        for (int i = 0; i < Links.Count; i++)
        {
            SagoLink link = Links[i];
            link.WasSolved = false;
        }
    }

    public void ApplyForce(float fX, float fY)
    {
        if (fX != 0 && Mass > 0) Acceleration += new Vector3(fX / Mass, 0, 0);
        if (fY != 0 && Mass > 0) Acceleration += new Vector3(0, fY / Mass, 0); 
    }

    public void MoveTowardTouch()
    {
        Vector3 worldTouchPosition = Camera.main.ScreenToWorldPoint(Touch.Position);
        worldTouchPosition.z = this.Transform.position.z;
        worldTouchPosition += Offset;

        float distance = (CurrentPosition - worldTouchPosition).magnitude * 0.45f;
        // A negative step moves away from the target, so PreviousPosition lands 45% of the gap
        // behind CurrentPosition; the next integration then moves the mass that far toward the
        // touch, scaled by Damping.
        PreviousPosition = Vector3.MoveTowards(CurrentPosition, worldTouchPosition, -distance);

        if (Body != null)
        {
            Body.velocity = Vector2.zero;
        }
    }

    public virtual void RemoveLink(SagoLink link)
    {
        // Removal is deferred because this is called from Solve while SolveConstraints is looping
        // over Links.
        if (Links.Contains(link) && !LinksToRemove.Contains(link))
        {
            LinksToRemove.Add(link);
        }
    }

    public void SolveConstraints()
    {
        while (LinksToRemove.Count > 0)
        {
            SagoLink link = LinksToRemove[0];
            this.Links.Remove(link);
            PhysicsController.Links.Remove(link);
            LinksToRemove.Remove(link);
            // The link also leaves the controller's list, so it is no longer drawn.
            Destroy(link.gameObject);
        }

        //for each link, call solve
        for (int i = 0; i < Links.Count; i++)
        {
            SagoLink link = Links[i];
            link.Solve();
        }

        //These things must be applied after Solve since Solve resets CurrentPosition
        if (PinHere)
        {
            CurrentPosition = PinPosition;
        }
        // This check runs after PinHere, so a transform pin overrides a fixed pin when both are
        // set.
        if (PinToTransform != null)
        {
            CurrentPosition = PinToTransform.position + Offset;
        }

        if (Body != null)
        {
            Body.MovePosition(new Vector2(CurrentPosition.x, CurrentPosition.y));
        }
        else
        {
            Transform.position = new Vector3(CurrentPosition.x, CurrentPosition.y, Transform.position.z);
            // The Transform path reads CurrentPosition back so the stored z matches the Transform;
            // the Body path leaves it unchanged.
            CurrentPosition = Transform.position;
        }
    }
}
