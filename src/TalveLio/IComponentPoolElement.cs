namespace TalveLio
{
	public interface IComponentPoolElement
	{
		// Called after the element has left the pool and is active.
		void OnDepool(IComponentPool pool);
		// Called before the element goes back into the pool.
		void OnRepool(IComponentPool pool);
	}
}
