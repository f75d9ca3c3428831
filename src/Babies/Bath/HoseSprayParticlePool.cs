/*
 * Component pool for hose spray particles, with no behaviour of its own.
 */
using UnityEngine;
using TalveLio;

namespace Babies.Bath {

    public class HoseSprayParticlePool : AbstractComponentPool<HoseSprayParticle> {}
}
