namespace BabyPuppet
{
    // Numbered 0..4 with Neutral = 2 in the middle: the code does arithmetic on the values, and
    // serialized lists of expressions are indexed by them.
    public enum MoodKey
    {
        VeryLow = 0,
        Low = 1,
        Neutral = 2,
        High = 3,
        VeryHigh = 4
    }
}
