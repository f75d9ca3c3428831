namespace BabyPuppet
{
    // How Puppet.ApplyMoodChange moves the mood.
    public enum MoodChange
    {
        StepDown,
        StepUp,
        StepRandom,
        PolarRandom,
        Random,
        Flip
    }
}
