/*
 * Each function maps linear progress to an eased fraction, which Tween passes to its lerp.
 */
using System;

namespace Shipwreck.Utility
{
	/// <summary>
	/// Easing functions usable as ScaleFunc: each maps progress 0 to 0 and 1 to 1.
	/// </summary>
	public static class ScaleFuncs
	{
		public static float Linear(float progress)
		{
			return progress;
		}

		public static float QuadraticEaseIn(float progress)
		{
			return progress * progress;
		}

		public static float QuadraticEaseOut(float progress)
		{
			// At 0.5 this gives 0.75, so most of the change happens early.
			return progress * (2f - progress);
		}

		public static float CubicEaseIn(float progress)
		{
			return progress * progress * progress;
		}

		public static float CubicEaseOut(float progress)
		{
			float f = progress - 1f;
			return f * f * f + 1f;
		}

		public static float CubicEaseInOut(float progress)
		{
			// Both halves give 0.5 at progress 0.5: 4 × 0.125 below, and 0.5 × (−1) + 1 above.
			if (progress < 0.5f)
				return 4f * progress * progress * progress;
			float f = 2f * progress - 2f;
			return 0.5f * f * f * f + 1f;
		}

		public static float QuarticEaseInOut(float progress)
		{
			// Both halves meet at 0.5: 8 × 0.0625 below, and 1 − 8 × 0.0625 above.
			if (progress < 0.5f)
				return 8f * progress * progress * progress * progress;
			float f = progress - 1f;
			return 1f - 8f * f * f * f * f;
		}

		public static float SineEaseOut(float progress)
		{
			// Quarter sine wave; 0.5 gives about 0.707.
			return (float)Math.Sin(progress * Math.PI / 2);
		}
	}
}
