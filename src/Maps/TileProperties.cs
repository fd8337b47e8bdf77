/*
 * Per-tile animation data: an animated flag and a NextIndex value.
 */
namespace Shipwreck.Maps
{
	public class TileProperties
	{
		public bool Animated = false;
		public int NextIndex;
	}
}
