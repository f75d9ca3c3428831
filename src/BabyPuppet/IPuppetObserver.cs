/*
 * Callbacks for when a Puppet is poked and when a body or face behaviour completes.
 */
namespace BabyPuppet
{
    public interface IPuppetObserver
    {
        void OnPokePuppet(Puppet puppet);
        void OnBodyBehaviourComplete(BodyBehaviour behaviour);
        void OnFaceBehaviourComplete(FaceBehaviour behaviour);
    }
}
