/*
 * A mob that walks in axis-aligned one-pixel directions. It moves at half speed, or at full speed
 * when the player lies roughly in line ahead of it. It turns when its movement is blocked on its
 * own axis, when damaged, or at random after a countdown runs out. Turn tries both perpendicular
 * directions in random order and then the reverse, test-sweeping each one and undoing the step,
 * and takes the first that is free.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    internal class Crab : Mob
    {
        /// <summary>
        /// Current heading, kept as a unit vector on one axis by CleanMoveVector.
        /// </summary>
        private Vector2 move;
        /// <summary>
        /// Counts down on frames when the crab is not aligned with the player; random turns are
        /// allowed only once it reaches zero.
        /// </summary>
        private int moveDistance;
        private readonly AnimatedSprite sprite;
        private SpriteCollider spriteCollider;
        /// <summary>
        /// True only during Turn's test sweep, so the collision callbacks don't schedule another
        /// turn for a probe.
        /// </summary>
        private bool testingNewDirection;
        private bool turnNextFrame;
        private readonly Queue<Vector2> possibleMoveVectors = new Queue<Vector2>();

        [MapConstructor]
        public Crab(string id, Rectangle bounds, [Optional(DropItem.None)] DropItem item) : base(id, bounds, item)
        {
            var atlasTexture = TextureDB.GetTexture("crab_sprite");
            sprite = new AnimatedSprite(atlasTexture.Texture) { Origin = new Point(8, 8) };
            sprite.AddAnimations(TextureDB.GetSpriteAnimations("crab_sprite"), new Point(atlasTexture.SourceRectangle.X, atlasTexture.SourceRectangle.Y));

            Graphic = sprite;

            var colliders = new ColliderList();
            Collider = colliders;
            colliders.Add(spriteCollider = new SpriteCollider(sprite));
            RectangleCollider queryCollider;
            colliders.Add(queryCollider = new RectangleCollider(new Rectangle(-8, -8, 16, 16)));
            QueryCollider = queryCollider;
            itemDropHeight = 3;
            move = Vector2.UnitX;
            // Five turns at construction randomise the starting heading; when World is null, each
            // turn takes its first candidate without testing.
            for (var i = 0; i < 5; i++) Turn();
        }

        protected override void OnMobUpdate()
        {
            // The crab does not walk while knockback velocity is non-zero.
            if (knockBackVelocity.LengthSquared() == 0)
            {
                // Aligned means within 8 px on the other axis with the player on the side the crab
                // faces; for example, with move (1,0), a player 5 px off vertically and 20 px to
                // the right counts.
                var align = (System.Math.Abs(Player.Instance.Position.Y - Position.Y) < 8 && System.Math.Sign(Player.Instance.Position.X - Position.X) == move.X) ||
                            (System.Math.Abs(Player.Instance.Position.X - Position.X) < 8 && System.Math.Sign(Player.Instance.Position.Y - Position.Y) == move.Y);

                if (align)
                {
                    Sweep(move, (int)Masks.MobSweepBarriers);
                }
                else
                {
                    Sweep(move * 0.5f, (int)Masks.MobSweepBarriers);
                }

                if (!align)
                {
                    moveDistance--;
                }
                // A scheduled turn always happens; otherwise a non-aligned crab past its countdown
                // turns with a 2.5% chance per frame.
                if (turnNextFrame || (!align && Random.Chance(0.025f) && moveDistance <= 0))
                {
                    Turn();
                    turnNextFrame = false;
                }
            }
        }

        protected override void OnStunned(Entity sender, DamageData damage)
        {
            sprite.EnableAnimation = false;
        }

        protected override bool OnSweepCollideX(Collider collider, int sign)
        {
            // Only a hit on the axis the crab is moving along schedules a turn; brushing a wall
            // sideways does not.
            if (move.X != 0 && !testingNewDirection)
            {
                turnNextFrame = true;
            }

            return base.OnSweepCollideX(collider, sign);
        }

        protected override bool OnSweepCollideY(Collider collider, int sign)
        {
            if (move.Y != 0 && !testingNewDirection)
            {
                turnNextFrame = true;
            }

            return base.OnSweepCollideY(collider, sign);
        }

        protected override void OnTakeDamage(Entity sender, DamageData damage)
        {
            // Any damage makes the crab change direction on its next move.
            turnNextFrame = true;
            base.OnTakeDamage(sender, damage);
        }

        protected override void OnUnstunned()
        {
            sprite.EnableAnimation = true;
        }

        /// <summary>
        /// Snaps to the dominant axis as a unit step, removing rounding left by Vector2.Rotate; for
        /// example (0.00001, -1) becomes (0, -1), and ties go to the Y axis.
        /// </summary>
        private Vector2 CleanMoveVector(Vector2 v)
        {
            if (System.Math.Abs(v.X) > System.Math.Abs(v.Y))
            {
                v.Y = 0;
                v.X = System.Math.Sign(v.X);
            }
            else
            {
                v.X = 0;
                v.Y = System.Math.Sign(v.Y);
            }
            return v;
        }

        private void Turn()
        {
            possibleMoveVectors.Clear();

            var turn1 = CleanMoveVector(Vector2.Rotate(move, -MathHelper.PiOver2));
            var turn2 = CleanMoveVector(Vector2.Rotate(move, MathHelper.PiOver2));
            var turnAround = CleanMoveVector(-move);

            // The two perpendicular turns come in random order, and reversing is tried only after
            // both.
            if (Random.Chance())
            {
                possibleMoveVectors.Enqueue(turn1);
                possibleMoveVectors.Enqueue(turn2);
            }
            else
            {
                possibleMoveVectors.Enqueue(turn2);
                possibleMoveVectors.Enqueue(turn1);
            }
            possibleMoveVectors.Enqueue(turnAround);

            while (possibleMoveVectors.Count > 0)
            {
                var dir = possibleMoveVectors.Dequeue();

                if (World != null)
                {
                    testingNewDirection = true;
                    // Probes one pixel in the candidate direction; if it isn't blocked, Position
                    // -= dir undoes the step. If all three candidates are blocked, move stays
                    // unchanged.
                    var blocked = Sweep(dir, (int)Masks.MobSweepBarriers);
                    testingNewDirection = false;
                    if (blocked) continue;
                    Position -= dir;
                }

                move = dir;
                break;
            }

            if (move.X < 0)
            {
                sprite.SetAnimation("left", AnimationResetOption.ResetAlways);
            }
            else if (move.X > 0)
            {
                sprite.SetAnimation("right", AnimationResetOption.ResetAlways);
            }
            else if (move.Y < 0)
            {
                sprite.SetAnimation("up", AnimationResetOption.ResetAlways);
            }
            else if (move.Y > 0)
            {
                sprite.SetAnimation("down", AnimationResetOption.ResetAlways);
            }
            // Starts the new walk animation on a random frame.
            sprite.CurrentAnimation.CurrentFrameIndex = Random.Next(0, sprite.CurrentAnimation.Frames.Length);

            // Random.Next(15, 30) sets how many non-aligned frames must pass before a random turn
            // is possible.
            moveDistance = Random.Next(15, 30);
        }
    }
}
