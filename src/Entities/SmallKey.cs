/*
 * A collectible key that adds one to the current dungeon's small-key count when picked up. The
 * parameterless constructor builds the sprite and a collider list made of a sprite collider and a
 * 6x6 rectangle. The map constructor chains to it, stores the map id and places the key at the
 * centre of its map bounds. Keys that came from the map report their removal to the map state when
 * collected.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    class SmallKey : PickupItem
    {
        readonly string mapId;
        
        [MapConstructor]
        public SmallKey(string id, Rectangle bounds)
            : this()
        {
            this.mapId = id;
            this.Reset(bounds.Center.ToVector2(), 0, Vector2.Zero, false);
        }

        public SmallKey()
        {
            this.Name = "Small Key";
            var atlasTexture = TextureDB.GetTexture("small_key");
            
            this.Graphic = new Sprite(atlasTexture.Texture)
            {
                SourceRect = atlasTexture.SourceRectangle,
                Origin = new Point(8, 8)
            };

            RectangleCollider rectangleCollider;
            this.Collider = new ColliderList(
                this.spriteCollider = new SpriteCollider(this.Graphic as Sprite),
                rectangleCollider = new RectangleCollider(new Rectangle(-3, -3, 6, 6))
            );
            // Queries use only the small 6x6 rectangle, not the sprite-shaped collider.
            this.QueryCollider = rectangleCollider;
        }

        protected override void OnPickedUp()
        {
            GameStateManager.CurrentState.DungeonState.SmallKeys++;

            // Keys built with the parameterless constructor have no map id, so there is no map
            // entry to mark as removed.
            if (!string.IsNullOrEmpty(this.mapId))
            {
                GameStateManager.CurrentState.MapState.EntityRemoved(this.mapId);
            }
        }
    }
}
