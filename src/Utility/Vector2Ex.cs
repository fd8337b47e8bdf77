using System;
using Microsoft.Xna.Framework;

namespace Shipwreck.Utility
{
	public static class Vector2Ex
	{
		/// <summary>
		/// Radians from the positive X axis, so (0, 1), which points down the screen, gives Pi/2.
		/// </summary>
		public static float Angle(this Vector2 v)
		{
			return (float)Math.Atan2(v.Y, v.X);
		}

		public static Vector2 FromAngle(float radians)
		{
			return new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));
		}

		public static Vector2 NormalizedCopy(this Vector2 v)
		{
			return Vector2.Normalize(v);
		}

		public static Point ToPoint(Vector2 v)
		{
			return v.ToPoint();
		}
	}
}
