/*
 * Tween states: running, paused or stopped.
 */
namespace Shipwreck.Utility
{
	public enum TweenState
	{
		Running,
		Paused,
		Stopped
	}
}
