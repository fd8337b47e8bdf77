/*
 * Marker entity holding a map rectangle that a Ghost finds by id and uses as its movement area.
 */
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Entities
{
	class GhostBounds : Entity
	{
		public readonly Rectangle Bounds;

		[MapConstructor]
		public GhostBounds(string id, Rectangle bounds)
		{
			Name = id;
			Position = bounds.Center.ToVector2();
			Bounds = bounds;
		}
	}
}
