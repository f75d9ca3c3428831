/*
 * Runs the photo sequence for the dress scene. RevealPhotoButton arms the button, and a press sets
 * a flag that LateUpdate turns into a photo. TakePhoto shows the flash and takes a screen-height
 * preview capture. When that completes, the preview is shown and a smaller capture is taken, which
 * replaces the active baby's stored photo and ends with the flash fading. Start must initialise
 * the preview and flash before any capture, because both are hidden there.
 */
using Babies.Activity;
using BabyPuppet;
using UnityEngine;
using Babies.World;

namespace Babies.Dress
{
    public class PhotoController : MonoBehaviour
    {
        PhotoButton m_Button;
        PhotoCamera m_Camera;
        PhotoPreview m_Preview;
        PhotoFlash m_Flash;

        BabyName ActiveBaby {
            get {
                // The active baby decides whose stored photo is replaced.
                return ActivityBabyChooser.ActiveBaby;
            }
        }

        PhotoButton Button {
            get {
                if (!m_Button) {
                    m_Button = GetComponentInChildren<PhotoButton>();
                }

                return m_Button;
            }
        }

        PhotoCamera Camera {
            get {
                if (!m_Camera) {
                    m_Camera = GetComponentInChildren<PhotoCamera>();
                }

                return m_Camera;
            }
        }

        bool IsArmed {
            get; set;
        }

        PhotoPreview Preview {
            get {
                if (!m_Preview) {
                    m_Preview = GetComponentInChildren<PhotoPreview>();
                }

                return m_Preview;
            }
        }

        PhotoFlash Flash {
            get {
                if (!m_Flash) {
                    m_Flash = GetComponentInChildren<PhotoFlash>();
                }

                return m_Flash;
            }
        }

        public void RevealPhotoButton()
        {
            Button.Reveal(OnPhotoButtonFire);
        }

        void Start()
        {
            Preview.Init();
            Flash.Init();
        }

        void LateUpdate()
        {
            // The press only sets a flag, and the capture starts in LateUpdate after the frame's
            // Update calls; the flag is cleared first, so each press gives one capture.
            if (IsArmed) {
                IsArmed = false;
                TakePhoto();
            }
        }

        void OnPhotoButtonFire()
        {
            IsArmed = true;
        }

        void TakePhoto()
        {
            // The flash is made visible at full alpha before capturing and faded only after the
            // second photo completes.
            Flash.Reveal();
            TakePreviewPhoto();
        }

        void TakePreviewPhoto()
        {
            Camera.TakePhoto(PreviewPhotoSize, OnPreviewPhotoComplete);
        }

        void OnPreviewPhotoComplete(Texture photo)
        {
            Preview.Reveal(photo);

            // The second capture is chained here, so it starts only after the preview photo is
            // done.
            Camera.TakePhoto(WorldPhotoSize, OnWorldPhotoComplete);
        }

        void OnWorldPhotoComplete(Texture photo)
        {
            var oldPhoto = BabyPhoto.GetPhoto(ActiveBaby);
            BabyPhoto.SetPhoto(ActiveBaby, photo);
            // The replaced texture is destroyed after the new one is stored, so the baby photo
            // keeps only one texture alive.
            Destroy(oldPhoto);
            
            Flash.Fade();
        }

        int PreviewPhotoSize {
            get {
                return Screen.height;
            }
        }

        int WorldPhotoSize {
            get {
                // For example, a 1080 pixel tall screen gives 432, and 1081 gives 432.4, rounded
                // up to 433.
                return Mathf.CeilToInt(0.4f * Screen.height);
            }
        }

    }
}
