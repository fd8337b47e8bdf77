/*
 * Dialog display phases, from empty through animating and waiting to done.
 */
namespace Shipwreck.Script
{
	public enum DialogDisplayState
	{
		Empty,
		Animating,
		WaitingForNewLine,
		WaitingAtComplete,
		WaitingForChoice,
		DoneNextFrame,
		Done
	}
}
