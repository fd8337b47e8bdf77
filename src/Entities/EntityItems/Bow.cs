/*
 * A bow the owner fires in its facing direction. Use refuses while a shot is still playing and,
 * for a non-ghost bow, when no arrows are left. Otherwise it adds the bow to the owner's world,
 * starts the directional animation, spawns an arrow carrying AttackMask and spends one arrow.
 * Update keeps the bow at the owner's position and removes it from the world once the animation
 * completes; ForceStop removes it at once.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Entities.EntityItems
{
    class Bow<T> : EntityItem<T>, IBow where T : Entity, IFacing
    {
        /// <summary>
        /// The parameterless form builds a normal, non-ghost bow.
        /// </summary>
        public Bow()
            : this(false)
        {
        }

        /// <summary>
        /// Passed to each spawned arrow, so the arrow can hit enemies and bosses by default.
        /// </summary>
        public int AttackMask = (int)(Masks.Enemy | Masks.Boss);
        private readonly bool isGhost;
        private readonly AnimatedSprite sprite;

        public Bow(bool ghost)
        {
            isGhost = ghost;

            // A ghost bow uses its own texture, is tinted to 0.8 alpha, and never spends arrows.
            AtlasTexture bowTexture = TextureDB.GetTexture(ghost ? "bow_anim_ghost" : "bow_anim");
            Graphic = sprite = new AnimatedSprite(bowTexture.Texture);

            if (isGhost)
                sprite.Color = ColorEx.ColorWithAlpha(Color.White, 0.8f);

            Dictionary<string, AnimationData> bowData = TextureDB.GetSpriteAnimations("bow");
            // Animation frames are given relative to the texture's source rectangle origin in the
            // atlas.
            sprite.AddAnimations(bowData, new Point(bowTexture.SourceRectangle.X, bowTexture.SourceRectangle.Y));
        }

        public override void ForceStop()
        {
            IsInUse = false;
            Owner.World.Remove(this);
        }

        public override void Update()
        {
            Position = Owner.Position - new Vector2(8, 8);

            // The shot ends when the animation completes, and not on a timer.
            if (sprite.CurrentAnimation.IsComplete)
            {
                IsInUse = false;
                Owner.World.Remove(this);
            }

            base.Update();
        }

        public override bool Use()
        {
            if (IsInUse)
                return false;

            if (!isGhost)
            {
                if (GameStateManager.CurrentState.Arrows <= 0)
                    return false;
            }

            IsInUse = true;
            Owner.World.Add(this);

            // If the facing is none of the four directions, the previous animation is kept.
            switch (Owner.Facing)
            {
                case Direction.Down:
                    sprite.SetAnimation("down", AnimationResetOption.ResetAlways);
                    break;

                case Direction.Up:
                    sprite.SetAnimation("up", AnimationResetOption.ResetAlways);
                    break;

                case Direction.Right:
                    sprite.SetAnimation("right", AnimationResetOption.ResetAlways);
                    break;

                case Direction.Left:
                    sprite.SetAnimation("left", AnimationResetOption.ResetAlways);
                    break;
            }

            Owner.World.SpawnArrow(Owner, Owner.Position, Owner.Facing, AttackMask);
            Sfx.Play("fire_crossbow");

            // An arrow is spent only after the shot has fired, so a failed Use costs nothing.
            if (!isGhost)
                GameStateManager.CurrentState.Arrows--;

            return true;
        }
    }
}
