/*
 * A solid 16x16 sign that shows text looked up in TextDB through ScriptLayer when the player
 * interacts. CanInteract requires the player's sprite collider to overlap a 7x2 strip just below
 * the sign and the player to be facing up.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.Physics;
using Shipwreck.Script;
using Shipwreck.Text;
using Shipwreck.Utility;

#nullable enable


namespace Shipwreck.Entities
{
    class Sign : Entity, IInteractable
    {
        readonly Rectangle interactableBounds;
        readonly string text;

        [MapConstructor]
        public Sign(string id, Rectangle bounds, string text)
        {
            Mask = (int)Masks.CollidableObjectHigh;
            this.text = text;

            Name = id;
            // Position is the top-left corner of bounds, and the 16x16 collider is offset from
            // that point, unlike entities placed at the center of their bounds.
            Position = new Vector2(bounds.X, bounds.Y);
            Collider = new RectangleCollider(new Rectangle(0, 0, 16, 16));

            var texture = TextureDB.GetTexture("sign");
            Graphic = new Sprite(texture.Texture) { SourceRect = texture.SourceRectangle };
            // Example: bounds at (32,48) with size 16x16 gives a strip covering x 37–43 and y
            // 64–65, just under the sign's bottom edge.
            interactableBounds = new Rectangle(bounds.X + 5, bounds.Bottom, 7, 2);
        }

        public bool CanInteract(Player player)
        {
            return interactableBounds.Intersects(player.SpriteCollider.WorldBounds) && player.Facing == Direction.Up;
        }

        public override void DebugDraw(IDrawer drawer, Camera camera)
        {
            base.DebugDraw(drawer, camera);

            var visualBounds = interactableBounds.Translate((-camera.Position).ToPoint());
            drawer.FillRectangle(visualBounds, Color.Gold.ColorWithAlpha(0.2f));
        }

        public void Interact()
        {
            ScriptLayer.Instance.DisplayText(TextDB.GetText(text));
        }
    }
}
