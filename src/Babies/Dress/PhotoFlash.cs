/*
 * A full-screen flash whose alpha is shown at once and then faded out. Init hides the object and
 * disables the component. Reveal sets alpha to 1 and shows the object but keeps Update off, so the
 * flash holds steady. Fade records a start time and enables Update, which eases alpha from 1 to 0
 * over FadeDuration and calls Init again when finished.
 */
using UnityEngine;

namespace Babies.Dress
{
    public class PhotoFlash : MonoBehaviour
    {
        [SerializeField] [Range(0f, 3f)] public float FadeDuration;

        Renderer m_Renderer;
        Transform m_Transform;

        public float Alpha
        {
            get {
                return Material.color.a;
            }
            set {
                var color = Material.color;
                color.a = value;
                Material.color = color;
            }
        }

        public Material Material {
            get {
                // Renderer.material gives this renderer its own material instance, so alpha
                // changes do not reach other objects that share the asset.
                return Renderer.material;
            }
        }

        public Renderer Renderer {
            get {
                if (!m_Renderer) {
                    m_Renderer = GetComponent<Renderer>();
                }

                return m_Renderer;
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

        float FadeStartTime {
            get; set;
        }

        public void Init()
        {
            enabled = false;
            gameObject.SetActive(false);
        }

        public void Reveal()
        {
            Alpha = 1f;

            enabled = false;
            gameObject.SetActive(true);
        }

        public void Fade()
        {
            FadeStartTime = Time.time;
            enabled = true;
        }

        void Update()
        {
            UpdateFade();
        }

        void UpdateFade()
        {
            // Seconds since Fade as a 0 to 1 fraction: with a FadeDuration of 1, 0.5 seconds in
            // gives t 0.5 and an eased alpha of 0.5.
            var t  = Mathf.Clamp01((Time.time - FadeStartTime) / FadeDuration);

            Alpha = SagoEasing.Sine.EaseInOut(1f, 0f, t);

            // Clamp01 makes t exactly 1 once the duration has passed, so this check fires and the
            // flash hides itself.
            if (t == 1f) {
                Init();
            }
        }

    }
}
