/*
 * Shows one frame of a tileset atlas as a static sprite placed at the bounds' top-left corner,
 * with no collision mask.
 */
using Shipwreck.Maps;
using Shipwreck.Physics;
using Shipwreck.Graphics;
using Microsoft.Xna.Framework;

namespace Shipwreck.Entities
{
	internal class TileObject : Entity
	{
		[MapConstructor]
		public TileObject(string id, Rectangle bounds, string tileset, int tile)
		{
			Name = id;
			Mask = (int)Masks.None;
			Position = new Vector2(bounds.X, bounds.Y);
			var atlasTexture = TextureDB.GetTexture(tileset);
			Graphic = new Sprite(atlasTexture.Texture) {SourceRect = atlasTexture.GetFrameRect(tile) };
		}
	}
}
