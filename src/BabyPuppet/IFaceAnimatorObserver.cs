/*
 * Callbacks about one FaceExpression: before its Out, before its In, and after its In ends.
 */
namespace BabyPuppet
{
    public interface IFaceAnimatorObserver
    {
        void OnFaceExpressionWillPlayOut(FaceExpression expression);
        void OnFaceExpressionWillPlayIn(FaceExpression expression);
        void OnFaceExpressionDidFinishIn(FaceExpression expression);
    }
}
