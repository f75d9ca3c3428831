/*
 * Plays the bath's sound effects by clip name from a child AudioSet and exposes itself through a
 * static Instance while enabled, so callers need one enabled instance in the scene. The scrub loop
 * runs continuously and only its volume changes: Scrub sets a target and Update eases toward it.
 */
using SagoAudio;
using UnityEngine;

namespace Babies.Bath
{
  public class BathSoundController : MonoBehaviour
  {
    public static BathSoundController Instance { get; private set; }

    public Transform Transform
    {
      get
      {
        m_Transform = m_Transform ?? GetComponent<Transform>();
        return m_Transform;
      }
    }

    public AudioSet AudioSet
    {
      get
      {
        m_AudioSet = m_AudioSet ?? GetComponentInChildren<AudioSet>();
        return m_AudioSet;
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private Transform m_Transform;
    private AudioSet m_AudioSet;
    private AudioPlayer ScrubPlayer
    {
      get
      {
        // Created silent on first access; since Update touches it every frame, the loop starts on
        // the first frame and is recreated if the player is gone.
        if (!m_ScrubPlayer)
        {
          m_ScrubPlayer = AudioSet.Play("Scrub");
          m_ScrubPlayer.Volume = 0f;
          ScrubVolumeTarget = 0f;
        }
        return m_ScrubPlayer;
      }
    }
    private AudioPlayer m_ScrubPlayer;
    private AudioPlayer SprayPlayer { get; set; }
    private float ScrubVolumeTarget { get; set; }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private void OnEnable()
    {
      Instance = this;
    }

    private void OnDisable()
    {
      Instance = null;
    }

    private void Update()
    {
      UpdateScrubVolume();
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    public void DropToy()
    {
      AudioSet.Play("Drop Toy");
    }

    public void PickupToy()
    {
      AudioSet.Play("Pick Up Toy");
    }

    public void PickupSponge()
    {
      AudioSet.Play("Pick Up Sponge");
    }

    public void ToyEmerge()
    {
      AudioSet.Play("Toy Emerge");
    }

    public void StartHoseSpray()
    {
      if (!AudioSet.IsPlaying("Hose Spray"))
      {
        // A first grab fades the spray in; a grab while it still plays, such as during a fade-out,
        // ramps from the current volume back to full over 0.4 seconds.
        SprayPlayer = AudioSet.FadeIn("Hose Spray", 0.4f);
      }
      else
      {
        if (SprayPlayer)
        {
          SprayPlayer.FadeVolume(SprayPlayer.Volume, 1f, 0.4f);
        }
      }
    }

    public void StopHoseSpray()
    {
      if (AudioSet.IsPlaying("Hose Spray"))
      {
        AudioSet.FadeOut("Hose Spray", 0.4f);
      }
    }

    public void Scrub(float volumeTarget)
    {
      ScrubVolumeTarget = volumeTarget;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////

    private void UpdateScrubVolume()
    {
      float rate = 0.2f;
      // Each frame closes 20% of the gap: from 0 toward 1 the volume goes 0.2, 0.36, 0.488.
      ScrubPlayer.Volume += rate * (ScrubVolumeTarget - ScrubPlayer.Volume);
    }
  }
}
