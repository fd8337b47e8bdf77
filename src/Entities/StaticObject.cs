/*
 * A solid, non-moving object placed from map data and drawn as one tile from a tileset. The low
 * flag chooses between the low and high collidable-object masks. The sprite is centred on the
 * entity's position, the centre of its map bounds. Its collision rectangle comes from the separate
 * boundsX, boundsY, boundsWidth and boundsHeight values, relative to that position.
 */
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Entities
{
    class StaticObject : Entity
    {
        [MapConstructor]
        public StaticObject(string id, Rectangle bounds, string tileset, int tile, int boundsX, int boundsY, int boundsWidth, int boundsHeight, bool low, int drawOrder = 0)
            : base()
        {
            this.Mask = low ? (int)Masks.CollidableObjectLow : (int)Masks.CollidableObjectHigh;

            this.Name = id;
            this.Position = bounds.Center.ToVector2();
            this.DrawOrder = drawOrder;

            Microsoft.Xna.Framework.Graphics.Texture2D texture;
            Rectangle sourceRect;
            TextureDB.Get(tileset, tile, out texture, out sourceRect);
            
            // The origin is half the tile size, using integer division. A 16x24 tile gets origin
            // (8, 12), so the tile is drawn centred on the position.
            this.Graphic = new Sprite(texture) { SourceRect = sourceRect, Origin = new Point(sourceRect.Width / 2, sourceRect.Height / 2) };
            this.Collider = new RectangleCollider(new Rectangle(boundsX, boundsY, boundsWidth, boundsHeight));
        }
    }
}
