/*
 * Builds a rope in a SagoPhysics simulation as a chain of point masses from StartTransform toward
 * TargetTransform. CreateAnchoredRope spaces RopeSegments masses along a straight line, pins the
 * first to the start, links each neighboring pair with LinkStiffness and, when AttachEndpoint is
 * set, pins the last to the target.
 */
using UnityEngine;

public class RopeCreator : MonoBehaviour
{
    [SerializeField] public SagoPhysics PhysicsController;
    [SerializeField] public Transform StartTransform;
    [SerializeField] public Transform TargetTransform;
    [SerializeField] public bool AttachEndpoint;
    [SerializeField] public int RopeSegments = 5;
    [SerializeField] public float RopeSlack = 0.1f;
    [SerializeField] public float LinkStiffness = 0.9f;

    public void CreateAnchoredRope()
    {
        this.transform.position = StartTransform.position;

        Transform start = StartTransform;
        Transform target = TargetTransform;

        SagoPointMass prev = null;
        for (int i = 0; i < RopeSegments; i++)
        {
            // Masses are spread evenly from start to target before slack or gravity act; a single
            // mass sits at the start.
            Vector3 lerpPoint = Vector3.Lerp(start.position, target.position, (float)i / Mathf.Max(1, RopeSegments - 1));

            SagoPointMass cur = PhysicsController.CreatePointMass();
            // Adding the mass to PointMasses is what makes UpdatePhysics move it.
            PhysicsController.PointMasses.Add(cur);
            cur.Transform.parent = this.transform;

            if (i == 0)
            {
                prev = cur;
                prev.Transform.position = lerpPoint;
                // The pin is set before Initialize because Initialize reads PinToTransform and
                // re-pins the mass with a zero offset.
                prev.PinTo(start);
                prev.Initialize(PhysicsController);
            }
            else
            {
                cur.Transform.position = lerpPoint;
                cur.Initialize(PhysicsController);

                // The link comes after Initialize because its resting length is read from both
                // masses' CurrentPosition, which Initialize sets from the lerped position.
                SagoLink link = PhysicsController.LinkPoints(prev, cur, LinkStiffness);
                link.Transform.parent = this.transform;

                prev = cur;

                if (i == RopeSegments - 1 && AttachEndpoint)
                {
                    // With RopeSegments of 1, this branch is never reached, so the endpoint stays
                    // free.
                    cur.PinTo(TargetTransform);
                }
            }
        }
    }
}
