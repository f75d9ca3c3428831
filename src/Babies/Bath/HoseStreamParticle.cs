/*
 * A pooled drop of hose water that falls, grows and reports hits through callbacks set by its
 * spawner. OnDepool stores the pool and gives the drop a random radius and starting velocity. Each
 * frame it applies gravity and velocity, calls FloorAction and returns to the pool once below
 * Floor, and calls CollideAction while its center is inside Collider. Velocity is a displacement
 * per frame.
 */
using TalveLio;
using UnityEngine;

namespace Babies.Bath
{
  ////////////////////////////////////////////////////////////////////////////////////////////////

  public class HoseStreamParticle : MonoBehaviour, IComponentPoolElement
  {
    [Header("Scale")]
    [SerializeField][Range(0.5f, 1.5f)] public float Scale;
    [SerializeField][Range(0f, 1f)] public float ScaleDeviation;
    [SerializeField][Range(1f, 1.1f)] public float GrowthRate;

    [Header("Motion")]
    [SerializeField][Range(0f, 0.1f)] public float StartSpeed;
    [SerializeField][Range(0f, 0.01f)] public float Gravity;

    [Header("Floor")]
    [SerializeField][Range(-1.5f, 0f)] public float Floor;

    public Collider2D Collider { get; set; }
    public System.Action<HoseStreamParticle, Collider2D> CollideAction { get; set; }
    public System.Action<HoseStreamParticle> FloorAction { get; set; }

    public bool IsDepooled { get; private set; }

    public MeshFilter MeshFilter
    {
      get
      {
        if (!m_MeshFilter)
        {
          m_MeshFilter = GetComponent<MeshFilter>();
        }
        return m_MeshFilter;
      }
    }

    public Vector2 Position
    {
      get => Transform.position;
      set => Transform.position = (Vector3)value + Transform.position.z * Vector3.forward;
    }

    public float Radius
    {
      get => m_Radius;
      private set
      {
        m_Radius = value;
        // Sets the scale so the mesh's half-width equals the radius: extents.x 0.5 and radius 0.25
        // give a scale of 0.5.
        Transform.localScale = (value / MeshFilter.sharedMesh.bounds.extents.x) * Vector2.one;
      }
    }

    public Transform Transform
    {
      get
      {
        if (!m_Transform)
        {
          m_Transform = GetComponent<Transform>();
        }
        return m_Transform;
      }
    }

    public Vector2 StartVelocity => StartSpeed * Vector3.down;
    public Vector2 Velocity { get; set; }

    public void Repool()
    {
      // OnRepool clears the flag, so a drop already returned is not handed back twice.
      if (IsDepooled)
      {
        Pool.Repool(this);
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private IComponentPool Pool { get; set; }

    private void Update()
    {
      UpdatePosition();
      UpdateRadius();
      DetectCollision();
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    public void OnDepool(IComponentPool pool)
    {
      Pool = pool;
      IsDepooled = true;
      Init();
    }

    public void OnRepool(IComponentPool pool)
    {
      IsDepooled = false;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private void Init()
    {
      Radius = RandomRadius();
      Velocity = StartVelocity;
    }

    private float RandomRadius()
    {
      // Example: Scale 1 and ScaleDeviation 0.2 give between 0.8 and 1.2 times the mesh
      // half-width.
      float multiplier = Scale * (1f + MathUtil.RandomSign() * ScaleDeviation * Random.value);
      return multiplier * MeshFilter.sharedMesh.bounds.extents.x;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private void UpdatePosition()
    {
      ApplyGravity();
      ApplyVelocity();
      CheckFloor();
    }

    private void ApplyGravity()
    {
      Velocity -= Gravity * Vector2.up;
    }

    private void ApplyVelocity()
    {
      Position += Velocity;
    }

    private void CheckFloor()
    {
      if (Position.y < Floor)
      {
        // FloorAction must be set before the drop reaches the floor.
        FloorAction(this);
        Repool();
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private void UpdateRadius()
    {
      // Growth compounds: GrowthRate 1.02 enlarges the drop about 22% over ten frames.
      Radius *= GrowthRate;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private void DetectCollision()
    {
      if (!Collider)
      {
        return;
      }
      // The cheap bounds test runs before the exact OverlapPoint; a hit doesn't repool the drop,
      // so CollideAction fires every frame the center stays inside.
      if (!Collider.bounds.Contains(Position))
      {
        return;
      }
      if (!Collider.OverlapPoint(Position))
      {
        return;
      }
      CollideAction(this, Collider);
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private MeshFilter m_MeshFilter;
    private float m_Radius;
    private Transform m_Transform;
  }
}
