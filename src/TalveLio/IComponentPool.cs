/*
 * Takes a pooled element back through Repool.
 */
namespace TalveLio
{
	public interface IComponentPool
	{
		void Repool(IComponentPoolElement element);
	}
}
