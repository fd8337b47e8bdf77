/*
 * A fixed, normally hidden enemy that surfaces at intervals to fire one projectile at the player.
 * Its state machine loops through wait, appear, shoot and disappear. While waiting it is invisible
 * with its collider off for a random stretch of updates. It then becomes visible and hittable,
 * plays the open animation and fires toward the player, then plays the close animation and hides
 * again. canMove is cleared at construction.
 */
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.Audio;
using Microsoft.Xna.Framework;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    class SwampMonster : Mob
    {
        readonly AnimatedSprite sprite;

        readonly StateMachine<SwampMonster> stateMachine = new StateMachine<SwampMonster>();

        [MapConstructor]
        public SwampMonster(string id, Rectangle bounds)
            : base(id, bounds, Content.DropItem.None)
        {
            var atlasTexture = TextureDB.GetTexture("swamp_monster");

            this.DrawOrder = -1;

            this.canMove = false;
            this.sprite = new AnimatedSprite(atlasTexture.Texture)
            {
                Origin = new Point(8, 8)
            };
            this.sprite.AddAnimations(TextureDB.GetSpriteAnimations("swamp_monster"), new Point(atlasTexture.SourceRectangle.X, atlasTexture.SourceRectangle.Y));
            this.sprite.SetAnimation("idle");
            
            this.Graphic = this.sprite;

            this.Collider = new SpriteCollider(this.sprite);

            // Starts hidden with its collider off, matching the wait state entered below.
            this.IsVisible = false;
            this.Collider.IsEnabled = false;

            this.stateMachine.Owner = this;
            stateMachine.AddState("wait", new Wait());
            stateMachine.AddState("appear", new Appear());
            stateMachine.AddState("shoot", new Shoot());
            stateMachine.AddState("disappear", new Disappear());
            stateMachine.ChangeState("wait");
        }

        protected override void OnMobUpdate()
        {
            this.stateMachine.Update();
        }

        class Wait : State<SwampMonster>
        {
            public override void OnEnter()
            {
                // The wait length is drawn with Random.Next(120, 180) each time the state is
                // entered.
                timer = Random.Next(120, 180);
            }

            public override void OnUpdate()
            {
                timer--;
                if (timer <= 0)
                    this.ChangeState("appear");
            }

            private int timer;

        }

        class Appear : State<SwampMonster>
        {
            public override void OnEnter()
            {
                Owner.IsVisible = true;
                Owner.Collider.IsEnabled = true;
                // Appear moves on to shoot inside OnEnter, so it never gets an update of its own.
                this.ChangeState("shoot");
            }
        }

        class Shoot : State<SwampMonster>
        {
            public override void OnEnter()
            {
                Sfx.Play("swampmonster_surfacing");
                Owner.sprite.SetAnimation("open");
            }

            public override void OnUpdate()
            {
                if (Owner.sprite.CurrentAnimation.IsComplete)
                {
                    Sfx.Play("swampmonster_shoot");
                    // Aims at the player's position at the moment the open animation completes.
                    // The direction is normalized and scaled by 2, so a player 30 right and 40
                    // below gives a velocity of (1.2, 1.6).
                    Owner.World.Add(new SwampMonsterProjectile(Owner, Owner.Position, (Player.Instance.Position - Owner.Position).NormalizedCopy() * 2, (int)Masks.Player, false));
                    this.ChangeState("disappear");
                }
            }
        }

        class Disappear : State<SwampMonster>
        {
            bool playedSfx;
            int sfxDelay;

            public override void OnEnter()
            {
                // Reset on every entry because the same state object is reused each cycle.
                playedSfx = false;
                // The sinking sound is due 45 updates into the close animation. If that animation
                // completes first, the state leaves and the sound is skipped for that cycle.
                sfxDelay = 45;
                Owner.sprite.SetAnimation("close");
            }

            public override void OnUpdate()
            {
                if (!playedSfx)
                {
                    sfxDelay--;
                    if (sfxDelay <= 0)
                    {
                        playedSfx = true;
                        Sfx.Play("swampmonster_sinking");
                    }
                }

                // Once closed, the monster hides and turns off its collider so it cannot be hit
                // during the next wait.
                if (Owner.sprite.CurrentAnimation.IsComplete)
                {
                    Owner.IsVisible = false;
                    Owner.Collider.IsEnabled = false;
                    this.ChangeState("wait");
                }
            }
        }
    }
}
