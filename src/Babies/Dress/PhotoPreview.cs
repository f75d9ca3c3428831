/*
 * Shows a captured photo at the world origin and, on a touch, wipes it back to its resting place
 * before hiding it. Init must run before Reveal, because Init records the current position as
 * WipePosition. Reveal moves the preview to the origin, shows it and hands the texture to
 * PhotoPreviewImage. A touch starts the wipe and plays a sound. Update then eases the position
 * back over WipeDuration and calls Init at the end.
 */
using UnityEngine;

namespace Babies.Dress
{
    public class PhotoPreview : MonoBehaviour, SagoTouch.ITouchAreaObserver
    {
        [SerializeField] [Range(0f, 2f)] public float WipeDuration;

        PhotoPreviewImage m_Image;
        SagoTouch.TouchArea m_TouchArea;
        Transform m_Transform;

        public Transform Transform {
            get {
                // The lookup runs until a Transform is found, then the cached one is reused.
                m_Transform = m_Transform ?? GetComponent<Transform>();

                return m_Transform;
            }
        }

        PhotoPreviewImage Image {
            get {
                m_Image = m_Image ?? GetComponentInChildren<PhotoPreviewImage>();

                return m_Image;
            }
        }

        bool IsWipeEnabled {
            get; set;
        }

        Vector2 Position {
            get {
                return Transform.position;
            }
            set {
                Transform.position = (Vector3)value + Transform.position.z * Vector3.forward;
            }
        }

        Vector2 WipePosition {
            get; set;
        }

        Vector2 RevealPosition {
            get {
                // Photos are revealed at the world origin.
                return Vector2.zero;
            }
        }

        SagoTouch.TouchArea TouchArea {
            get {
                m_TouchArea = m_TouchArea ?? GetComponent<SagoTouch.TouchArea>();

                return m_TouchArea;
            }
        }

        float WipeStartTime {
            get; set;
        }

        public void Init()
        {
            IsWipeEnabled = false;

            gameObject.SetActive(false);

            // When called at the end of a wipe, the position already equals WipePosition, so the
            // stored rest point stays the same.
            WipePosition = Position;
        }

        public void Reveal(Texture texture)
        {
            IsWipeEnabled = false;
            Position = RevealPosition;

            gameObject.SetActive(true);

            Image.SetTexture(texture);
        }

        public void OnTouchCancelled(SagoTouch.TouchArea touchArea, SagoTouch.Touch touch)
        {
        }

        public void OnTouchDown(SagoTouch.TouchArea touchArea, SagoTouch.Touch touch)
        {
            // Touches during a running wipe are ignored, so the sound and start time are set once
            // per wipe.
            if (!IsWipeEnabled) {
                DressSoundController.Instance.PhotoOut();
                IsWipeEnabled = true;
                WipeStartTime = Time.time;
            }
        }

        public void OnTouchEnter(SagoTouch.TouchArea touchArea, SagoTouch.Touch touch)
        {
        }

        public void OnTouchExit(SagoTouch.TouchArea touchArea, SagoTouch.Touch touch)
        {
        }

        public void OnTouchUp(SagoTouch.TouchArea touchArea, SagoTouch.Touch touch)
        {
        }

        void Update()
        {
            UpdateWipe();
        }

        void UpdateWipe()
        {
            if (IsWipeEnabled) {
                // With a WipeDuration of 1, t reaches 1 one second after the touch.
                var t = Mathf.Clamp01((Time.time - WipeStartTime) / WipeDuration);

                // Back easing overshoots the ends, so the photo pulls back past the origin before
                // sliding to WipePosition.
                Position = SagoEasing.Back.EaseInOut(RevealPosition, WipePosition, t);

                if (t == 1f) {
                    // At the end the preview hides itself and is ready for the next Reveal.
                    Init();
                }
            }
        }

    }
}
