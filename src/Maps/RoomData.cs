/*
 * A room with bounds in world space and on the map, plus feature flags.
 */
using Microsoft.Xna.Framework;

namespace Shipwreck.Maps
{
	public class RoomData
	{
		public bool BigHeart = false;
		public bool Boss = false;
		public bool Dark = false;
		public string Id = null;
		public Rectangle MapBounds;
		public bool Stairs = false;
		public Rectangle WorldBounds;
	}
}
