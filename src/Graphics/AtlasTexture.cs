/*
 * Locates one tile-sized frame within SourceRectangle of a shared texture, numbering frames row by
 * row from the top left; only regions flagged as tilemaps may be sliced.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Maps;

namespace Shipwreck.Graphics
{
    public class AtlasTexture
    {
        public bool IsTilemap;
        public Rectangle SourceRectangle;
        public Texture2D Texture;

        public Rectangle GetFrameRect(int frame)
        {
            if (!IsTilemap)
                throw new System.InvalidOperationException();

            if (frame == 0)
                return new Rectangle(SourceRectangle.X, SourceRectangle.Y, MapConstants.TileSize, MapConstants.TileSize);

            // With SourceRectangle four tiles wide, frame 6 gives row 1, column 2, so the frame
            // starts two tiles right of and one tile below the region's corner.
            var tilesPerRow = SourceRectangle.Width / MapConstants.TileSize;
            var row = frame / tilesPerRow;
            var col = frame - (row * tilesPerRow);

            return new Rectangle(
                SourceRectangle.X + (col * MapConstants.TileSize),
                SourceRectangle.Y + (row * MapConstants.TileSize),
                MapConstants.TileSize,
                MapConstants.TileSize
            );
        }
    }
}
