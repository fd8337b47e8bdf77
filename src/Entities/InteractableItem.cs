/*
 * An object on the map that the player can interact with, showing an optional sprite taken from a
 * tileset tile and holding optional text and script looked up by name. CanInteract needs three
 * things: at least one of text or script, the player's sprite bounds touching the item's bounds
 * grown by 2 pixels, and the player facing the item along the larger axis of their offset.
 * Interact then runs the script if there is one, and otherwise shows the text.
 */
namespace Shipwreck.Entities
{
    using System;
    using Content;
    using Graphics;
    using Microsoft.Xna.Framework;
    using Script;
    using Text;
    using Utility;

    internal class InteractableItem : Entity, IInteractable
    {
        private Rectangle interactableBounds;
        private readonly ScriptData script;
        private readonly TextData text;

        [MapConstructor]
        public InteractableItem(
            string id,
            Rectangle bounds,
            string tileset,
            int tile,
            [Optional("")]
            string text,
            [Optional("")]
            string script)
        {
            this.Name = id;
            this.Position = bounds.Center.ToVector2();
            this.interactableBounds = bounds;
            // Each side grows by 2 pixels: a 16x16 rectangle at (0,0) becomes 20x20 at (-2,-2).
            this.interactableBounds.Inflate(2, 2);

            // An empty tileset leaves the item with no graphic.
            if (!string.IsNullOrEmpty(tileset))
            {
                Microsoft.Xna.Framework.Graphics.Texture2D texture;
                Rectangle sourceRect;
                TextureDB.Get(tileset, tile, out texture, out sourceRect);

                this.Graphic = new Sprite(texture)
                                   {
                                       Origin = new Point(sourceRect.Width / 2, sourceRect.Height / 2),
                                       SourceRect = sourceRect
                                   };
            }

            if (!string.IsNullOrEmpty(text))
            {
                this.text = TextDB.GetText(text);
            }

            if (!string.IsNullOrEmpty(script))
            {
                this.script = ScriptDB.GetScript(script);
            }
        }

        public bool CanInteract(Player player)
        {
            if (this.script == null && this.text == null)
            {
                return false;
            }

            if (!this.interactableBounds.Intersects(player.SpriteCollider.WorldBounds))
            {
                return false;
            }

            // This offset points from the player toward the item.
            var dir = this.Position - player.Position;

            Direction facingDirection = Direction.Left;

            // The larger component decides the facing. On a tie, including a zero offset, the
            // vertical branch runs. Example: dir (5,-3) gives Right, and dir (3,-3) gives Up.
            if (Math.Abs(dir.X) > Math.Abs(dir.Y))
            {
                facingDirection = dir.X > 0f ? Direction.Right : Direction.Left;
            }
            else
            {
                facingDirection = dir.Y > 0f ? Direction.Down : Direction.Up;
            }

            if (facingDirection != player.Facing)
            {
                return false;
            }

            return true;
        }

        public void Interact()
        {
            // The script takes precedence, so when both are set the text is never shown.
            if (this.script != null)
            {
                Layers.ScriptLayer.Instance.RunScript(this.script);
                return;
            }

            if (this.text != null)
            {
                Layers.ScriptLayer.Instance.DisplayText(this.text);
            }
        }
    }
}
