/*
 * A collectible bread that adds one to the saved bread count when picked up.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.State;

namespace Shipwreck.Entities;

internal class Bread : PickupItem
{
    public Bread()
    {
        Name = "Bread";
        AtlasTexture texture = TextureDB.GetTexture("bread");
        Graphic = new Sprite(texture.Texture)
        {
            SourceRect = texture.SourceRectangle,
            Origin = new Point(8, 8)
        };
        RectangleCollider queryCollider;
        // A 6x6 rectangle centred on the item becomes the query collider, alongside the sprite
        // collider.
        Collider = new ColliderList(spriteCollider = new SpriteCollider(Graphic as Sprite), queryCollider = new RectangleCollider(new Rectangle(-3, -3, 6, 6)));
        QueryCollider = queryCollider;
    }

    protected override void OnPickedUp()
    {
        GameStateManager.CurrentState.Breads++;
    }
}
