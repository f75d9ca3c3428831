/*
 * Runs a rope simulation made of SagoPointMass and SagoLink components. Start collects the masses
 * and links under this object, initializes the masses before the links (links read
 * CurrentPosition, which mass initialization sets), then calls the Init hook. UpdatePhysics moves
 * every mass once, then runs ConstraintAccuracy passes over the links; UpdateLinkRendering redraws
 * the lines. When SelfControlled is set, LateUpdate runs both each frame; otherwise another caller
 * must do so. The factory methods create masses and links from Resources prefabs.
 */
using UnityEngine;
using System.Collections.Generic;

public class SagoPhysics : MonoBehaviour
{
    //For best results, make gravity LESS THAN damping
    //Gravity must be lowered if the ConstraintAccuracy is increased
    [SerializeField] public bool SelfControlled;

    /// <summary>
    /// Each extra pass pulls the links closer to their resting lengths, at the cost of another loop
    /// over every mass.
    /// </summary>
    [Range(1, 15)] public int ConstraintAccuracy = 5;

    [Range(0, -50)] public float Gravity = -10;

    [Range(0, 1)] public float Damping = 1.0f;

    private Transform m_Transform;
    public Transform Transform
    {
        get
        {
            m_Transform = m_Transform ?? GetComponent<Transform>();
            return m_Transform;
        }
    }

    private List<SagoPointMass> m_PointMasses;
    public List<SagoPointMass> PointMasses
    {
        get
        {
            // Created on first use, so RopeCreator can add to it whether or not Start has run.
            m_PointMasses = m_PointMasses ?? new List<SagoPointMass>();
            return m_PointMasses;
        }
    }

    private List<SagoLink> m_Links;

    public List<SagoLink> Links
    {
        get
        {
            m_Links = m_Links ?? new List<SagoLink>();
            return m_Links;
        }
    }

    private void Start()
    {
        PointMasses.AddRange(GetComponentsInChildren<SagoPointMass>());
        Links.AddRange(GetComponentsInChildren<SagoLink>());

        //Let PointMasses know that this physics engine is in control
        foreach (SagoPointMass pointMass in PointMasses)
        {
            pointMass.Initialize(this);
        }

        //Let Links know they can initialize
        foreach (SagoLink link in Links)
        {
            link.Initialize();
        }

        Init();
    }

    public virtual void Init()
    {
    }

    private void LateUpdate()
    {
        if (SelfControlled)
        {
            // LateUpdate runs after every Update, so pin transforms moved this frame are already
            // in place.
            UpdatePhysics();
            UpdateLinkRendering();
        }
    }

    public void UpdatePhysics()
    {
        //Physics updates need only be calculated once per frame
        for (int i = 0; i < PointMasses.Count; i++)
        {
            SagoPointMass pm = PointMasses[i];
            // Uses the fixed time step instead of the frame time, so the step size does not vary
            // with frame rate.
            pm.UpdatePhysics(Time.fixedDeltaTime, Gravity);
        }

        //Constraints are applied several times per frame
        for (int i = 0; i < ConstraintAccuracy; i++)
        {
            for (int j = 0; j < PointMasses.Count; j++)
            {
                SagoPointMass pm = PointMasses[j];
                // A link is shared by two masses, so the second mass resets it and solves it again
                // in the same pass.
                pm.ResetLinks();
                pm.SolveConstraints();
            }
        }
    }

    public void UpdateLinkRendering()
    {
        for (int i = 0; i < Links.Count; i++)
        {
            SagoLink l = Links[i];
            l.UpdateLineRenderer();
        }
    }

    public SagoPointMass CreatePointMass(GameObject existingMass = null)
    {
        GameObject go = null;
        if (existingMass != null)
        {
            go = existingMass;
        }
        else
        {
            // The new instance is neither parented, registered nor initialized; callers such as
            // RopeCreator do that.
            go = Instantiate(Resources.Load<GameObject>("PointMass"));
        }

        return go.GetComponent<SagoPointMass>();
    }

    public SagoLink CreateLink()
    {
        GameObject go = Instantiate(Resources.Load<GameObject>("Link"));
        return go.GetComponent<SagoLink>();
    }

    //Create a rope link between 2 point masses
    public SagoLink LinkPoints(SagoPointMass point1, SagoPointMass point2, float stiffness)
    {
        // Adding the link to Links makes it drawn and lets masses remove it on tearing;
        // link.LinkPoints measures its resting length from the masses' current positions.
        SagoLink link = CreateLink();
        Links.Add(link);
        link.LinkPoints(point1, point2, stiffness);
        return link;
    }
}
