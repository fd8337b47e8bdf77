/*
 * Random helpers over one shared System.Random. Every float helper derives from NextFloat, which
 * is in [0, 1).
 */
using Microsoft.Xna.Framework;

namespace Shipwreck.Utility
{
	public static class Random
	{
		private static readonly System.Random random = new System.Random();

		/// <summary>
		/// max is exclusive, as in System.Random.
		/// </summary>
		public static int Next(int min, int max)
		{
			return random.Next(min, max);
		}

		public static float NextFloat()
		{
			return random.NextSingle();
		}

		public static float NextFloat(float max)
		{
			return NextFloat() * max;
		}

		public static float NextFloat(float min, float max)
		{
			// Scales the unit draw into [min, max): min 2, max 6 and a draw of 0.5 give 4.
			return min + NextFloat() * (max - min);
		}

		public static bool Chance()
		{
			return Chance(0.5f);
		}

		public static bool Chance(float probability)
		{
			// A draw below the probability counts as success, so 0 never succeeds and 1 always
			// does.
			return NextFloat() < probability;
		}

		public static Vector2 NextUnitVector()
		{
			// The angle is uniform in [0, 2π), giving a direction of length 1.
			return Vector2Ex.FromAngle(NextFloat(MathHelper.TwoPi));
		}

		public static Vector2 PointInRegion(Rectangle region)
		{
			return new Vector2(NextFloat(region.Left, region.Right), NextFloat(region.Top, region.Bottom));
		}
	}
}
