/*
 * Gives an item's visual a squash-and-stretch spring. AddSquishForce kicks the spring's velocity.
 * Each frame, the spring pulls the squish back toward zero and damps it, then writes the squish as
 * an area-preserving scale. The object is then moved so the bottom centre of its renderer bounds
 * stays where it was at start. Kicks are ignored while the spring's energy is at or above a cap.
 */
using UnityEngine;

namespace Babies.Dance
{
public class DanceItemContent : MonoBehaviour
{
    private Renderer m_Renderer;
    private Transform m_Transform;
    
    public Bounds Bounds {
        get { return GetComponent<Renderer>().bounds; }
    }
    
    public Renderer Renderer {
        get {
            m_Renderer = m_Renderer ?? GetComponent<Renderer>();
            return m_Renderer;
        }
    }
    
    public Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<Transform>();
            return m_Transform;
        }
    }
    
    public void AddSquishForce(float amount)
    {
        // The cap is 0.5 × 0.08 × 0.2² = 0.0016. One full kick adds 0.072 velocity, which is about
        // 0.0026 energy, so further kicks are dropped until the spring settles.
        if(SquishEnergy < SquishEnergyLimit) {
            float force = 0.12f;
            amount = Mathf.Clamp(amount, -1f, 1f);
            // Amounts are clamped to ±1, and negative amounts stretch instead of squash.
            SquishVelocity += amount * force;
        }
    }
    
    private Vector2 Bottom {
        // Bottom centre of the renderer bounds, in world space.
        get { return (Vector2)(Bounds.min + Bounds.extents.x * Vector3.right); }
    }
    
    private Vector2 LocalBottom {
        get { return (Vector2)Parent.InverseTransformPoint(Bottom); }
    }
    
    private Vector2 LocalBottomAnchor { get; set; }
    
    private Transform Parent {
        get { return Transform.parent; }
    }
    
    private float Squish {
        get { return 1f - Transform.localScale.y; }
        set {
            // A squish of 0.2 gives scale y 0.8 and x 1.25, keeping the area at 1. The 0.01 floor
            // keeps the scale positive.
            float scaleY = Mathf.Max(0.01f, 1f - value);     // Pinch
            float scaleX = 1f / scaleY;                      // Preserve Area
            Transform.localScale = new Vector3(scaleX, scaleY, 1);
        }
    }
    
    private float SquishDamping {
        get { return 0.85f; }
    }
    
    private float SquishEnergy {
        get {
            float velocityEnergy = 0.5f * SquishVelocity * SquishVelocity;
            float squishEnergy = 0.5f * SquishStiffness * Squish * Squish;
            return velocityEnergy + squishEnergy;
        }
    }
    
    private float SquishEnergyLimit {
        get {
            float maxSquish = 0.2f;
            return 0.5f * SquishStiffness * maxSquish * maxSquish;
        }
    }
    
    private float SquishStiffness {
        get { return 0.08f; }
    }
    
    private float SquishVelocity { get; set; }
    
    private void Start()
    {
        // Recorded once, in the parent's space, as the spot the bottom must keep.
        LocalBottomAnchor = LocalBottom;
    }
    
    private void Update()
    {
        UpdateSquish();
    }
    
    private void UpdateSquish()
    {
        ApplySquishForces();
        ApplySquishVelocity();
        ApplyBottomAnchor();
    }
    
    private void ApplySquishForces()
    {
        // Hooke-style pull back toward no squish, followed by 15% damping each frame.
        SquishVelocity -= SquishStiffness * Squish;
        SquishVelocity *= SquishDamping;
    }
    
    private void ApplySquishVelocity()
    {
        Squish += SquishVelocity;
    }
    
    private void ApplyBottomAnchor()
    {
        // Scaling happens around the pivot, so this offset puts the bottom back on its anchor.
        Transform.localPosition += (Vector3)(LocalBottomAnchor - LocalBottom);
    }
}
}
