/*
 * Per-tile map record: tile and tileset indices, visibility, rotation and mirroring, plus a cached
 * source rectangle and texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shipwreck.Maps
{
	public struct TileData
	{
		public int               TileIndex;
		public int               TileSetIndex;
		public bool              Visible;
		public float             Rotation;
		public bool              MirrorX;
		public bool              MirrorY;
		public Rectangle         SourceRectCache;
		public Texture2D         TextureCache;
	}
}
