/*
 * The base class for enemies, holding health, damage and stun cooldowns, knockback and loot.
 * Damage and Stun messages change these fields. Update applies knockback, counts the cooldowns
 * down, calls OnMobUpdate only while not stunned, and damages the player on sprite contact.
 * Subclasses hook in through the virtual On methods and the protected fields. A sweep into the
 * player's Shield stuns the mob and, when CanStunPlayer is true, sends a zero-damage knockback hit
 * to the shield's owner.
 */
namespace Shipwreck.Entities
{
    using Audio;
    using Content;
    using EntityItems;
    using Graphics;
    using Microsoft.Xna.Framework;
    using Physics;
    using Utility;

    internal abstract class Mob : Entity, ICanFallInHoles
    {
        /// <summary>
        /// Frames left of invulnerability after a hit. While this is above zero, every message is
        /// ignored, stuns included.
        /// </summary>
        protected int damageCooldown;

        public int health = 2;

        /// <summary>
        /// None means DropLoot asks DropAlgorithm at death and may overwrite this field.
        /// </summary>
        protected DropItem item;
        /// <summary>
        /// Only the coin case reads this count.
        /// </summary>
        protected int itemDropCount;
        protected int itemDropHeight;
        protected Vector2 knockBackVelocity;
        protected bool canBeDamaged = true;
        protected bool canDoDamage = true;

        protected bool canMove = true;
        protected int damageAmount = 1;

        /// <summary>
        /// Frames of invulnerability set after each non-lethal hit.
        /// </summary>
        protected int damageCooldownLength = 30;

        protected int stunCooldown;

        /// <summary>
        /// Frames a stun lasts; OnMobUpdate is skipped for all of them.
        /// </summary>
        protected int stunCooldownLength = 90;

        protected Mob(Vector2 position, DropItem item)
        {
            this.Name = string.Empty;
            this.Mask = (int)Masks.Enemy;
            this.Position = position;

            this.item = item;
        }

        protected Mob(string id, Rectangle bounds, DropItem item)
        {
            this.Name = id;
            this.Mask = (int)Masks.Enemy;
            this.Position = bounds.Center.ToVector2();

            this.item = item;
        }

        public virtual bool CanBeStunned
        {
            get
            {
                return true;
            }
        }

        public virtual bool CanStunPlayer
        {
            get
            {
                return true;
            }
        }

        public bool IsFlying
        {
            get
            {
                // An ICanFly mob counts as flying only while not stunned, so a stunned flier's
                // knockback is blocked by the ground barriers.
                return this is ICanFly && this.stunCooldown == 0;
            }
        }

        public Sprite Sprite
        {
            get
            {
                return this.Graphic as Sprite;
            }
        }

        public SpriteCollider SpriteCollider
        {
            get
            {
                // The sprite collider is either the collider itself or the first entry of a
                // ColliderList.
                return (this.Collider as SpriteCollider) ??
                       (this.Collider as ColliderList).Colliders[0] as SpriteCollider;
            }
        }

        /// <summary>
        /// The sender is null here, so no loot is dropped and no removal is recorded in the map
        /// state, unlike a lethal Damage message.
        /// </summary>
        public void Kill()
        {
            var damage = new DamageData { DamageAmount = this.health };
            this.health = 0;
            this.OnKilled(null, damage);

            this.World.SpawnPoof(this.Position);

            this.World.Remove(this);
        }

        public virtual void OnFallingDownHole()
        {
        }

        public virtual void OnFellInHole()
        {
        }

        public override void OnMessageReceived(Entity sender, int messageId, object messageData)
        {
            if (this.damageCooldown > 0)
            {
                return;
            }

            switch (messageId)
            {
                case Messages.Damage:
                    if (this.health > 0 && this.canBeDamaged)
                    {
                        var damage = (DamageData)messageData;
                        // Example: health 2 minus damage 1 leaves 1 and the mob survives; damage 3
                        // gives -1, which is set to 0 below.
                        this.health -= damage.DamageAmount;

                        if (this.health <= 0)
                        {
                            this.health = 0;

                            this.OnKilled(sender, damage);
                            this.World.SpawnPoof(this.Position);
                            this.World.Remove(this);
                            // DropLoot runs after removal and reads the sender's position to aim
                            // the loot.
                            this.DropLoot(sender);

                            // Only named mobs are recorded; the position-only constructor leaves
                            // Name empty.
                            if (!string.IsNullOrEmpty(this.Name))
                            {
                                State.GameStateManager.CurrentState.MapState.EntityRemoved(this.Name);
                            }
                        }
                        else
                        {
                            Sfx.Play("damage");
                            this.damageCooldown = this.damageCooldownLength;

                            if (this.canMove && damage.Knockback)
                            {
                                // Knockback points away from the sender with length 3.
                                this.knockBackVelocity = (this.Position - sender.Position).NormalizedCopy() * 3f;
                            }

                            this.OnTakeDamage(sender, damage);
                        }
                    }

                    break;
                case Messages.Stun:
                    if (this.CanBeStunned)
                    {
                        var data = (DamageData)messageData;

                        Sfx.Play("damage");

                        if (this.canMove && data.Knockback)
                        {
                            this.knockBackVelocity = (this.Position - sender.Position).NormalizedCopy() * 3f;
                        }

                        this.OnStunned(sender, data);
                        // The cooldown is set after OnStunned, so that hook still sees the
                        // previous stunCooldown.
                        this.stunCooldown = this.stunCooldownLength;
                    }

                    break;
            }
        }

        public override void Update()
        {
            if (this.canMove)
            {
                // The velocity decays by 0.9 per frame. Starting at 3 it sweeps 11 times, the last
                // at about 1.05, then falls to about 0.94 and is zeroed.
                if (this.knockBackVelocity.LengthSquared() < 1f)
                {
                    this.knockBackVelocity = Vector2.Zero;
                }
                else
                {
                    this.Sweep(this.knockBackVelocity, (int)(this.IsFlying ? Masks.FlyingMobMovementBarriers : Masks.MobMovementBarriers));

                    this.knockBackVelocity *= 0.9f;
                }
            }

            // This makes the mob blink. With a length of 30, visibility toggles at 27, 24 and so
            // on down to 3, nine times, and is forced visible at 0.
            if (this.damageCooldown > 0)
            {
                this.damageCooldown--;

                if (this.damageCooldown == 0)
                {
                    this.Sprite.IsVisible = true;
                }
                else if (this.damageCooldown % 3 == 0)
                {
                    this.Sprite.IsVisible = !this.Sprite.IsVisible;
                }
            }

            // OnUnstunned fires on the frame the count reaches 0, and OnMobUpdate resumes on the
            // next frame.
            if (this.stunCooldown > 0)
            {
                this.stunCooldown--;

                if (this.stunCooldown == 0)
                {
                    this.OnUnstunned();
                }
            }
            else
            {
                this.OnMobUpdate();
            }

            // Contact damage needs the mob's own damage cooldown to be finished. Only a
            // SpriteCollider on the player mask is hit, so other player colliders are ignored.
            if (this.canDoDamage && this.damageCooldown <= 0)
            {
                Collider damageCollider = this.World.Collide(this.SpriteCollider, (int)Masks.Player);

                if (damageCollider != null && damageCollider is SpriteCollider)
                {
                    damageCollider.Entity.OnMessageReceived(
                        this,
                        Messages.Damage,
                        new DamageData { DamageAmount = this.damageAmount, Knockback = true });
                }
            }

            base.Update();
        }

        protected virtual void OnKilled(Entity sender, DamageData damage)
        {
        }

        protected virtual void OnMobUpdate()
        {
        }

        protected virtual void OnStunned(Entity sender, DamageData damage)
        {
        }

        protected override bool OnSweepCollideX(Collider collider, int sign)
        {
            // The mob stuns itself with knockback and no damage, and when allowed sends the same
            // zero-damage data to the shield's owner. The base method then decides the sweep
            // result.
            if (collider.Entity is Shield)
            {
                object data = new DamageData
                {
                    DamageAmount = 0,
                    Knockback = true,
                    SuppressScreenShake = true
                };
                this.OnMessageReceived(
                    collider.Entity,
                    Messages.Stun,
                    data);

                if (this.CanStunPlayer)
                {
                    ((collider.Entity as Shield).Owner).OnMessageReceived(
                        this,
                        Messages.Damage,
                        data);
                }
            }
            return base.OnSweepCollideX(collider, sign);
        }

        protected override bool OnSweepCollideY(Collider collider, int sign)
        {
            // This mirrors the X-axis handling for vertical sweeps into a Shield.
            if (collider.Entity is Shield)
            {
                object data = new DamageData
                                       {
                                           DamageAmount = 0,
                                           Knockback = true,
                                           SuppressScreenShake = true
                                       };
                this.OnMessageReceived(
                    collider.Entity,
                    Messages.Stun,
                    data);

                if (this.CanStunPlayer)
                {
                    ((collider.Entity as Shield).Owner).OnMessageReceived(
                        this,
                        Messages.Damage,
                        data);
                }
            }
            return base.OnSweepCollideY(collider, sign);
        }

        protected virtual void OnTakeDamage(Entity sender, DamageData damage)
        {
        }

        protected virtual void OnUnstunned()
        {
        }

        private void DropLoot(Entity sender)
        {
            // This direction is used to aim apples and coins away from the killer.
            var awayFromSender = (this.Position - sender.Position).NormalizedCopy();

            if (this.item == DropItem.None)
            {
                // NextDrop may return null, which leaves the item as None so nothing spawns.
                var drop = DropAlgorithm.NextDrop(this);

                if (drop != null)
                {
                    this.item = drop.Value.Item;
                    this.itemDropCount = drop.Value.Count;
                }
            }

            switch (this.item)
            {
                case DropItem.SmallKey:
                    this.World.SpawnSmallKey(this.Position, this.itemDropHeight, Vector2.Zero, false);
                    break;

                case DropItem.Apple:
                    // The apple flies within 45 degrees either side of the direction away from the
                    // sender.
                    Vector2 appleVelocity = Vector2.Rotate(awayFromSender, Random.NextFloat(-MathHelper.PiOver4, MathHelper.PiOver4));
                    this.World.SpawnApple(this.Position, this.itemDropHeight, appleVelocity, false);
                    break;

                case DropItem.Bread:
                    // Bread starts moving upward, toward negative Y.
                    this.World.SpawnBread(this.Position, this.itemDropHeight, -Vector2.UnitY, false);
                    break;

                case DropItem.Coin:
                    for (int i = 0; i < this.itemDropCount; i++)
                    {
                        Vector2 coinVelocity = Vector2.Rotate(awayFromSender, Random.NextFloat(-MathHelper.PiOver4, MathHelper.PiOver4));
                        this.World.SpawnCoin(this.Position, this.itemDropHeight, coinVelocity, false);
                    }

                    break;

                case DropItem.ArrowBundle:
                    this.World.SpawnArrowBundle(this.Position, this.itemDropHeight, Vector2.Zero, false);
                    break;

                // BigHeart, like None, spawns nothing here.
                case DropItem.BigHeart:
                    break;
            }
        }
    }
}
