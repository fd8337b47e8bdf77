/*
 * Which device gave input last: keyboard or gamepad.
 */
namespace Shipwreck.Input
{
	public enum LastInputType
	{
		Keyboard,
		Gamepad
	}
}
