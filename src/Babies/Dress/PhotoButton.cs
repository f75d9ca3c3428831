/*
 * A round button that springs into view and fires a callback when pressed. Start collapses it to
 * scale 0, and since ScaleTarget starts at 0 it stays hidden until Reveal stores the callback and
 * sets the target to 1. From then on, each touch down plays the photo sound and invokes the
 * callback; the other touch events do nothing.
 */
using UnityEngine;

namespace Babies.Dress
{
    public class PhotoButton : MonoBehaviour, SagoTouch.ITouchAreaObserver
    {
        [SerializeField][Header("Scale")][Range(0, 0.5f)] public float ScaleStrength = 0.15f;
        [SerializeField] [Range(0, 0.5f)] public float ScaleDamping = 0.25f;

        SagoTouch.TouchArea m_TouchArea;
        Transform m_Transform;

        /// <summary>
        /// Null until Reveal, which makes touches on the still-hidden button do nothing.
        /// </summary>
        System.Action FireAction {
            get; set;
        }

        public SagoTouch.TouchArea TouchArea {
            get {
                if (!m_TouchArea) {
                    m_TouchArea = GetComponent<SagoTouch.TouchArea>();
                }

                return m_TouchArea;
            }
        }

        public Transform Transform {
            get {
                if (!m_Transform) {
                    m_Transform = GetComponent<Transform>();
                }

                return m_Transform;
            }
        }

        float Scale {
            get {
                return Transform.localScale.x;
            }
            set {
                Transform.localScale = value * Vector3.one;
            }
        }

        float ScaleTarget {
            get; set;
        }

        float ScaleVelocity {
            get; set;
        }

        public void Reveal(System.Action fireAction)
        {
            FireAction = fireAction;
            ScaleTarget = 1f;
        }

        public void OnTouchCancelled(SagoTouch.TouchArea touchArea, SagoTouch.Touch touch)
        {
        }

        public void OnTouchDown(SagoTouch.TouchArea touchArea, SagoTouch.Touch touch)
        {
            if (FireAction != null) {
                // The sound plays before the callback runs, on every press after Reveal.
                DressSoundController.Instance.TakePhoto();
                FireAction();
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

        void Start()
        {
            // Together with ScaleTarget's default of 0, this keeps the button collapsed until
            // Reveal.
            Scale = 0f;
        }

        void Update()
        {
            UpdateScale();
        }

        void UpdateScale()
        {
            // Same damped spring as DressItem: from 0 toward 1 with the default settings, the
            // first frame gives a velocity of 0.1125 and a scale of 0.1125, then the scale
            // overshoots and settles at 1.
            ScaleVelocity += ScaleStrength * (ScaleTarget - Scale);
            ScaleVelocity *= Mathf.Clamp01(1f - ScaleDamping);

            Scale += ScaleVelocity;
        }
    }
}
