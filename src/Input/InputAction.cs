/*
 * Abstract game inputs: four directions, A, B, Start and Back.
 */
namespace Shipwreck.Input
{
	public enum InputAction
	{
		Up,
		Down,
		Left,
		Right,
		A,
		B,
		Start,
		Back
	}
}
