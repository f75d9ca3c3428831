/*
 * Component pool for hose splash particles, with no behaviour of its own.
 */
using UnityEngine;
using TalveLio;

namespace Babies.Bath {

    public class HoseSplashParticlePool : AbstractComponentPool<HoseSplashParticle> {}
}
