/*
 * A collider the size of the sprite's current source rectangle. It sits at the entity position
 * plus the sprite's Offset minus its Origin, and tests pixels against TextureDB's atlas-wide
 * collision mask.
 */
namespace Shipwreck.Physics
{
    using Microsoft.Xna.Framework;
    using Shipwreck.Graphics;
    using Shipwreck.Utility;

    public class SpriteCollider : Collider
    {
        public readonly Sprite Sprite;

        public override Rectangle WorldBounds
        {
            get
            {
                // Because SourceRect and Offset change with animation frames, the bounds follow
                // the frame being shown.
                return new Rectangle(0, 0, this.Sprite.SourceRect.Width, this.Sprite.SourceRect.Height)
                    .Translate(this.Entity.Position.ToPoint())
                    .Translate(this.Sprite.Offset.ToPoint())
                    .Translate((-this.Sprite.Origin.ToVector2()).ToPoint());
            }
        }

        public SpriteCollider(Sprite sprite)
        {
            this.Sprite = sprite;
        }

        public bool CheckPixel(int x, int y)
        {
            // The mask is stored row by row across the whole atlas. For an atlas width of 512, a
            // SourceRect at (64,32) and local (3,2), the index is 34*512 + 64 + 3 = 17475.
            int offset = (this.Sprite.SourceRect.Y + y) * TextureDB.DbData.AtlasWidth;
            return TextureDB.DbData.Collision[offset + this.Sprite.SourceRect.X + x];
        }

        public override void DebugDraw(IDrawer drawer, Camera camera)
        {
            if (this.Sprite.IsVisible)
            {
                drawer.FillRectangle(WorldBounds.Translate((-camera.Position).ToPoint()), new Color(1, 1, 0, 0.5f));
            }
        }

        protected override void OnEntityChanged()
        {
            // The sprite's Entity follows the collider's whenever it changes.
            this.Sprite.Entity = this.Entity;
            base.OnEntityChanged();
        }
    }
}
