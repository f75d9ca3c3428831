/*
 * Forward is 0, so it is the default; Reverse is the only other direction.
 */
namespace MelvoRo {
    public enum MeshAnimatorDirection {
        Forward,
        Reverse
    }
}
