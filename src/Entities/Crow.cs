/*
 * A flying mob driven by a state machine of five named states: perch, rise, hover, attack and
 * flee. It perches until the player comes within 48 px, rises a few pixels, hovers with a slow
 * drift, then dives at a point near the player. Damage always switches it to flee, a wandering
 * flight away from the player that ends back in hover. Sweep collisions end an attack in hover and
 * bounce a flee off walls. The public updateStateMachine flag decides whether the machine advances
 * on each mob update.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    internal class Crow : Mob, ICanFly
    {
        private AnimatedSprite sprite;
        private SpriteCollider spriteCollider;
        /// <summary>
        /// Backs CanBeStunned, so other code can make a crow immune to stun.
        /// </summary>
        public bool IsStunnable = true;

        public override bool CanBeStunned
        {
            get { return IsStunnable; }
        }

        public StateMachine<Crow> stateMachine = new StateMachine<Crow>();
        public bool updateStateMachine = true;

        /// <summary>
        /// Used for crows created in code: id "crow", 16x16 bounds at the origin, no drop; both
        /// constructors finish in Init.
        /// </summary>
        public Crow() : base("crow", new Rectangle(0, 0, 16, 16), DropItem.None)
        {
            Init();
        }

        [MapConstructor]
        public Crow(string id, Rectangle bounds, [Optional(DropItem.None)] DropItem item): base(id, bounds, item)
        {
            Init();
        }

        protected override void OnMobUpdate()
        {
            if (updateStateMachine) stateMachine.Update();
        }

        protected override void OnStunned(Entity sender, DamageData damage)
        {
            sprite.EnableAnimation = false;
        }

        /// <summary>
        /// A wall ends an attack and sends the crow back to hover; while fleeing, the wall's side
        /// is passed on so the heading can bounce.
        /// </summary>
        protected override bool OnSweepCollideX(Collider collider, int sign)
        {
            if (stateMachine.CurrentStateName == "attack")
            {
                stateMachine.ChangeState("hover");
            }
            else if (stateMachine.CurrentStateName == "flee")
            {
                ((Flee)stateMachine.CurrentState).OnCollideX(sign);
            }

            return base.OnSweepCollideX(collider, sign);
        }

        protected override bool OnSweepCollideY(Collider collider, int sign)
        {
            if (stateMachine.CurrentStateName == "attack")
            {
                stateMachine.ChangeState("hover");
            }
            else if (stateMachine.CurrentStateName == "flee")
            {
                ((Flee)stateMachine.CurrentState).OnCollideY(sign);
            }

            return base.OnSweepCollideY(collider, sign);
        }

        protected override void OnTakeDamage(Entity sender, DamageData damage)
        {
            stateMachine.ChangeState("flee");
        }

        protected override void OnUnstunned()
        {
            sprite.EnableAnimation = true;
        }

        private void Init()
        {
            DrawOrder = 10;

            var atlasTexture = TextureDB.GetTexture("crow");
            sprite = new AnimatedSprite(atlasTexture.Texture);
            sprite.AddAnimations(TextureDB.GetSpriteAnimations("crow"), new Point(atlasTexture.SourceRectangle.X, atlasTexture.SourceRectangle.Y));
            sprite.SetAnimation("wait");
            // Centres the origin on the first "wait" frame.
            sprite.Origin = new Point(sprite.CurrentAnimation.CurrentFrame.SourceRect.Width / 2, sprite.CurrentAnimation.CurrentFrame.SourceRect.Height / 2);

            Graphic = sprite;

            var colliders = new ColliderList();
            Collider = colliders;
            colliders.Add(spriteCollider = new SpriteCollider(sprite));
            // A 14x10 box around the origin, alongside the sprite-shaped collider.
            colliders.Add(new RectangleCollider(new Rectangle(-7, -5, 14, 10)));
            itemDropHeight = 10;

            // The states reach the crow through Owner (Perched.OnEnter reads Owner.sprite), so it
            // is set before the first ChangeState.
            stateMachine.Owner = this;
            stateMachine.AddState("perch", new Perched());
            stateMachine.AddState("rise", new RiseUp());
            stateMachine.AddState("hover", new Hover());
            stateMachine.AddState("attack", new AttackPlayer());
            stateMachine.AddState("flee", new Flee());
            stateMachine.ChangeState("perch");
        }

        private class Perched: State<Crow>
        {
            public override void OnEnter()
            {
                Owner.sprite.SetAnimation("wait");
            }

            public override void OnExit()
            {
                // Played on any exit from perch.
                Sfx.Play("mob_take_flight");
            }

            public override void OnUpdate()
            {
                if (Vector2.Distance(Owner.Position, Player.Instance.Position) < 48)
                {
                    ChangeState("rise");
                }
            }
        }
        
        private class RiseUp : State<Crow>
        {
            private int rise;

            public override void OnEnter()
            {
                // Allows up to 10 one-pixel steps upward; a blocked step ends the rise early.
                rise = 10;
                Owner.sprite.SetAnimation("fly");

                var deltaPos = Player.Instance.Position - Owner.Position;
                // Faces the player; when the X positions are equal, the current mirroring is kept.
                if (deltaPos.X > 0)
                {
                    Owner.sprite.Mirror = Mirror.None;
                }
                else if (deltaPos.X < 0)
                {
                    Owner.sprite.Mirror = Mirror.Horizontal;
                }
            }

            public override void OnUpdate()
            {
                if (rise > 0 && !Owner.Sweep(new Vector2(0, -1), (int)Masks.FlyingMobMovementBarriers))
                {
                    rise--;
                }
                else
                {
                    ChangeState("hover");
                }
            }
        }

        private class Hover : State<Crow>
        {
            private Vector2 driftDirection;
            private int timer;

            public override void OnEnter()
            {
                // Random.Next(45, 60) sets the hover ticks before an attack; the crow drifts 0.5
                // px per tick in a random direction meanwhile.
                timer = Random.Next(45, 60);
                Owner.sprite.SetAnimation("fly");

                driftDirection = Random.NextUnitVector();

                var deltaPos = Player.Instance.Position - Owner.Position;
                if (deltaPos.X > 0)
                {
                    Owner.sprite.Mirror = Mirror.None;
                }
                else if (deltaPos.X < 0)
                {
                    Owner.sprite.Mirror = Mirror.Horizontal;
                }
            }

            public override void OnUpdate()
            {
                timer--;
                // The timer starts at 45 or more and drops by one per tick, so it always reaches
                // zero.
                if (timer == 0)
                {
                    ChangeState("attack");
                }
                else
                {
                    Owner.Sweep(driftDirection * 0.5f, (int)Masks.FlyingMobMovementBarriers);
                }
            }
        }

        private class AttackPlayer : State<Crow>
        {
            private Vector2 target;

            public override void OnEnter()
            {
                // The target is fixed at attack start, within 6 px of where the player was; the
                // crow does not track later player movement.
                target = Player.Instance.Position + Random.NextUnitVector() * 6;
            }

            public override void OnUpdate()
            {
                var deltaPos = target - Owner.Position;

                // Within 1 px (squared length at most 1) the attack ends and the crow hovers
                // again.
                if (deltaPos.LengthSquared() <= 1)
                {
                    ChangeState("hover");
                    return;
                }

                // steer towards target
                deltaPos.Normalize();

                if (deltaPos.X > 0)
                {
                    Owner.sprite.Mirror = Mirror.None;
                }
                else if (deltaPos.X < 0)
                {
                    Owner.sprite.Mirror = Mirror.Horizontal;
                }

                // Flies at 1.5 px per tick toward the target.
                Owner.Sweep(deltaPos * 1.5f, (int)Masks.FlyingMobMovementBarriers);
            }
        }

        private class Flee : State<Crow>
        {
            /// <summary>
            /// Largest random change of heading per PickDirection, an eighth of a half turn (22.5
            /// degrees).
            /// </summary>
            private const float turn = MathHelper.PiOver4 / 2;

            private Vector2 direction;
            private float directionAngle;
            /// <summary>
            /// Ticks left before the next random heading change.
            /// </summary>
            private int directionTime;
            /// <summary>
            /// Ticks left before fleeing ends in hover.
            /// </summary>
            private int flyTime;

            public void OnCollideX(int sign)
            {
                // Flips X only when the current heading points toward the side that was hit;
                // hitting a wall while already moving away from it leaves the heading unchanged
                // and skips PickDirection.
                if (sign > 0 && directionAngle > -MathHelper.PiOver2 && directionAngle < MathHelper.PiOver2 ||
                    sign < 0 && (directionAngle < -MathHelper.PiOver2 || directionAngle > MathHelper.PiOver2))
                {
                    direction.X *= -1;
                    directionAngle = direction.Angle();
                }
                else
                {
                    return;
                }

                PickDirection();
            }

            public void OnCollideY(int sign)
            {
                // Same bounce rule on the Y axis: the sign of the angle tells which vertical side
                // the heading points to.
                if (sign > 0 && directionAngle > 0 || sign < 0 && directionAngle < 0)
                {
                    direction.Y *= -1;
                    directionAngle = direction.Angle();
                }
                else
                {
                    return;
                }

                PickDirection();
            }

            public override void OnEnter()
            {
                flyTime = Random.Next(40, 80);
                Owner.sprite.SetAnimation("fly");

                // Starts heading directly away from the player before the random wobble.
                directionAngle = (Owner.Position - Player.Instance.Position).Angle();
                PickDirection();
            }

            public override void OnUpdate()
            {
                flyTime--;
                // Switching to hover here doesn't return, so the rest of this tick's flee movement
                // still runs.
                if (flyTime == 0)
                {
                    ChangeState("hover");
                }

                directionTime--;
                if (directionTime == 0)
                {
                    PickDirection();
                }

                if (direction.X > 0)
                {
                    Owner.sprite.Mirror = Mirror.None;
                }
                else if (direction.X < 0)
                {
                    Owner.sprite.Mirror = Mirror.Horizontal;
                }

                Owner.Sweep(direction, (int)Masks.FlyingMobMovementBarriers);
            }

            private void PickDirection()
            {
                // WrapAngle keeps the angle in the range of -pi to pi, which the range tests in
                // OnCollideX and OnCollideY depend on.
                directionAngle = MathHelper.WrapAngle(directionAngle + Random.NextFloat(-turn, turn));
                direction = Vector2Ex.FromAngle(directionAngle);
                directionTime = Random.Next(5, 10);
            }
        }
    }
}
