/*
 * Fixed sizes: a screen is 11 by 9 tiles, and each tile is 16 pixels square.
 */
using Microsoft.Xna.Framework;

namespace Shipwreck.Maps
{
	public static class MapConstants
	{
		public const int ScreenHeight = 9;
		public const int ScreenWidth = 11;
		public const int TileSize = 16;
		public static readonly Vector2 ScreenSize = new Vector2(ScreenWidth, ScreenHeight);
	}
}
