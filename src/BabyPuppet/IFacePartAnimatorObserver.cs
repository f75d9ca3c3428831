/*
 * Callbacks for when a FacePartAnimator finishes its Out or its In.
 */
namespace BabyPuppet
{
    public interface IFacePartAnimatorObserver
    {
        void OnFacePartAnimatorDidFinishOut(FacePartAnimator animator);
        void OnFacePartAnimatorDidFinishIn(FacePartAnimator animator);
    }
}
