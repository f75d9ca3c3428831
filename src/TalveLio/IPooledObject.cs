namespace TalveLio
{
	public interface IPooledObject
	{
		// Set by the pool that hands the object out, which takes it back in Destroy.
		GameObjectPool GameObjectPool { get; set; }
	}
}
