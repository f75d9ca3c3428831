namespace BabyPuppet
{
    // Indexes each FaceExpression's serialized list of part animations: keep the order.
    public enum FacePartKey
    {
        EyeLeft,
        EyeRight,
        Hair,
        Mouth,
        Nose,
        WhiskerLeft,
        WhiskerRight
    }
}
