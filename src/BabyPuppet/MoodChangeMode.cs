namespace BabyPuppet
{
    // Relative (the default) applies the behaviour's MoodChange by its probability; Absolute sets
    // the mood to the behaviour's MoodValue.
    public enum MoodChangeMode
    {
        Relative,
        Absolute
    }
}
