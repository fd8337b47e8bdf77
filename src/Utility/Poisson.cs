using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Shipwreck.Utility
{
	public static class Poisson
	{
		/// <summary>
		/// Random points in [min, max) no closer than minDistance to each other, at most maxPoints.
		/// Each kept point gets up to attempts tries to place a neighbour 1 to 2 minDistance away.
		/// </summary>
		public static List<Vector2> SampleRectangle(Vector2 min, Vector2 max, float minDistance, int attempts, int maxPoints)
		{
			var points = new List<Vector2>();
			var active = new List<Vector2>();

			var first = new Vector2(Random.NextFloat(min.X, max.X), Random.NextFloat(min.Y, max.Y));
			points.Add(first);
			active.Add(first);

			while (active.Count > 0 && points.Count < maxPoints)
			{
				int index = Random.Next(0, active.Count);
				bool placed = false;

				for (int i = 0; i < attempts && !placed; i++)
				{
					var candidate = active[index] + Random.NextUnitVector() * Random.NextFloat(minDistance, 2 * minDistance);
					if (candidate.X < min.X || candidate.X >= max.X || candidate.Y < min.Y || candidate.Y >= max.Y)
						continue;

					placed = points.TrueForAll(p => Vector2.Distance(p, candidate) >= minDistance);
					if (placed)
					{
						points.Add(candidate);
						active.Add(candidate);
					}
				}

				if (!placed)
					active.RemoveAt(index);
			}

			return points;
		}
	}
}
