/*
 * Three states in order; Idle is 0 and the default.
 */
namespace Babies.Swing {
    public enum SwingSeedState {
        Idle,
        Hit,
        Respawn
    }
}
