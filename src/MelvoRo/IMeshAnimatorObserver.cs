namespace MelvoRo {
    /// <summary>
    /// Implemented by components that follow a MeshAnimator on the same GameObject.
    /// </summary>
    public interface IMeshAnimatorObserver {
        void OnMeshAnimatorJump(MeshAnimator animator);
        void OnMeshAnimatorPlay(MeshAnimator animator);
        void OnMeshAnimatorStop(MeshAnimator animator);
    }
}
