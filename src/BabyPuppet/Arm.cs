/*
 * A BodyPart whose ApplySocket, also exposed in the inspector context menu, only calls the base.
 */
using TalveLio;
using UnityEngine;

namespace BabyPuppet
{
    public class Arm : BodyPart
    {
        #region Overrides

        [ContextMenu("ApplySocket")]
        public override void ApplySocket()
        {
            base.ApplySocket();
        }

        #endregion
    }
}
