/*
 * HUD phases: closed, opening, open and closing.
 */
namespace Shipwreck.Layers
{
	public enum HUDState
	{
		Closed,
		Opening,
		Open,
		Closing
	}
}
