/*
 * Acts as the bath scene's hub: as observer of bath items and the hose stream, it forwards each
 * event to BathBehaviourController for the puppet's reaction and to the BathSoundController
 * singleton for audio. Dragging the sponge lathers what it covers; each hose particle hit washes
 * lather off below it and pushes the puppet's head. Discarded items come back, the sponge at its
 * start and toys as the next toy from the stash. Components are found on first use in this object
 * or its children and cached.
 */
using BabyPuppet;
using Babies.Activity;
using UnityEngine;

namespace Babies.Bath
{
  public class BathSceneController : ActivitySceneController, IHoseStreamObserver, IBathItemObserver
  {
    public override void OnBodyBehaviourComplete(BodyBehaviour behaviour)
    {
    }

    public override void OnFaceBehaviourComplete(FaceBehaviour behaviour)
    {
    }

    public override void OnPokePuppet(Puppet puppet)
    {
      BehaviourController.OnPoke();
    }

    public void OnGrabItem(BathItem item)
    {
      BehaviourController.OnGrabItem(item);

      if (item is BathSponge)
      {
        BathSoundController.Instance.PickupSponge();
      }
      else if (item is BathToy)
      {
        BathSoundController.Instance.PickupToy();
      }
      else if (item is HoseNozzle)
      {
        BathSoundController.Instance.StartHoseSpray();
      }
    }

    public void OnDragItem(BathItem item)
    {
      BehaviourController.OnDragItem(item);

      if (item is BathSponge)
      {
        LatherUp(item as BathSponge);
      }
    }

    public void OnReleaseItem(BathItem item)
    {
      if (item is BathSponge)
      {
        // Releasing the sponge sets the scrub loop's target volume to silence; releasing the
        // nozzle fades the spray out.
        BathSoundController.Instance.Scrub(0f);
      }
      else if (item is HoseNozzle)
      {
        BathSoundController.Instance.StopHoseSpray();
      }
    }

    public void OnItemEnterTub(BathItem item, Tub tub)
    {
      BehaviourController.OnItemEnterTub(item);
      // Plays for every item entering the water, not only toys.
      BathSoundController.Instance.DropToy();
    }

    public void OnItemExitTub(BathItem item, Tub tub)
    {
      BehaviourController.OnItemExitTub(item);
    }

    public void OnDiscardItem(BathItem item)
    {
      BehaviourController.OnDiscardItem(item);

      if (item is BathSponge)
      {
        BathSoundController.Instance.ToyEmerge();
        (item as BathSponge).Reappear();
      }
      else if (item is BathToy)
      {
        BathSoundController.Instance.ToyEmerge();
        // A discarded toy is stashed and replaced by the next toy rather than returned.
        ToyStash.RevealNextToy();
      }
    }

    public void OnStreamCollision(HoseStreamParticle particle, Collider2D collider)
    {
      // Every particle hit counts as a rinse by the nozzle, which resets the wash clock and raises
      // panic.
      BehaviourController.OnRinse(HoseNozzle);
      LatherDown(particle, collider);
      ApplyStreamCollisionForce(particle);
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private void LatherUp(BathSponge sponge)
    {
      float speed = sponge.Velocity.sqrMagnitude;
      float minSpeed = 0.01f;
      float maxSpeed = 0.1f;
      // The squared velocity is compared with 0.01, so the multiplier reaches 1 at a movement of
      // 0.1 units per frame; moving 0.05 gives 0.0025 / 0.01 = 0.25 and a lather amount of 0.025.
      float multiplier = Mathf.Clamp01(speed / minSpeed);
      float amount = maxSpeed * multiplier;

      Bounds bounds = sponge.Bounds;
      // Only colliders on the sponge's own layer are tested.
      int spongeLayer = 1 << sponge.gameObject.layer;
      Collider2D[] colliders = Physics2D.OverlapAreaAll(bounds.min, bounds.max, spongeLayer);

      bool lathered = false;

      foreach (Collider2D collider in colliders)
      {
        ILather lather = collider.GetComponent<ILather>();

        if (lather != null)
        {
          lather.Lather(amount);
          lathered = true;
        }
      }

      // Bubbles trail the sponge only while it covers something latherable, and the scrub loop's
      // volume follows the multiplier.
      sponge.IsBubbleEnabled = lathered;
      if (lathered)
      {
        BehaviourController.OnScrub(Sponge);
        BathSoundController.Instance.Scrub(multiplier);
      }
      else
      {
        BathSoundController.Instance.Scrub(0f);
      }
    }

    private void LatherDown(HoseStreamParticle particle, Collider2D headCollider)
    {
      float particleRadius = particle.Radius;
      // The area is one particle diameter wide and reaches from the particle's height to the
      // bottom of the hit collider's bounds; OverlapAreaAll accepts the corners in either order.
      Vector2 min = particle.Position - particleRadius * Vector2.right;
      Vector2 max = particle.Position + particleRadius * Vector2.right;
      max.y = headCollider.bounds.min.y;

      int particleLayer = 1 << particle.gameObject.layer;
      Collider2D[] colliders = Physics2D.OverlapAreaAll(min, max, particleLayer);

      // A negative amount removes lather, and each surface touched also releases bubbles.
      float amount = -0.2f;

      foreach (Collider2D collider in colliders)
      {
        ILather lather = collider.GetComponent<ILather>();

        if (lather != null)
        {
          lather.Lather(amount);
          lather.Bubble(BubbleController);
        }
      }
    }

    private void ApplyStreamCollisionForce(HoseStreamParticle particle)
    {
      float distanceLimit = 0.8f * Puppet.PullController.DistanceLimit;
      float strength = Puppet.PullController.Strength;

      Vector2 point = particle.Position;
      // The head is pulled toward a point 80% of the pull distance limit ahead along the
      // particle's direction; with a limit of 1 and a falling particle, that is 0.8 below the hit.
      Vector2 poi = point + distanceLimit * particle.Velocity.normalized;
      Puppet.PullBodyPartController.PullPartTowardPoint(Puppet.BodyPartsByKey[BodyPartKey.Head], point, poi, strength);
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private BathBehaviourController BehaviourController
    {
      get
      {
        m_BehaviourController = m_BehaviourController ?? GetComponent<BathBehaviourController>();
        return m_BehaviourController;
      }
    }

    private BathBehaviourController m_BehaviourController;

    private TubBubbleController BubbleController
    {
      get
      {
        m_BubbleController = m_BubbleController ?? GetComponentInChildren<TubBubbleController>();
        return m_BubbleController;
      }
    }

    private TubBubbleController m_BubbleController;

    private Camera Camera
    {
      get
      {
        m_Camera = m_Camera ?? Camera.main;
        return m_Camera;
      }
    }

    private Camera m_Camera;

    private BodyPartHandle HeadHandle
    {
      get
      {
        m_HeadHandle = m_HeadHandle ?? Puppet.BodyPartsByKey[BodyPartKey.Head].GetComponent<BodyPartHandle>();
        return m_HeadHandle;
      }
    }

    private BodyPartHandle m_HeadHandle;

    private HoseNozzle HoseNozzle
    {
      get
      {
        m_HoseNozzle = m_HoseNozzle ?? GetComponentInChildren<HoseNozzle>();
        return m_HoseNozzle;
      }
    }

    private HoseNozzle m_HoseNozzle;

    private BathSponge Sponge
    {
      get
      {
        m_Sponge = m_Sponge ?? GetComponentInChildren<BathSponge>();
        return m_Sponge;
      }
    }

    private BathSponge m_Sponge;

    private BodyPartHandle TorsoHandle
    {
      get
      {
        m_TorsoHandle = m_TorsoHandle ?? Puppet.BodyPartsByKey[BodyPartKey.Torso].GetComponent<BodyPartHandle>();
        return m_TorsoHandle;
      }
    }

    private BodyPartHandle m_TorsoHandle;

    private BathToyStash ToyStash
    {
      get
      {
        m_ToyStash = m_ToyStash ?? GetComponentInChildren<BathToyStash>();
        return m_ToyStash;
      }
    }

    private BathToyStash m_ToyStash;
  }
}
