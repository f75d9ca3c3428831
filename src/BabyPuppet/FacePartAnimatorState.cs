namespace BabyPuppet
{
    // A new animator starts Out, at rest: it has shown nothing yet, so its first PlayIn plays.
    public enum FacePartAnimatorState
    {
        Out,
        PlayingIn,
        In,
        Looping,
        PlayingOut
    }
}
