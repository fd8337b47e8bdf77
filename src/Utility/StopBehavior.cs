/*
 * How a tween stops: left as is, or forced to complete.
 */
namespace Shipwreck.Utility
{
	public enum StopBehavior
	{
		AsIs,
		ForceComplete
	}
}
