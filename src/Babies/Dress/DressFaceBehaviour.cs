/*
 * Makes the followed face nod or shake by adding a sine offset to its target point. The offset is
 * vertical (a nod) when the mood value is above 2 and horizontal (a shake) otherwise. Its
 * amplitude is eased by how far the mood value is from 2, times the puppet's panic level.
 */
using UnityEngine;
using SagoEasing;
using BabyPuppet;

namespace Babies.Dress
{
    public class DressFaceBehaviour : FollowFaceBehaviour
    {
        protected override Vector2 TargetPointOffset {
            get {
                // Centres the mood's integer value on 2 in half steps: 4 gives 1 and 3 gives 0.5,
                // while 2 gives 0 and takes the horizontal branch.
                var m = ((int)Puppet.Mood - 2) / 2f;
                var p = Puppet.PanicLevel;

                return (m > 0f ? CalculateYesOffset(m * p) : CalculateNoOffset(m * p));
            }
        }

        Vector2 CalculateYesOffset(float t)
        {
            const float maxMagnitude = 0.75f;
            const float maxFrequency = 2.5f;

            var p = Sine.EaseInOut(0f, 1f, t);
            // At 2.5 cycles per second of Time.time the nod repeats every 0.4 seconds, peaking at
            // 0.75 units when the eased t is 1.
            var offset = p * maxMagnitude * Mathf.Sin(maxFrequency * 2f * Mathf.PI * Time.time) * Vector2.up;

            return offset;
        }

        Vector2 CalculateNoOffset(float t)
        {
            const float maxMagnitude = 1.5f;
            const float maxFrequency = 3f;

            var p = Sine.EaseInOut(0f, 1f, t);
            // The shake is faster and wider, at 3 cycles per second with a 1.5 unit peak.
            var offset = p * maxMagnitude * Mathf.Sin(maxFrequency * 2f * Mathf.PI * Time.time) * Vector2.right;

            return offset;
        }
    }
}
