/*
 * Typed tween that adds a current value and Start over a duration.
 */
namespace Shipwreck.Utility
{
	public interface ITween<T> : ITween
		where T : struct
	{
		T CurrentValue { get; }

		void Start( T start, T end, int duration, ScaleFunc scaleFunc );
	}
}
