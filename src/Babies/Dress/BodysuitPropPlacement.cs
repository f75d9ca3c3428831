namespace Babies.Dress {
    // The parity picks the side: even values sit on the +z side of the suit (behind it, seen from
    // the camera), odd values on the -z side.
    public enum BodysuitPropPlacement {
        Behind,
        InFront
    }
}
