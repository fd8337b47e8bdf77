/*
 * When an animation restarts: never, if new, if complete, or always.
 */
namespace Shipwreck.Graphics
{
	public enum AnimationResetOption
	{
		DontReset,
		ResetIfNew,
		ResetIfComplete,
		ResetAlways
	}
}
