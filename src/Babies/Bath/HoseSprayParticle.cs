/*
 * Spray droplet whose Init sets its velocity to StartSpeed straight down, so each reuse starts
 * with the same downward motion.
 */
using UnityEngine;
using Random = UnityEngine.Random;
using Babies.Utils;

namespace Babies.Bath {

    public class HoseSprayParticle : TubSplashParticle {

        public Vector2 StartVelocity {
            get { return StartSpeed * Vector3.down; }
        }

        [Range(0f, 0.1f)]
        [Header("Spray")]
        public float StartSpeed;

        protected override void Init() {
            base.Init();
            Velocity = StartVelocity;
        }
    }
}
