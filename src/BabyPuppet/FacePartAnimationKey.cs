namespace BabyPuppet
{
    // Indexes the serialized mesh and marker animation lists of a FacePartAnimation: keep the order.
    public enum FacePartAnimationKey
    {
        In,
        Loop,
        Out
    }
}
