using MelvoRo;

namespace Babies.Swing {
    /// <summary>
    /// A balloon colour: its idle and popping animations.
    /// </summary>
    [System.Serializable]
    public class SwingBalloonColor {
        public MeshAnimation Idle;
        public MeshAnimation Hit;
    }
}
