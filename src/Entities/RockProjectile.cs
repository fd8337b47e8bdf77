/*
 * A rock that moves by a fixed velocity each Update using Sweep. It collides with tiles, objects,
 * shields, impact switches and whatever attackMask adds. Both sweep callbacks route to OnCollide.
 * A hit on an attack target deals one damage with knockback. Other hits send a plain damage
 * message to high collidable objects and impact switches, push back a shield's owner, and play a
 * sound. Every hit removes the rock.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Entities.EntityItems;
using Shipwreck.Graphics;
using Shipwreck.Physics;

#nullable enable


namespace Shipwreck.Entities
{
    class RockProjectile : Projectile
    {
        public readonly Entity Shooter;
        readonly int attackMask;
        readonly Sprite sprite;
        readonly Vector2 velocity;

        public RockProjectile(Entity shooter, Vector2 position, Vector2 velocity, int attackMask)
        {
            Mask = (int)Masks.Projectile;
            Shooter = shooter;
            Position = position;
            this.velocity = velocity;
            this.attackMask = attackMask;

            var texture = TextureDB.GetTexture("rock_projectile");
            Graphic = sprite = new Sprite(texture.Texture) { SourceRect = texture.SourceRectangle };
            sprite.Origin = new Point(4, 4);
            // The rectangle collider spans three units on each side of the position, which gives a
            // 6x6 box.
            Collider = new ColliderList(new SpriteCollider(sprite), new RectangleCollider(new Rectangle(-3, -3, 6, 6)));
        }

        public override void Update()
        {
            // attackMask is added to this fixed set, so the entities the rock can damage also stop
            // its sweep.
            var mask = Masks.Tiles | Masks.CollidableObjectHigh | Masks.BreakableObject | Masks.Shield | Masks.CollidableObjectLow | Masks.ImpactSwitch;
            Sweep(velocity, (int)mask | attackMask);

            base.Update();
        }

        protected override bool OnSweepCollideX(Collider collider, int sign) => OnCollide(collider, true, sign);
        protected override bool OnSweepCollideY(Collider collider, int sign) => OnCollide(collider, false, sign);

        bool OnCollide(Collider collider, bool xAxis, int sign)
        {
            // Every hit removes the rock, so it collides with nothing more in this sweep.
            Collider.IsEnabled = false;

            // An attack target takes one damage with knockback. The method returns here, so no
            // sound plays and no second damage message is sent.
            if ((attackMask & collider.Entity.Mask) != 0)
            {
                collider.Entity.OnMessageReceived(Shooter, Messages.Damage, new DamageData
                {
                    Weapon = this,
                    DamageAmount = 1,
                    Knockback = true
                });

                World!.Remove(this);
                return false;
            }

            // Objects and switches get a DamageData with only Weapon set, so its other fields keep
            // their defaults.
            if ((collider.Entity.Mask & (int)Masks.CollidableObjectHigh) != 0 || (collider.Entity.Mask & (int)Masks.ImpactSwitch) != 0)
            {
                collider.Entity.OnMessageReceived(Shooter, Messages.Damage, new DamageData
                {
                    Weapon = this
                });
            }

            // The shield's owner is pushed back with zero damage and no screen shake. The rock,
            // not the shooter, is the sender.
            if (collider.Entity is Shield)
            {
                Sfx.Play("shield_stopped_projectile");

                (collider.Entity as Shield)!.Owner.OnMessageReceived(this, Messages.Damage, new DamageData
                {
                    DamageAmount = 0,
                    Knockback = true,
                    SuppressScreenShake = true
                });
            }
            else
            {
                Sfx.Play("rock_projectile_hit");
            }

            World!.Remove(this);
            return true;
        }
    }
}
