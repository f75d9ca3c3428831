/*
 * A two-valued state; Off is 0, so it is the default.
 */
namespace Babies.Play
{
	public enum BombState
	{
		Off,
		On
	}
}
