/*
 * A mob that crawls along one axis at a time, half a step per update, and a full step when the
 * player is nearly level with it on the side it is heading toward. It turns a quarter turn, left
 * or right at random, when blocked along its movement axis, when it takes damage, or at random
 * once a step countdown has run out. While it has knock-back velocity it makes no move of its own.
 * The tileset name picks both its texture and its animations. Its sprite is mirrored to match
 * horizontal travel, and its animation pauses while it is stunned.
 */
using System;
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.Utility;
using Random = Shipwreck.Utility.Random;

namespace Shipwreck.Entities
{
    class Snake : Mob
    {
        readonly AnimatedSprite sprite;
        SpriteCollider spriteCollider;

        Vector2 move;
        int moveDistance;

        [MapConstructor]
        public Snake(string id, Rectangle bounds, string tileset, Content.DropItem item = Content.DropItem.None)
            : base(id, bounds, item)
        {
            var atlasTexture = TextureDB.GetTexture(tileset);

            this.sprite = new AnimatedSprite(atlasTexture.Texture)
            {
                Origin = new Point(8, 8)
            };
            this.sprite.AddAnimations(TextureDB.GetSpriteAnimations(tileset), new Point(atlasTexture.SourceRectangle.X, atlasTexture.SourceRectangle.Y));
            this.sprite.SetAnimation("move");
            // Starting on a random frame keeps several snakes from animating in lockstep.
            this.sprite.CurrentAnimation.CurrentFrameIndex = Random.Next(0, this.sprite.CurrentAnimation.Frames.Length);
            this.Graphic = this.sprite;
            
            this.Collider = new ColliderList();
            (this.Collider as ColliderList).Add(this.spriteCollider = new SpriteCollider(this.sprite));
            (this.Collider as ColliderList).Add(this.QueryCollider = new RectangleCollider(new Rectangle(-8, -3, 16, 3 + 8)));

            this.itemDropHeight = 3;

            // move is always a unit vector along one axis. It starts pointing right, and Turn
            // keeps it axis-aligned.
            this.move = Vector2.UnitX;
        }

        protected override void OnMobUpdate()
        {
            // Vertical movement leaves the last mirroring in place.
            if (this.move.X > 0)
            {
                this.sprite.Mirror = Mirror.None;
            }
            else if (this.move.X < 0)
            {
                this.sprite.Mirror = Mirror.Horizontal;
            }

            if (this.knockBackVelocity.LengthSquared() == 0)
            {
                // Compares an int sign with the float move.X. For a snake moving right (X = 1)
                // with the player 20 pixels to the right and 5 pixels lower, this is true and the
                // snake moves a full step. While the snake moves vertically, move.X is 0, so this
                // holds only when the player's X equals the snake's.
                var swallow = Math.Abs(Player.Instance.Position.Y - this.Position.Y) < 8 && Math.Sign(Player.Instance.Position.X - this.Position.X) == this.move.X;
                if (swallow)
                {
                    this.Sweep(this.move, (int)Masks.MobSweepBarriers);
                }
                else
                {
                    this.Sweep(this.move / 2, (int)Masks.MobSweepBarriers);
                }

                // The step countdown runs only at normal speed. Once it reaches zero, each update
                // turns with a 2.5% chance, so turns come at random after the countdown.
                if (!swallow)
                {
                    this.moveDistance--;
                    if (Random.Chance(0.025f) && this.moveDistance <= 0)
                    {
                        this.Turn();
                    }
                }
            }
        }

        protected override void OnStunned(Entity sender, DamageData damage)
        {
            this.sprite.EnableAnimation = false;
        }

        /// <summary>
        /// Turns only when blocked along the axis it is actually moving on, then lets the base
        /// class handle the collision.
        /// </summary>
        protected override bool OnSweepCollideX(Collider collider, int sign)
        {
            if (this.move.X != 0)
            {
                this.Turn();
            }
            return base.OnSweepCollideX(collider, sign);
        }

        protected override bool OnSweepCollideY(Collider collider, int sign)
        {
            if (this.move.Y != 0)
            {
                this.Turn();
            }
            return base.OnSweepCollideY(collider, sign);
        }

        protected override void OnTakeDamage(Entity sender, DamageData damage)
        {
            // The direction is changed before the base class processes the damage.
            this.Turn();
            base.OnTakeDamage(sender, damage);
        }

        protected override void OnUnstunned()
        {
            this.sprite.EnableAnimation = true;
        }

        void Turn()
        {
            // Rotating by plus or minus pi/2 leaves small float errors; for example, (1, 0) comes
            // out near (0, 1) but not exactly. The code below snaps the larger component to its
            // sign and zeroes the other, so move stays an exact unit axis vector.
            this.move = Vector2.Rotate(this.move, Random.Chance() ? (float)-Math.PI / 2 : (float)Math.PI / 2);
            if (Math.Abs(this.move.X) > Math.Abs(this.move.Y))
            {
                this.move.Y = 0;
                this.move.X = Math.Sign(this.move.X);
            }
            else
            {
                this.move.X = 0;
                this.move.Y = Math.Sign(this.move.Y);
            }
            // Each turn restarts the step countdown from a random value drawn with Random.Next(15,
            // 30).
            this.moveDistance = Random.Next(15, 30);
        }
    }
}
