/*
 * Runs a swamp boss through a repeating cycle. It slides back and forth with its collider off
 * until no jellies are on screen and a timer runs out. Then it opens its mouth, fires a volley of
 * projectiles at the player, closes its mouth and throws out new BigJelly enemies. Each state
 * moves on when its timer runs out or the sprite's current animation completes. Damage, blinking
 * and death use the outer class's cooldown and health, and the state machine stops once health
 * reaches 0.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.Physics;
using Shipwreck.Script.Sequences;
using Shipwreck.State;
using Shipwreck.Utility;
using Random = Shipwreck.Utility.Random;

namespace Shipwreck.Entities;

internal class BossSwampMonster : Entity
{
    /// <summary>
    /// Turns the collider off while moving and keeps the boss within movementExtent of its spawn X.
    /// </summary>
    private class Move : State<BossSwampMonster>
    {
        private readonly List<Entity> entities = new List<Entity>();

        private int direction;

        private int moveTime;

        private float speed;

        public override void OnEnter()
        {
            Owner.Collider.IsEnabled = false;
            speed = 0f;
            moveTime = Random.Next(90, 150);
            // The starting direction is a random 1 or -1.
            direction = Random.Chance() ? 1 : -1;
        }

        public override void OnExit()
        {
            Owner.Collider.IsEnabled = true;
        }

        public override void OnUpdate()
        {
            // Speed restarts at 0 on each entry and rises by 0.05 per frame toward 2, taking about
            // 40 frames.
            if (speed < 2f)
            {
                speed += 0.05f;
            }
            Owner.Position.X += speed * direction;
            // At either edge the position is clamped and the direction reversed, but only when
            // heading outward, so a clamp does not fire again right after a bounce.
            if (Owner.Position.X < Owner.startingX - movementExtent && direction == -1)
            {
                Owner.Position.X = Owner.startingX - movementExtent;
                direction = 1;
            }
            if (Owner.Position.X > Owner.startingX + movementExtent && direction == 1)
            {
                Owner.Position.X = Owner.startingX + movementExtent;
                direction = -1;
            }
            // While any BigJelly or SmallJelly enemy is inside the camera view, the return skips
            // the countdown, so the boss keeps moving until those jellies are gone.
            entities.Clear();
            Owner.World.FindEntitiesInArea(Owner.World.Camera.GameBounds, (int)Masks.Enemy, entities);
            foreach (Entity entity in entities)
            {
                if (entity is BigJelly || entity is SmallJelly)
                {
                    return;
                }
            }
            moveTime--;
            if (moveTime <= 0)
            {
                ChangeState("openmouth");
            }
        }
    }

    private class OpenMouth : State<BossSwampMonster>
    {
        public override void OnEnter()
        {
            Sfx.Play("veiledcaverns_boss_surfacing");
            Owner.sprite.SetAnimation("open");
        }

        public override void OnUpdate()
        {
            if (Owner.sprite.CurrentAnimation.IsComplete)
            {
                ChangeState("shoot");
            }
        }
    }

    private class CloseMouth : State<BossSwampMonster>
    {
        public override void OnEnter()
        {
            Sfx.Play("veiledcaverns_boss_sinking");
            Owner.sprite.SetAnimation("close");
        }

        public override void OnUpdate()
        {
            if (Owner.sprite.CurrentAnimation.IsComplete)
            {
                // Throws a random number of jellies from Random.Next(2, 4). Each starts within 8
                // pixels of the boss and lands within 8 pixels of that X, at a random height
                // inside jellyLandRegion.
                int jellyCount = Random.Next(2, 4);
                for (int i = 0; i < jellyCount; i++)
                {
                    Vector2 fromPosition = Owner.Position + Random.NextUnitVector() * 8f;
                    Vector2 toPosition = new Vector2(fromPosition.X + Random.Next(-8, 8), Random.Next(Owner.jellyLandRegion.Top, Owner.jellyLandRegion.Bottom));
                    BigJelly bigJelly = new BigJelly(fromPosition, DropItem.Coin);
                    bigJelly.JumpFromBossSwampMonster(fromPosition, toPosition);
                    Owner.World.Add(bigJelly);
                }
                ChangeState("move");
            }
        }
    }

    /// <summary>
    /// Fires one projectile per loop of the shoot animation, on frame 2, until shootCount runs out.
    /// </summary>
    private class Shoot : State<BossSwampMonster>
    {
        private int shootCount;

        /// <summary>
        /// Set once this loop's projectile is fired, so several updates spent on frame 2 still fire
        /// only once.
        /// </summary>
        private bool shot;

        public override void OnEnter()
        {
            Owner.sprite.SetAnimation("shoot");
            shootCount = Random.Next(4, 7);
            shot = false;
        }

        public override void OnUpdate()
        {
            if (Owner.sprite.CurrentAnimation.IsComplete)
            {
                // The count is checked when a loop ends, so the loop that fires the last shot
                // plays out before the mouth closes.
                if (shootCount == 0)
                {
                    ChangeState("closemouth");
                }
                else
                {
                    Owner.sprite.CurrentAnimation.Reset();
                    shot = false;
                }
            }
            else if (Owner.sprite.CurrentAnimation.CurrentFrameIndex == 2 && !shot)
            {
                Sfx.Play("veiledcaverns_boss_shoot");
                shootCount--;
                // Aims at the player's current position with a speed of 1.5 per frame.
                Owner.World.Add(new SwampMonsterProjectile(Owner, Owner.Position, Vector2Ex.NormalizedCopy(Player.Instance.Position - Owner.Position) * 1.5f, 1, boss: true));
                shot = true;
            }
        }
    }

    /// <summary>
    /// Half-width in pixels of the horizontal patrol around startingX.
    /// </summary>
    private const int movementExtent = 48;

    private readonly StateMachine<BossSwampMonster> stateMachine = new StateMachine<BossSwampMonster>();

    private int damageCooldown;

    /// <summary>
    /// Vertical band where thrown jellies land; Update looks it up once it exists.
    /// </summary>
    private Rectangle jellyLandRegion;

    private readonly AnimatedSprite sprite;

    private int health = 12;

    private readonly float startingX;

    [MapConstructor]
    public BossSwampMonster(string id, Rectangle bounds)
    {
        DrawOrder = 1;
        Name = id;
        Mask = (int)(Masks.Enemy | Masks.Boss);
        Position = bounds.Center.ToVector2();
        startingX = Position.X;
        AtlasTexture texture = TextureDB.GetTexture("boss_swamp_monster");
        // The sheet frame is 48x32, with the origin at its centre.
        sprite = new AnimatedSprite(texture.Texture)
        {
            Origin = new Point(24, 16),
            SourceRect = new Rectangle(texture.SourceRectangle.X, texture.SourceRectangle.Y, 48, 32)
        };
        Graphic = sprite;
        sprite.AddAnimations(TextureDB.GetSpriteAnimations("boss_swamp_monster"), new Point(texture.SourceRectangle.X, texture.SourceRectangle.Y));
        sprite.SetAnimation("idle");
        Collider = new SpriteCollider(sprite);
        stateMachine.Owner = this;
        stateMachine.AddState("move", new Move());
        stateMachine.AddState("openmouth", new OpenMouth());
        stateMachine.AddState("shoot", new Shoot());
        stateMachine.AddState("closemouth", new CloseMouth());
        stateMachine.ChangeState("move");
    }

    public override void OnMessageReceived(Entity sender, int messageId, object messageData)
    {
        // Hits during the cooldown or after death are ignored. A killing hit records the removal,
        // saves, and removes the boss only after the poof sequence ends.
        if (damageCooldown <= 0 && health > 0 && messageId == Messages.Damage)
        {
            DamageData damageData = (DamageData)messageData;
            health -= damageData.DamageAmount;
            Sfx.Play("damage");
            if (health <= 0)
            {
                health = 0;
                GameStateManager.CurrentState.MapState.EntityRemoved(Name);
                GameStateManager.SaveCurrentState();
                ScriptLayer.Instance.RunSequence(new BossPoofSequence(Collider.WorldBounds, 8f, delegate
                {
                    World.Remove(this);
                }));
            }
            else
            {
                damageCooldown = 60;
            }
        }
    }

    public override void Update()
    {
        // Retries the region lookup every frame while the rectangle is still empty.
        if (jellyLandRegion.IsEmpty)
        {
            Entity entity = World.FindEntity("boss_jelly_land_region");
            if (entity != null)
            {
                jellyLandRegion = ((MapRegion)entity).Bounds;
            }
        }
        // Blinks every third cooldown frame and becomes visible again when the cooldown ends.
        if (damageCooldown > 0)
        {
            damageCooldown--;
            if (damageCooldown == 0)
            {
                Graphic.IsVisible = true;
            }
            else if (damageCooldown % 3 == 0)
            {
                Graphic.IsVisible = !Graphic.IsVisible;
            }
        }
        // Touching the player deals 1 damage with knockback.
        if (health > 0)
        {
            stateMachine.Update();
            if (Collider.Collide(Player.Instance.SpriteCollider))
            {
                Player.Instance.OnMessageReceived(this, Messages.Damage, new DamageData
                {
                    DamageAmount = 1,
                    Knockback = true
                });
            }
        }
        base.Update();
    }
}
