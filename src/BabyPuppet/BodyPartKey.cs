namespace BabyPuppet
{
    // Stored in body parts and animation curves: keep the order.
    public enum BodyPartKey
    {
        Head,
        Torso,
        ArmLeft,
        ArmRight,
        LegLeft,
        LegRight
    }
}
