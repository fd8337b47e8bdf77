/*
 * Untyped tween control: state, pause, resume, stop and update.
 */
namespace Shipwreck.Utility
{
	public interface ITween
	{
		TweenState State { get; }

		void Pause();
		void Resume();
		void Stop( StopBehavior stopBehavior );
		void Update();
	}
}
