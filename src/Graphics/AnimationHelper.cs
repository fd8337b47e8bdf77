/*
 * Adds the shared human animation sets to sprites. Each set is loaded from TextureDB on first use
 * and cached in a static field. The frames are shifted by the X and Y of the atlas texture's
 * source rectangle.
 */
namespace Shipwreck.Graphics
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Shipwreck.Content;

    public static class AnimationHelper
    {
        private static Dictionary<string, AnimationData> standardHuman;
        private static Dictionary<string, AnimationData> standingHuman;

        public static void AddStandardHumanAnimations(AnimatedSprite sprite, AtlasTexture spriteTexture)
        {
            if (standardHuman == null)
            {
                standardHuman = TextureDB.GetSpriteAnimations("standard_human");
            }

            // Only the AnimationData dictionary is shared. AddAnimations builds separate Animation
            // objects for every sprite, and it throws if the sprite already has an animation with
            // any of these names.
            sprite.AddAnimations(standardHuman, new Point(spriteTexture.SourceRectangle.X, spriteTexture.SourceRectangle.Y));
        }

        public static void AddStandingHumanAnimations(AnimatedSprite sprite, AtlasTexture spriteTexture)
        {
            if (standingHuman == null)
            {
                standingHuman = TextureDB.GetSpriteAnimations("standing_human");
            }

            sprite.AddAnimations(standingHuman, new Point(spriteTexture.SourceRectangle.X, spriteTexture.SourceRectangle.Y));
        }
    }
}
