namespace BabyPuppet
{
    /// <summary>
    /// The babies a player can pick. Numbered from 0 without gaps: a random baby is picked by index.
    /// </summary>
    public enum BabyName
    {
        Robin,
        Harvey
    }
}
