/*
 * Makes the puppet's face nod or shake its head by offsetting the point the face follows, based on
 * the puppet's mood and panic level.
 */
using BabyPuppet;
using UnityEngine;

namespace Babies.Drink
{
    public class DrinkFaceBehaviour : BabyPuppet.FollowFaceBehaviour
    {
        protected override Vector2 TargetPointOffset {
            get {
                var maxMoodAngle = ((int)Puppet.Mood - 2) / 2f; // -1 - 1
                var panicLevel = Puppet.PanicLevel;
                // A mood above the middle value nods and any other shakes; the swing grows with
                // mood distance times panic. For example, mood 4 maps to 1 and nods at full
                // amplitude when panic is 1.
                return maxMoodAngle > 0 ? CalculateYesOffset(maxMoodAngle * panicLevel) : CalculateNoOffset(maxMoodAngle * panicLevel);
            }
        }

        private Vector2 CalculateYesOffset(float t)
        {
            var maxAmp = 0.75f;
            var freq = 2.5f;
            var amp = SagoEasing.Sine.EaseInOut(0, 1, t);
            // Bobs 0.75 units up and down 2.5 times per second, scaled by an eased t; the shake
            // below swings 1.5 units sideways 3 times per second.
            var offset = amp * maxAmp * Mathf.Sin(freq * 2f * Mathf.PI * Time.time) * Vector2.up;
            return offset;
        }

        private Vector2 CalculateNoOffset(float t)
        {
            var maxAmp = 1.5f;
            var freq = 3f;
            var amp = SagoEasing.Sine.EaseInOut(0, 1, t);
            var offset = amp * maxAmp * Mathf.Sin(freq * 2f * Mathf.PI * Time.time) * Vector2.right;
            return offset;
        }
    }
}
