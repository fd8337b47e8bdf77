/*
 * A pickup coin that plays a spin animation while it falls and freezes on its reset frame once it
 * lands. When picked up, it adds one to the game state's coin count and uses the "coin_pickup"
 * sound.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    internal class Coin : PickupItem
    {
        public Coin()
        {
            Name = "Coin";

            sound = "coin_pickup";
            var atlasTexture = TextureDB.GetTexture("coinfall");
            Graphic = new AnimatedSprite(atlasTexture.Texture)
            {
                SourceRect = atlasTexture.SourceRectangle,
                Origin = new Point(3, 3)
            };
            ((AnimatedSprite)Graphic).AddAnimations(TextureDB.GetSpriteAnimations("coinfall"), new Point(atlasTexture.SourceRectangle.X, atlasTexture.SourceRectangle.Y));
            ((AnimatedSprite)Graphic).SetAnimation("spin");

            // A sprite-shaped collider is combined with a 6x6 square centred on the origin,
            // matching Origin (3, 3); only the square is exposed as QueryCollider.
            RectangleCollider queryCollider;
            Collider = new ColliderList(
                spriteCollider = new SpriteCollider((Sprite)Graphic),
                queryCollider = new RectangleCollider(new Rectangle(-3, -3, 6, 6)));

            QueryCollider = queryCollider;
        }

        protected override void OnPickedUp()
        {
            GameStateManager.CurrentState.Coins++;
        }

        /// <summary>
        /// Resets the animation before disabling it and refreshing the frame, so the resting coin
        /// shows the animation's reset frame rather than wherever the spin stopped.
        /// </summary>
        protected override void OnStoppedFalling()
        {
            ((AnimatedSprite)Graphic).CurrentAnimation.Reset();
            ((AnimatedSprite)Graphic).EnableAnimation = false;
            ((AnimatedSprite)Graphic).UpdateToCurrentAnimationFrame();
        }
    }
}
