/*
 * Two motion keys; Swivel is 0, so it is the default.
 */
namespace BabyPuppet
{
    public enum BodyPartMotionKey
    {
        Swivel,
        Stretch
    }
}
