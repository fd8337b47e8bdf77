/*
 * A small jelly enemy that runs a loop of idle, pre-jump, jump and landing states through a state
 * machine it owns, stepped once per mob update. It is either spawned from a BigJelly, starting at
 * the parent's position with its knock-back velocity set to the given direction and its damage
 * cooldown at full length, or placed from map data. Both constructors call Init, which builds the
 * sprite, the colliders and the four states and then enters "idle". Each jump heads toward the
 * player's position at take-off, covers eight pixels in 30 updates and lifts the drawn sprite by
 * up to four pixels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.Utility;
using Shipwreck.Audio;

namespace Shipwreck.Entities
{
    class SmallJelly : Mob
    {
        AnimatedSprite sprite;
        SpriteCollider spriteCollider;

        readonly StateMachine<SmallJelly> stateMachine = new StateMachine<SmallJelly>();

        public SmallJelly(BigJelly parent, Vector2 direction)
            : base(parent.Position, Content.DropItem.None)
        {
            this.Init();

            this.knockBackVelocity = direction;
            this.damageCooldown = this.damageCooldownLength;
        }

        [MapConstructor]
        public SmallJelly(string id, Rectangle bounds, Content.DropItem item = Content.DropItem.None)
            : base(id, bounds, item)
        {
            this.Init();
        }

        protected override void OnMobUpdate()
        {
            this.stateMachine.Update();
        }

        protected override void OnStunned(Entity sender, DamageData damage)
        {
            // A stun sends the jelly back to idle and sets the idle animation directly. Any jump
            // in progress is dropped.
            this.stateMachine.ChangeState("idle");
            this.sprite.SetAnimation("idle");
            this.stunCooldown = 0;
        }

        protected override void OnTakeDamage(Entity sender, DamageData damage)
        {
            // Damage also cancels any jump phase by returning to idle, so the next jump starts
            // fresh from Idle.OnEnter with a new wait.
            this.stateMachine.ChangeState("idle");
        }

        void Init()
        {
            var atlasTexture = TextureDB.GetTexture("small_jelly");

            this.sprite = new AnimatedSprite(atlasTexture.Texture)
            {
                Origin = new Point(4, 4)
            };
            // Frame rectangles from the animation data are offset by the top-left corner of this
            // texture's region in the atlas, so each frame reads from the right part of the shared
            // texture.
            this.sprite.AddAnimations(TextureDB.GetSpriteAnimations("small_jelly"), new Point(atlasTexture.SourceRectangle.X, atlasTexture.SourceRectangle.Y));
            this.sprite.SetAnimation("idle");
            this.Graphic = this.sprite;

            // A sprite-shaped collider paired with a fixed 6x8 rectangle spanning x -3..3 and y
            // -4..4 around the origin; spriteCollider keeps a reference to the first one.
            this.Collider = new ColliderList(
                spriteCollider = new SpriteCollider(this.sprite),
                new RectangleCollider(new Rectangle(-3, -4, 6, 8))
            );

            // Owner is set before any state is entered, because every state's OnEnter reads
            // Owner.sprite. "idle" is entered only after all four states are registered.
            this.stateMachine.Owner = this;
            this.stateMachine.AddState("idle", new Idle());
            this.stateMachine.AddState("pre-jump", new PreJump());
            this.stateMachine.AddState("jump", new Jump());
            this.stateMachine.AddState("land", new Landing());
            this.stateMachine.ChangeState("idle");
        }

        class Idle : State<SmallJelly>
        {
            int idleTime;

            public override void OnEnter()
            {
                // Waits a random count of updates drawn with Random.Next(15, 30) before winding up
                // the next jump.
                this.idleTime = Random.Next(15, 30);
                this.Owner.sprite.SetAnimation("idle");
            }

            public override void OnUpdate()
            {
                this.idleTime--;
                if (this.idleTime <= 0)
                {
                    this.ChangeState("pre-jump");
                }
            }
        }

        class PreJump : State<SmallJelly>
        {
            public override void OnEnter()
            {
                this.Owner.sprite.SetAnimation("pre-jump");
            }

            public override void OnUpdate()
            {
                // Leaves for the jump only once the wind-up animation reports complete, so the
                // take-off waits for that animation's length.
                if (this.Owner.sprite.CurrentAnimation.IsComplete)
                {
                    this.ChangeState("jump");
                }
            }
        }

        class Jump : State<SmallJelly>
        {
            public override void OnEnter()
            {
                // The zero check skips normalizing a zero vector, which would give NaN components.
                // When the jelly sits exactly on the player, its target is its own position and it
                // hops in place.
                var dir = Player.Instance.Position - this.Owner.Position;
                if (dir != Vector2.Zero)
                {
                    dir.Normalize();
                }
                // The target lies 8 * 2 * 0.5 = 8 pixels along the unit direction. For a player
                // straight to the right of a jelly at (100, 50), the target is (108, 50), reached
                // linearly over 30 updates.
                this.posTween.Start(this.Owner.Position, this.Owner.Position + dir * 8 * 2 * 0.5f, 30, ScaleFuncs.Linear);
                // The height tween uses the same 30-update length as the position tween, so the
                // arc ends when the horizontal move ends.
                this.heightTween.Start(0, 4, 30, OutAndBack);
                this.Owner.sprite.SetAnimation("jump");
            }

            public override void OnUpdate()
            {
                this.posTween.Update();
                this.heightTween.Update();

                // Only the drawn offset rises. Position and colliders stay on the ground during
                // the hop.
                this.Owner.sprite.Offset = new Vector2(0, -this.heightTween.CurrentValue);

                // Moves by sweeping the gap between the tween's point and the current position
                // instead of setting the position, so barriers in MobSweepBarriers can stop the
                // jelly. If it is blocked, the tween keeps advancing and later deltas grow.
                var delta = this.posTween.CurrentValue - this.Owner.Position;
                this.Owner.Sweep(delta, (int)Masks.MobSweepBarriers);

                if (this.posTween.State == TweenState.Stopped)
                {
                    this.ChangeState("land");
                }
            }

            readonly FloatTween heightTween = new FloatTween();
            readonly Vector2Tween posTween = new Vector2Tween();

            /// <summary>
            /// Turns linear progress into a rise and fall. The first half eases out from 0 to the
            /// peak, where progress 0.5 gives QuadraticEaseIn(1). The second half mirrors the
            /// input, so progress 1 gives QuadraticEaseIn(0) and the sprite lands back at height 0.
            /// </summary>
            static float OutAndBack(float progress)
            {
                if (progress < 0.5f)
                {
                    return ScaleFuncs.QuadraticEaseOut(progress * 2);
                }

                return ScaleFuncs.QuadraticEaseIn(1 - (progress - 0.5f) * 2);
            }
        }

        class Landing : State<SmallJelly>
        {
            public override void OnEnter()
            {
                this.Owner.sprite.SetAnimation("land");
                // The landing sound plays once per landing, on entry, rather than every update
                // while the land animation runs.
                Sfx.Play("jelly_land_small");
            }

            public override void OnUpdate()
            {
                if (this.Owner.sprite.CurrentAnimation.IsComplete)
                {
                    this.ChangeState("idle");
                }
            }
        }
    }
}
