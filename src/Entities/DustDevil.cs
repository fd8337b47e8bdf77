/*
 * Enemy that cycles between a visible, dangerous form and an invisible, harmless one. A state
 * machine owned by the mob drives the cycle: a random wait, a fade-in, a wandering move, then a
 * fade-out that returns to moving while invisible, and when that move ends it forms again. Sprite
 * alpha is the shared signal, because only at full opacity can it be stunned, stun the player,
 * deal damage or accept hits. Sweep collisions and damage taken are forwarded to the moving state
 * to make it bounce and speed up.
 */
using System;
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.Utility;
using Random = Shipwreck.Utility.Random;

namespace Shipwreck.Entities
{
    class DustDevil : Mob
    {
        /// <summary>
        /// Full opacity (alpha 255) is the only condition under which it can be stunned, so a
        /// fading or invisible devil cannot be.
        /// </summary>
        public override bool CanBeStunned
        {
            get
            {
                return sprite.Color.A == 255;
            }
        }

        public override bool CanStunPlayer
        {
            get
            {
                return this.CanBeStunned;
            }
        }

        readonly StateMachine<DustDevil> stateMachine = new StateMachine<DustDevil>();
        AnimatedSprite sprite;
        SpriteCollider spriteCollider;

        public DustDevil(Vector2 position)
            : base(position, DropItem.None)
        {
            this.Init();
        }

        [MapConstructor]
        public DustDevil(string id, Rectangle bounds, [Optional(DropItem.None)]DropItem item)
            : base(id, bounds, item)
        {
            this.Init();
        }

        public override void OnMessageReceived(Entity sender, int messageId, object messageData)
        {
            if (messageId == Messages.Damage &&
                (sender is Spikes ||
                 this.sprite.Color.A < 255))
            {
                // ignore hits from spikes, and hits while not fully formed
                return;
            }

            base.OnMessageReceived(sender, messageId, messageData);
        }

        public override void Update()
        {
            // This is recomputed every update before the state machine runs, so the ability to
            // deal damage follows the alpha left by the previous update's fade.
            this.canDoDamage = this.CanBeStunned;
            this.stateMachine.Update();
            base.Update();
        }

        /// <summary>
        /// Being stunned starts the fade-out; the base OnStunned is not called here.
        /// </summary>
        protected override void OnStunned(Entity sender, DamageData damage)
        {
            this.stateMachine.ChangeState("dissolve");
        }

        protected override bool OnSweepCollideX(Collider collider, int sign)
        {
            // Only the moving state bounces; in any other state the collision goes straight to the
            // base handler.
            if (this.stateMachine.CurrentState is Moving)
            {
                (this.stateMachine.CurrentState as Moving).OnCollideX(sign);
            }

            return base.OnSweepCollideX(collider, sign);
        }

        protected override bool OnSweepCollideY(Collider collider, int sign)
        {
            if (this.stateMachine.CurrentState is Moving)
            {
                (this.stateMachine.CurrentState as Moving).OnCollideY(sign);
            }

            return base.OnSweepCollideY(collider, sign);
        }

        protected override void OnTakeDamage(Entity sender, DamageData damage)
        {
            if (this.stateMachine.CurrentState is Moving)
            {
                (this.stateMachine.CurrentState as Moving).TookDamage();
            }

            base.OnTakeDamage(sender, damage);
        }

        void Init()
        {
            var atlas = TextureDB.GetTexture("dustdevil");

            this.sprite = new AnimatedSprite(atlas.Texture);
            this.sprite.AddAnimations(TextureDB.GetSpriteAnimations("dustdevil"), new Point(atlas.SourceRectangle.X, atlas.SourceRectangle.Y));
            this.sprite.SetAnimation("spin");
            this.sprite.Color = new Color(1f, 1f, 1f, 0f);
            // The origin centres the current spin frame. Alpha starts at 0, so the devil begins
            // invisible and, through CanBeStunned, cannot be hit.
            this.sprite.Origin = new Point(this.sprite.CurrentAnimation.CurrentFrame.SourceRect.Width / 2, this.sprite.CurrentAnimation.CurrentFrame.SourceRect.Height / 2);

            this.Graphic = this.sprite;
            var colliders = new ColliderList();
            this.Collider = colliders;
            colliders.Add(this.spriteCollider = new SpriteCollider(this.sprite));
            // The hit area combines the sprite shape with a fixed 12x14 box centred on the
            // position.
            colliders.Add(new RectangleCollider(new Rectangle(-6, -7, 12, 14)));

            this.itemDropHeight = 5;

            this.stateMachine.Owner = this;
            this.stateMachine.AddState("start", new Starting());
            this.stateMachine.AddState("form", new Forming());
            this.stateMachine.AddState("move", new Moving());
            this.stateMachine.AddState("dissolve", new Dissolving());
            // Entering "start" first means every devil waits before its first fade-in.
            this.stateMachine.ChangeState("start");
        }

        class Starting : State<DustDevil>
        {
            int timer;

            public override void OnEnter()
            {
                // A random wait between 30 and 60 updates, counted down in OnUpdate, before
                // forming.
                this.timer = Random.Next(30, 60);
            }

            public override void OnUpdate()
            {
                this.timer--;
                if (this.timer <= 0)
                {
                    this.ChangeState("form");
                }
            }
        }

        class Forming : State<DustDevil>
        {
            public override void OnEnter()
            {
                Sfx.Play("mob_take_flight");
            }

            public override void OnUpdate()
            {
                // Alpha rises 10 per update and is clamped at 255, so from 0 it takes 26 updates
                // (25 steps reach 250, and the next one clamps to 255).
                Owner.sprite.Color.A = (byte)Math.Min(Owner.sprite.Color.A + 10, 255);
                if (Owner.sprite.Color.A >= 255)
                {
                    this.ChangeState("move");
                }
            }
        }

        class Dissolving : State<DustDevil>
        {
            public override void OnUpdate()
            {
                // Alpha drops 25 per update and is clamped at 0, so from 255 it takes 11 updates
                // (10 steps reach 5). Reaching zero re-enters moving while invisible, so the devil
                // drifts unseen before forming again.
                Owner.sprite.Color.A = (byte)Math.Max(Owner.sprite.Color.A - 25, 0);
                if (Owner.sprite.Color.A <= 0)
                {
                    this.ChangeState("move");
                }
            }
        }

        class Moving : State<DustDevil>
        {
            Vector2 direction;
            int moveTimer;
            float speed;
            int speedUpTimer;

            /// <summary>
            /// Only the component on the blocked axis is flipped, so the devil bounces off walls.
            /// </summary>
            public void OnCollideX(int sign)
            {
                this.direction.X *= -1;
            }

            public void OnCollideY(int sign)
            {
                this.direction.Y *= -1;
            }

            public override void OnEnter()
            {
                // Every entry picks a fresh direction and fresh timers and resets to the slow
                // speed.
                this.direction = Random.NextUnitVector();
                this.speed = 1f;
                this.speedUpTimer = Random.Next(120, 240);
                this.moveTimer = Random.Next(120, 320);
            }

            public override void OnUpdate()
            {
                // The speed-up timer counts down only while the devil is slow; once at 2.25, it
                // stays fast until the state is re-entered.
                if (this.speed == 1f)
                {
                    this.speedUpTimer--;
                    if (this.speedUpTimer <= 0)
                    {
                        this.speed = 2.25f;
                    }
                }

                Owner.Sweep(this.direction * this.speed, (int)Masks.MobSweepBarriers);

                this.moveTimer--;
                // At timeout the opacity decides the next state: a visible devil fades out, and an
                // invisible one fades in.
                if (this.moveTimer <= 0)
                {
                    if (Owner.sprite.Color.A == 255)
                    {
                        this.ChangeState("dissolve");
                    }
                    else
                    {
                        this.ChangeState("form");
                    }
                }
            }

            public void TookDamage()
            {
                // Zeroing the timer makes the next slow update switch to 2.25; if the devil is
                // already fast, this has no effect.
                this.speedUpTimer = 0;
            }
        }
    }
}
