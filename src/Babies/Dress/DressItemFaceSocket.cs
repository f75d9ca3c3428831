/*
 * A socket that finds the FaceOverlay in its parents and exposes that overlay's Face, or null when
 * there is no overlay.
 */
using BabyPuppet;
using UnityEngine;


namespace Babies.Dress
{
    public class DressItemFaceSocket : DressItemSocket
    {
        BabyPuppet.FaceOverlay m_FaceOverlay;

        public BabyPuppet.Face Face {
            get {
                return FaceOverlay ? FaceOverlay.Face : null;
            }
        }

        public BabyPuppet.FaceOverlay FaceOverlay {
            get {
                // Searches the parents until an overlay has been found, then reuses it.
                m_FaceOverlay = m_FaceOverlay ?? GetComponentInParent<FaceOverlay>();

                return m_FaceOverlay;
            }
        }

    }
}
