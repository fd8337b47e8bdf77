/*
 * Controls a pillar sprite that animates up with Show and back down with Hide, and exposes its
 * bounds and shown flag as public fields. It is drawn at DrawOrder -1.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;

namespace Shipwreck.Entities
{
    class Pillar : Entity, IAlwaysUpdate
    {
        public Rectangle bounds;
        public bool shown;

        private readonly AnimatedSprite sprite;

        [MapConstructor]
        public Pillar(string id, Rectangle bounds)
        {
            DrawOrder = -1;

            Name = id;
            this.bounds = bounds;
            Position = bounds.Center.ToVector2();
            shown = false;

            AtlasTexture atlasTexture = TextureDB.GetTexture("pillars");
            sprite = new AnimatedSprite(atlasTexture.Texture);
            sprite.AddAnimations(TextureDB.GetSpriteAnimations("pillars"), new Point(atlasTexture.SourceRectangle.X, atlasTexture.SourceRectangle.Y));
            sprite.Origin = new Point(8, 8);
            Graphic = sprite;
            // Starts hidden, and Finish plus UpdateToCurrentAnimationFrame jump straight to the
            // last frame, so the pillar is already hidden on load instead of playing the hide
            // animation.
            sprite.SetAnimation(shown ? "show" : "hide", AnimationResetOption.ResetAlways);
            sprite.CurrentAnimation.Finish();
            sprite.UpdateToCurrentAnimationFrame();
        }

        public void Hide()
        {
            sprite.EnableAnimation = true;
            // ResetAlways restarts the animation from its first frame even if it is already the
            // current one.
            sprite.SetAnimation("hide", AnimationResetOption.ResetAlways);
            shown = false;
        }

        public void Show()
        {
            sprite.EnableAnimation = true;
            sprite.SetAnimation("show", AnimationResetOption.ResetAlways);
            shown = true;
        }
    }
}
