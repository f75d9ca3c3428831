/*
 * Splash particle that grows from zero to its initial BaseScale, shrinks back to zero, then
 * returns itself to its pool.
 */
using UnityEngine;

namespace Babies.Bath {

    public class HoseSplashParticle : TubSplashParticle {

        public float TargetScale { get; set; }
        private bool ShouldRepool { get; set; }

        protected override void Init() {
            base.Init();

            ShouldRepool = false;

            TargetScale = BaseScale;
            BaseScale = 0f;
            ApplyScale();
        }

        protected override void UpdateScale() {
            UpdateBaseScale();
            base.UpdateScale();
        }

        private void UpdateBaseScale() {

            // Each frame closes 20 percent of the gap, so with a target of 1 the scale goes 0.2,
            // 0.36, 0.49 and on. Within 0.1 of it the target flips to 0, and once near 0 the
            // particle is marked for repooling.
            var error = TargetScale - BaseScale;
            if (Mathf.Abs(error) < ScaleTolerance) {
                if (TargetScale == 0f) {
                    ShouldRepool = true;
                } else {
                    TargetScale = 0f;
                }
            }

            BaseScale += ScaleResponse * (TargetScale  - BaseScale);
        }

        private float ScaleTolerance {
            get { return 0.1f; }
        }

        private float ScaleResponse {
            get { return 0.2f; }
        }

        protected override void UpdateRepool() {
            if (ShouldRepool) {
                Pool.Repool(this);
            }
        }
    }
}
