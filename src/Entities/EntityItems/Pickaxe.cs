/*
 * A pickaxe swing that damages what it touches. Two sprites play the same animation names: one is
 * drawn, and the other is built over a collision texture and drives the SpriteCollider, so the hit
 * shape follows each frame of the swing. Use starts a swing in the owner's facing direction,
 * unless one is already running, and adds the pickaxe to the owner's world. Each Update follows
 * the owner, moves the pickaxe to the right collision bucket, runs three collision checks with
 * different masks and sends damage messages, then removes the pickaxe when the swing animation
 * completes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.Utility;

namespace Shipwreck.Entities.EntityItems
{
    class Pickaxe : EntityItem<Player>
    {
        private readonly AnimatedSprite collisionSprite;
        private readonly AnimatedSprite sprite;
        /// <summary>
        /// Mask for the first check in Update; pots, bosses and switches have their own fixed masks
        /// below.
        /// </summary>
        public int AttackMask = (int)Masks.Enemy;

        // so we can't hit the same rock with one swing
        private readonly HashSet<Collider> collidersHitThisSwing = new HashSet<Collider>();

        public Pickaxe()
        {
            AtlasTexture pickaxeTexture = TextureDB.GetTexture("pickaxe_anim");
            sprite = new AnimatedSprite(pickaxeTexture.Texture);

            AtlasTexture collisionTexture = TextureDB.GetTexture("pickaxe_anim_collision");
            collisionSprite = new AnimatedSprite(collisionTexture.Texture);

            Dictionary<string, AnimationData> pickaxeData = TextureDB.GetSpriteAnimations("pickaxe");
            sprite.AddAnimations(pickaxeData, new Point(pickaxeTexture.SourceRectangle.X, pickaxeTexture.SourceRectangle.Y));
            // Both sprites use the same animation data, each offset by its own texture's atlas
            // origin, so their frames stay in step.
            collisionSprite.AddAnimations(pickaxeData, new Point(collisionTexture.SourceRectangle.X, collisionTexture.SourceRectangle.Y));

            Graphic = sprite;
            // The collider comes from the collision sprite, not the drawn one.
            Collider = new SpriteCollider(collisionSprite);
        }

        public override void ForceStop()
        {
            IsInUse = false;
            Owner.World.Remove(this);
        }

        public override void Update()
        {
            Vector2 prevPos = Position;
            Position = Owner.Position - new Vector2(8, 8);
            // The pickaxe moves with the owner, so its room bucket in the world must follow, or
            // other entities' collision checks would look for it in the wrong room.
            World.UpdateCollisionList(this, prevPos);

            // yes there's a lot of repeated code here

            // check enemies
            Collider collider = Collide(AttackMask);
            if (collider != null && !collidersHitThisSwing.Contains(collider))
            {
                collidersHitThisSwing.Add(collider);
                collider.Entity.OnMessageReceived(Owner, Messages.Damage, new DamageData
                {
                    DamageAmount = 1,
                    Knockback = true,
                    Weapon = this
                });
            }

            // check pots
            collider = Collide((int)Masks.Boss | (int)Masks.BreakableObject);
            if (collider != null && !collidersHitThisSwing.Contains(collider))
            {
                collidersHitThisSwing.Add(collider);
                collider.Entity.OnMessageReceived(Owner, Messages.Damage, new DamageData
                {
                    DamageAmount = 1,
                    Knockback = true,
                    Weapon = this
                });
            }

            // check rocks
            collider = Collide((int)Masks.ImpactSwitch);
            if (collider != null && !collidersHitThisSwing.Contains(collider))
            {
                collidersHitThisSwing.Add(collider);
                // Switches receive a Damage message with no DamageData attached.
                collider.Entity.OnMessageReceived(Owner, Messages.Damage, null);
            }

            // The swing ends when the drawn animation completes, which also allows the next Use.
            if (sprite.CurrentAnimation.IsComplete)
            {
                IsInUse = false;
                Owner.World.Remove(this);
            }

            base.Update();
            // The collision sprite is stepped every update too, so its frame, and with it the
            // collider's shape, keeps pace with the drawn swing.
            collisionSprite.Update();
        }

        public override bool Use()
        {
            // A Use during a running swing does nothing and returns false.
            if (!IsInUse)
            {
                collidersHitThisSwing.Clear();

                IsInUse = true;

                switch (Owner.Facing)
                {
                    case Direction.Down:
                        sprite.SetAnimation("swing_down", AnimationResetOption.ResetAlways);
                        collisionSprite.SetAnimation("swing_down", AnimationResetOption.ResetAlways);
                        break;

                    case Direction.Up:
                        sprite.SetAnimation("swing_up", AnimationResetOption.ResetAlways);
                        collisionSprite.SetAnimation("swing_up", AnimationResetOption.ResetAlways);
                        break;

                    case Direction.Right:
                        sprite.SetAnimation("swing_right", AnimationResetOption.ResetAlways);
                        collisionSprite.SetAnimation("swing_right", AnimationResetOption.ResetAlways);
                        break;

                    case Direction.Left:
                        sprite.SetAnimation("swing_left", AnimationResetOption.ResetAlways);
                        collisionSprite.SetAnimation("swing_left", AnimationResetOption.ResetAlways);
                        break;
                }

                // Placed before adding, so the room bucket the world picks when adding uses the
                // owner's current spot and not where the last swing ended.
                Position = Owner.Position - new Vector2(8, 8);
                Owner.World.Add(this);
                Sfx.Play("pickaxe_swing");

                return true;
            }

            return false;
        }
    }
}
