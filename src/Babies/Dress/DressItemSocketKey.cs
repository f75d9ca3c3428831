namespace Babies.Dress {
    // Bit flags: an item's SocketKeys mask is tested against a socket's key with a bitwise and.
    [System.Flags]
    public enum DressItemSocketKey {
        Hat = 1 << 0,
        Top = 1 << 1
    }
}
