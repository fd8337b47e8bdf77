/*
 * Four directions, with Down first, so Down is the default value.
 */
namespace Shipwreck
{
	public enum Direction
	{
		Down,
		Up,
		Right,
		Left
	}
}
