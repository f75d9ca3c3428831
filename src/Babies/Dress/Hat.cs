/*
 * A dress item that can hide the baby's hair while it sits on a face socket and shows the hair
 * again when it is removed. Over any other socket type, Face is null and the hair is left alone.
 */
using BabyPuppet;
using UnityEngine;

namespace Babies.Dress
{
    public class Hat : DressItem
    {
        [SerializeField] [Header("Hair")] public bool ShouldHideHair;

        BabyPuppet.Face Face {
            get {
                return FaceSocket ? FaceSocket.Face : null;
            }
        }

        DressItemFaceSocket FaceSocket {
            get {
                return Socket as DressItemFaceSocket;
            }
        }

        public override void AttachToSocket(DressItemSocket socket)
        {
            base.AttachToSocket(socket);

            if (ShouldHideHair) {
                SetHairVisible(false);
            }
        }

        public override void RemoveFromSocket()
        {
            // Runs before the base call because Face depends on Socket, which the base method
            // clears.
            SetHairVisible(true);

            base.RemoveFromSocket();
        }

        void SetHairVisible(bool value)
        {
            if (Face) {
                var hair = Face.GetPart(FacePartKey.Hair);

                if (hair) {
                    // Only the hair renderer is switched, so the part keeps its state and simply
                    // stops drawing.
                    hair.Renderer.enabled = value;
                }
            }
        }
    }
}
