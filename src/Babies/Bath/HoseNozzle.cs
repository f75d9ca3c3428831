/*
 * Hose nozzle whose own Update is emptied, so HoseStreamController steps it once per frame through
 * ApplyUpdate: drag, gravity, the anchor's pull or tracking, velocity, then the rope is redrawn.
 */
using UnityEngine;
using SagoApp;
using SagoTouch;
using TalveLio;
using Babies.Utils;
using BabyPuppet;

namespace Babies.Bath {

    public class HoseNozzle : BathItem {

        [Header("Hose")]
        public HoseAnchor Anchor;
        public RopeDrawer Rope;

        public void ApplyUpdate() {

            UpdateDrag();
            ApplyGravity();
            ApplyHoseForce();
            ApplyVelocity();

            Rope.UpdateRope();
        }

        protected override void Update() {}

        private void ApplyHoseForce() {

            if (IsGrabbed) {
                Anchor.Track(this);
            } else {
                Anchor.ApplyForces(this);
            }
        }
    }
}
