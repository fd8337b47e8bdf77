/*
 * A pickup entity drawn with the "apple" atlas sprite centred on its (8, 8) origin. Its collider
 * pairs a sprite-shaped collider with a 6x6 rectangle spanning -3 to 3 on each axis, which also
 * serves as the query collider. Picking it up adds one to the current game state's apple count.
 */
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.State;

namespace Shipwreck.Entities
{
    class Apple : PickupItem
    {
        public Apple()
        {
            Name = "Apple";

            AtlasTexture texture = TextureDB.GetTexture("apple");
            Graphic = new Sprite(texture.Texture)
            {
                SourceRect = texture.SourceRectangle,
                Origin = new Microsoft.Xna.Framework.Point(8, 8)
            };

            RectangleCollider queryCollider;
            // The small rectangle is created inline so the same instance can go into the collider
            // list and into QueryCollider.
            Collider = new ColliderList(spriteCollider = new SpriteCollider((Sprite)Graphic),
                queryCollider = new RectangleCollider(new Microsoft.Xna.Framework.Rectangle(-3, -3, 6, 6)));

            QueryCollider = queryCollider;
        }

        protected override void OnPickedUp()
        {
            GameStateManager.CurrentState.Apples++;
        }
    }
}
