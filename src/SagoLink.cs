/*
 * Distance constraint between two point masses. Initialize records their current separation as
 * RestingDistance and registers the link with both masses. On each constraint pass, Solve moves
 * both masses' CurrentPosition back toward that distance, split by inverse mass and Stiffness,
 * unless a pinned end hands the whole correction to the other mass. A Tearable link stretched past
 * TearDistance asks both masses to drop it instead of correcting.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SagoLink : MonoBehaviour
{
    public bool ShowLink = true;

    public SagoPointMass P1;
    public SagoPointMass P2;

    public float Stiffness;
    private float TearDistance = 0.5f;
    public bool Tearable;

    private Transform m_Transform;
    public Transform Transform
    {
        get
        {
            m_Transform = m_Transform ?? GetComponent<Transform>();
            return m_Transform;
        }
    }

    public LineRenderer EditorLineRenderer;

    private LineRenderer m_LineRenderer;

    public bool WasSolved { get; set; }
    public float RestingDistance { get; set; }
    private float InitialRotation { get; set; }
    private float Rotation { get; set; }

    private LineRenderer LineRenderer
    {
        get
        {
            return EditorLineRenderer;
        }
    }

    private EdgeCollider2D EdgeCollider { get; set; }

    //--- Public methods ---

    //Call this if P1 and P2 weren't instantiated in Inspector, 
    //but by a following LinkPoints
    public void LinkPoints(SagoPointMass p1, SagoPointMass p2, float stiffness)
    {
        P1 = p1;
        P2 = p2;
        Stiffness = stiffness;
        Initialize();
    }

    public void Initialize()
    {
        if (P1 == null || P2 == null)
        {
            print("WARNING: A Link has a null Point Mass.");
            // A link with a missing mass turns itself off and never registers, so no mass will
            // solve it.
            LineRenderer.enabled = false;
            this.enabled = false;
            return;
        }

        WasSolved = false;
        Vector3 p1 = P1.CurrentPosition;
        Vector3 p2 = P2.CurrentPosition;
        Vector3 deltaPos = p1 - p2;

        // Angle in degrees of P1 as seen from P2.
        InitialRotation = Mathf.Atan2(deltaPos.y, deltaPos.x) * 180 / Mathf.PI;
        Rotation = InitialRotation;
        RestingDistance = Vector3.Distance(p1, p2);

        // Both masses keep the link, so each one's SolveConstraints reaches it.
        P1.AddLink(this);
        P2.AddLink(this);
    }

    public SagoPointMass GetOtherPointMass(SagoPointMass pm)
    {
        // Any mass that is not P1, even one not on this link, gets P1 back.
        if (P1 == pm)
        {
            return P2;
        }
        else
        {
            return P1;
        }
    }

    public void Solve()
    {
        // The flag is cleared by SagoPointMass.ResetLinks just before a mass solves its links.
        if (WasSolved)
        {
            return;
        }

        //tear links that have been stretched beyond breaking point
        float distance = Vector2.Distance(P1.CurrentPosition, P2.CurrentPosition);
        if (Tearable && distance > TearDistance)
        {
            // RemoveLink only queues the link; each mass removes and destroys it during its next
            // SolveConstraints.
            P1.RemoveLink(this);
            P2.RemoveLink(this);
            return;
        }

        // Relative length error: with a resting length of 1 and a distance of 1.25, difference is
        // -0.2.
        float difference = (RestingDistance - distance) / distance;
        float m1 = 1.0f / P1.Mass;
        float m2 = 1.0f / P2.Mass;

        float f1;
        float f2;
        // If P1 is pinned, P2 takes the full correction, even if P2 is also pinned; Stiffness is
        // not applied on this path.
        if (P1.PinHere || P1.PinToTransform != null)
        {
            f1 = 0.0f;
            f2 = 1.0f;
        }
        else if (P2.PinHere || P2.PinToTransform != null)
        {
            f1 = 1.0f;
            f2 = 0.0f;
        }
        else
        {
            // Lighter masses move more: masses of 1 and 3 with Stiffness 0.9 give f1 = 0.75 * 0.9
            // = 0.675 and f2 = 0.225.
            f1 = (m1 / (m1 + m2)) * Stiffness;
            f2 = Stiffness - f1;
        }

        Vector3 offset = P1.CurrentPosition - P2.CurrentPosition;

        //move stuffs
        Vector3 push = new Vector3(offset.x * f1 * difference, offset.y * f1 * difference, 0);
        // Continuing the example with equal masses and Stiffness 1: offset (1.25, 0) times 0.5
        // times -0.2 moves P1 by -0.125 and P2 by +0.125, which restores a distance of 1.0.
        P1.CurrentPosition += push;

        Vector3 pull = new Vector3(offset.x * f2 * difference, offset.y * f2 * difference, 0);
        P2.CurrentPosition -= pull;

        WasSolved = true;
    }

    public void UpdateLineRenderer()
    {
        // Uses transform positions, so it shows where SolveConstraints last wrote the masses.
        LineRenderer.SetPosition(0, P1.transform.position);
        LineRenderer.SetPosition(1, P2.transform.position);
    }
}
