/*
 * Plays the diaper scene's named sounds through a child AudioSet. A static Instance is set on
 * enable and cleared on disable, so callers need this object active. Tissue speed reported during
 * a frame is summed. Each Update turns that sum into a target wipe volume, moves the playing wipe
 * sound toward it, and resets the sum.
 */
using UnityEngine;
using SagoAudio;

namespace Babies.Diaper
{
    public class DiaperSoundController : MonoBehaviour
    {
		#region Singleton
        public static DiaperSoundController Instance { get; private set; }

        void OnEnable()
        {
            Instance = this;
        }

        void OnDisable()
        {
            Instance = null;
        }
		#endregion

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

        public void UpdateTissueSpeed(float speed)
        { 
            // Several calls in one frame add up before the next volume update reads the total.
            TotalTissueSpeed += speed; 
        }

        float TotalTissueSpeed { get; set; }
        AudioPlayer WipeAudioPlayer { get; set; }
        float WipeVolume { get; set; }

        void Update()
        {
            UpdateWipeVolume();
        }

        public void GrabTissue()
        {
            this.AudioSet.Play("Grab Tissue");
        }

        public void TrashcanOpen()
        {
            this.AudioSet.Play("Trash Open");
        }

        public void TrashcanClose()
        {
            this.AudioSet.Play("Trash Close");
        }

        public void HugbotIn()
        {
            this.AudioSet.Play("Hugbot");
        }

        public void HugbotOut()
        {
        }
        
        public void DisposeOfTissue()
        {
            this.AudioSet.Play("Tissue Crumple");
        }
        
        public void DisposeOfDirtyDiaper()
        {
            this.AudioSet.Play("Trash Drop Item");
        }
        
        public void GrabDirtyDiaper()
        {
            this.AudioSet.Play("Grab Dirty Diaper");
        }

        public void WipeProgress()
        {
            // Wipe is restarted only when not already playing, and a new player begins at the last
            // smoothed volume.
            if (!AudioSet.IsPlaying("Wipe"))
            {
            	WipeAudioPlayer = this.AudioSet.Play("Wipe");
                WipeAudioPlayer.Volume = WipeVolume;
            }
        }

        public void StainSparklyClean()
        {
            this.AudioSet.Play("Sparkle");
        }

        public void ThrowAway()
        {
            this.AudioSet.Play("Throw Away");
        }

        public void NewDiaper()
        {
            this.AudioSet.Play("New Diaper");
        }

        void UpdateWipeVolume()
        {
            // The total is only reset while a wipe player exists, so speed reported before the
            // first wipe keeps accumulating.
            if (WipeAudioPlayer)
            {
                // Each frame closes 30% of the gap: from 0 toward 1 the volume goes 0.3, 0.51,
                // 0.657.
                WipeVolume += WipeVolumeResponse * (TargetWipeVolume - WipeVolume);
                WipeAudioPlayer.Volume = WipeVolume;
                TotalTissueSpeed = 0f;
            }
        }

        float TargetWipeVolume
        {
            get
            {
                // A summed speed of 0.015 gives a ratio of 0.5 and a volume of 0.5. A speed of
                // 0.03 or more gives full volume.
                return SagoEasing.Sine.EaseInOut(0f, 1f, Mathf.Clamp01(TotalTissueSpeed / MaxTissueSpeed));
            }
        }

        float MaxTissueSpeed { get { return 0.03f; } }
        float WipeVolumeResponse { get { return 0.3f; } }

		Transform m_Transform;
		AudioSet m_AudioSet;
    }
}
