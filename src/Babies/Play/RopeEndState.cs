/*
 * Two positions; Up is 0, so a new field reads Up.
 */
namespace Babies.Play
{
	public enum RopeEndState
	{
		Up,
		Down
	}
}
