/*
 * An enemy that walks along the four axis directions and from time to time stops to fire a ring of
 * rocks. A state machine switches between Move and Shoot. Move sweeps half a unit per update and
 * turns on a blocking hit, or at random once moveDistance is used up. Shoot fires eight rocks
 * twenty updates apart and rotates a quarter turn after each shot. Turn picks a new heading by
 * probing one unit left and right, in random order, and then backwards. While a probe is running,
 * testingNewDirection stops its hits from setting turnNextFrame. Hits during normal movement set
 * turnNextFrame instead, and Move acts on it in a later update.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.Utility;
using Random = Shipwreck.Utility.Random;

#nullable enable


namespace Shipwreck.Entities
{
    class RockShooter : Mob
    {
        Vector2 moveDirection;
        int moveDistance;
        int shootTimer;
        readonly AnimatedSprite sprite;
        SpriteCollider spriteCollider;
        /// <summary>
        /// This is true only during Turn's probe sweeps, so the collision callbacks can tell probe
        /// hits from movement hits.
        /// </summary>
        bool testingNewDirection;
        /// <summary>
        /// Set by the collision callbacks and cleared by Move after it turns.
        /// </summary>
        bool turnNextFrame;

        /// <summary>
        /// Candidate headings for Turn, in the order they are tried.
        /// </summary>
        readonly Queue<Vector2> possibleMoveVectors = new();
        readonly StateMachine<RockShooter> stateMachine = new();

        [MapConstructor]
        public RockShooter(string id, Rectangle bounds, [Optional(DropItem.None)] DropItem item)
            : base(id, bounds, item)
        {
            var texture = TextureDB.GetTexture("rock_shooter");
            sprite = new AnimatedSprite(texture.Texture) { Origin = new Point(8, 8), SourceRect = texture.SourceRectangle };
            sprite.AddAnimations(TextureDB.GetSpriteAnimations("rock_shooter"), new Point(texture.SourceRectangle.X, texture.SourceRectangle.Y));
            Graphic = sprite;

            var colliders = new ColliderList();
            Collider = colliders;
            colliders.Add(spriteCollider = new SpriteCollider(sprite));
            RectangleCollider queryCollider;
            colliders.Add(queryCollider = new RectangleCollider(new Rectangle(-8, -8, 16, 16)));
            QueryCollider = queryCollider;

            itemDropHeight = 3;
            moveDirection = Vector2.UnitX;
            // The heading starts at UnitX and is turned five times to scramble it. If World is not
            // yet set, Turn skips its probe and takes the first candidate each time.
            for (int i = 0; i < 5; i++)
            {
                Turn();
            }
            shootTimer = Random.Next(90, 130);

            stateMachine.Owner = this;
            stateMachine.AddState("move", new Move());
            stateMachine.AddState("shoot", new Shoot());
            stateMachine.ChangeState("move");

            damageAmount = 2;
        }

        protected override void OnMobUpdate()
        {
            stateMachine.Update();
        }

        protected override void OnStunned(Entity sender, DamageData damage)
        {
            sprite.EnableAnimation = false;
        }

        protected override bool OnSweepCollideX(Collider collider, int sign)
        {
            // Only a hit on the axis the shooter is moving along asks for a turn. A side contact
            // on the other axis does not.
            if (moveDirection.X != 0 && !testingNewDirection)
            {
                // To avoid weird behavior where turning against another enemy, turning again, then hitting
                // a wall causes the rock shooter to face the wrong direction, we need to wait a frame until
                // we actually turn.
                turnNextFrame = true;
            }

            return base.OnSweepCollideX(collider, sign);
        }

        protected override bool OnSweepCollideY(Collider collider, int sign)
        {
            if (moveDirection.Y != 0 && !testingNewDirection)
            {
                turnNextFrame = true;
            }

            return base.OnSweepCollideY(collider, sign);
        }

        protected override void OnTakeDamage(Entity sender, DamageData damage)
        {
            // Taking damage also makes the shooter turn, before the base class handles the damage.
            Turn();
            base.OnTakeDamage(sender, damage);
        }

        protected override void OnUnstunned()
        {
            sprite.EnableAnimation = true;
        }

        /// <summary>
        /// Snaps a vector to the unit step on its dominant axis. Example: rotating UnitX by -π/2
        /// gives about (-4e-8, -1), and this returns (0, -1). On a tie, the Y axis wins.
        /// </summary>
        Vector2 CleanMoveVector(Vector2 v)
        {
            if (Math.Abs(v.X) > Math.Abs(v.Y))
            {
                v.Y = 0;
                v.X = Math.Sign(v.X);
            }
            else
            {
                v.X = 0;
                v.Y = Math.Sign(v.Y);
            }

            return v;
        }

        void Turn()
        {
            possibleMoveVectors.Clear();
            var leftDirection = CleanMoveVector(Vector2.Rotate(moveDirection, -MathHelper.PiOver2));
            var rightDirection = CleanMoveVector(Vector2.Rotate(moveDirection, MathHelper.PiOver2));
            var opposite = CleanMoveVector(-moveDirection);

            // Left and right are tried in random order, and reversing is always the last resort.
            if (Random.Chance())
            {
                possibleMoveVectors.Enqueue(leftDirection);
                possibleMoveVectors.Enqueue(rightDirection);
            }
            else
            {
                possibleMoveVectors.Enqueue(rightDirection);
                possibleMoveVectors.Enqueue(leftDirection);
            }

            possibleMoveVectors.Enqueue(opposite);

            while (possibleMoveVectors.Count > 0)
            {
                var direction = possibleMoveVectors.Dequeue();

                if (World != null)
                {
                    testingNewDirection = true;

                    // A one-unit probe that ignores the player, enemies, breakables and doors. If
                    // it is blocked, the next candidate is tried.
                    bool hit = Sweep(direction, (int)Masks.All & ~(int)(Masks.Player | Masks.Enemy | Masks.BreakableObject | Masks.Door));

                    testingNewDirection = false;

                    if (hit)
                    {
                        continue;
                    }
                    else
                    {
                        // A successful probe has moved the shooter one unit, so it is moved back.
                        // If all three candidates are blocked, the loop ends and moveDirection
                        // keeps its old value.
                        Position -= direction; // You can just smash yourself into a corner and not move I guess!
                    }
                }

                moveDirection = direction;
                break;
            }

            if (moveDirection.X < 0)
            {
                sprite.SetAnimation("left", AnimationResetOption.ResetAlways);
            }
            else if (moveDirection.X > 0)
            {
                sprite.SetAnimation("right", AnimationResetOption.ResetAlways);
            }
            else if (moveDirection.Y < 0)
            {
                sprite.SetAnimation("up", AnimationResetOption.ResetAlways);
            }
            else if (moveDirection.Y > 0)
            {
                sprite.SetAnimation("down", AnimationResetOption.ResetAlways);
            }

            // The new animation starts on a random frame, and moveDistance sets how many Move
            // updates must pass before a random turn can happen.
            sprite.CurrentAnimation!.CurrentFrameIndex = Random.Next(0, sprite.CurrentAnimation.Frames.Length);
            moveDistance = Random.Next(15, 30);
        }

        class Move : State<RockShooter>
        {
            int shootTimer;

            /// <summary>
            /// Each time Move is entered, it picks a new countdown, so the next volley comes
            /// 100–180 updates after walking resumes.
            /// </summary>
            public override void OnEnter()
            {
                shootTimer = Random.Next(100, 180);
            }

            public override void OnUpdate()
            {
                Owner.Sweep(Owner.moveDirection * 0.5f, (int)Masks.All & ~(int)(Masks.Player | Masks.Enemy | Masks.BreakableObject | Masks.Door));

                Owner.moveDistance--;

                // && binds tighter than ||. So a pending collision turn always happens, while a
                // random turn needs both the 2.5% roll and a used-up moveDistance.
                if (Owner.turnNextFrame || Random.Chance(0.025f) && Owner.moveDistance <= 0)
                {
                    Owner.Turn();
                    Owner.turnNextFrame = false;
                }

                shootTimer--;

                if (shootTimer <= 0)
                {
                    ChangeState("shoot");
                }
            }
        }

        class Shoot : State<RockShooter>
        {
            string? animation;
            float direction;
            int fireCount;
            int fireTimer;

            public override void OnEnter()
            {
                fireCount = 8;
                // fireTimer starts at zero, so the first rock fires on the first update. The
                // sprite is frozen and the animation is stepped by hand as each rock fires.
                fireTimer = 0;
                direction = -MathHelper.PiOver2;
                animation = "left";
                Owner.sprite.SetAnimation(animation);
                Owner.sprite.EnableAnimation = false;
            }

            public override void OnExit()
            {
                Owner.sprite.EnableAnimation = true;
            }

            public override void OnUpdate()
            {
                fireTimer--;

                if (fireTimer <= 0)
                {
                    Sfx.Play("rock_shooter_fire");
                    fireCount--;
                    var v = Vector2Ex.FromAngle(direction);
                    Owner.World!.Add(new RockProjectile(Owner, Owner.Position, v * 2.5f, (int)Masks.Player));
                    fireTimer = 20;
                    // Each shot adds a quarter turn, and WrapAngle keeps the angle in range. The
                    // sequence is -π/2, 0, π/2, π, then 3π/2 wraps to -π/2. Eight shots go around
                    // twice.
                    direction = MathHelper.WrapAngle(direction + MathHelper.PiOver2);

                    // The facing advances on the cycle right, down, left, up.
                    if (animation == "right")
                    {
                        animation = "down";
                    }
                    else if (animation == "down")
                    {
                        animation = "left";
                    }
                    else if (animation == "left")
                    {
                        animation = "up";
                    }
                    else
                    {
                        animation = "right";
                    }

                    Owner.sprite.SetAnimation(animation);
                }

                // The state switches on the same update as the eighth shot.
                if (fireCount <= 0)
                {
                    ChangeState("move");
                }
            }
        }
    }
}
