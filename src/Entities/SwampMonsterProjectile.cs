/*
 * Fires a projectile for a swamp monster, using the boss or normal sprite set, that moves by a
 * fixed velocity on each Update through Sweep. Every path through OnCollide removes the
 * projectile, so it never outlives its first collision. OnSweepCollideX and OnSweepCollideY both
 * hand off to OnCollide, which picks a reaction from the struck entity's mask. Targets in
 * attackMask take 1 damage with knockback, credited to Shooter. Low objects and impact switches
 * get a bare damage message, and shields go through HitShield, which knocks the owner back for
 * zero damage.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Physics;

namespace Shipwreck.Entities
{
	internal class SwampMonsterProjectile : Projectile
	{
		public readonly Entity Shooter;
		private readonly int attackMask;
		private readonly AnimatedSprite sprite;
		private readonly Vector2 velocity;

		public SwampMonsterProjectile(Entity shooter, Vector2 position, Vector2 velocity, int attackMask, bool boss)
		{
			Mask = (int)Masks.Projectile;
			Shooter = shooter;
			Position = position;
			this.velocity = velocity;
			this.attackMask = attackMask;
			DrawOrder = 2;

			var atlasTexture = TextureDB.GetTexture(boss ? "boss_swamp_monster_projectile" : "swamp_monster_projectile");
			Graphic = sprite = new AnimatedSprite(atlasTexture.Texture) { Origin = new Point(8, 8) };
			sprite.AddAnimations(TextureDB.GetSpriteAnimations(boss ? "boss_swamp_monster_projectile" : "swamp_monster_projectile"), new Point(atlasTexture.SourceRectangle.X, atlasTexture.SourceRectangle.Y));
			sprite.SetAnimation("default");

			// The sprite-shaped collider is paired with a 6x6 box running from -3 to +3 on each
			// axis around Position.
			Collider = new ColliderList(
					new SpriteCollider(sprite),
					new RectangleCollider(new Rectangle(-3, -3, 6, 6))
			);
		}

		public override void HitShield(Entities.EntityItems.Shield shield)
		{
			Audio.Sfx.Play("shield_stopped_projectile");
			// Zero damage with Knockback pushes the shield's owner back without hurting them, and
			// SuppressScreenShake keeps the block quiet; the sender here is the projectile, not
			// Shooter.
			shield.Owner.OnMessageReceived(this, Messages.Damage, new DamageData { DamageAmount = 0, Knockback = true, SuppressScreenShake = true });
			World.Remove(this);
		}

		public override void Update()
		{
			var mask = Masks.Tiles | Masks.CollidableObjectHigh | Masks.BreakableObject | Masks.Shield | Masks.CollidableObjectLow | Masks.ImpactSwitch;
			// attackMask is OR'd into the sweep mask, so the entity kinds this shot may damage
			// also stop the sweep and reach OnCollide.
			Sweep(velocity, (int)mask | this.attackMask);
			base.Update();
		}

		protected override bool OnSweepCollideX(Collider collider, int sign)
		{
			return OnCollide(collider, true, sign);
		}

		protected override bool OnSweepCollideY(Collider collider, int sign)
		{
			return OnCollide(collider, false, sign);
		}

		private bool OnCollide(Collider collider, bool xAxis, int sign)
		{
			// The damage check runs first, so a target in attackMask is never also treated as a
			// low object or shield; this path returns false, while the fall-through path returns
			// true.
			if (((Masks)attackMask & (Masks)collider.Entity.Mask) != Masks.None)
			{
				collider.Entity.OnMessageReceived(Shooter, Messages.Damage, new DamageData
					{
						Weapon = this,
						DamageAmount = 1,
						Knockback = true
					});
				World.Remove(this);
				return false;
			}
			// Only Weapon is set here, so the other DamageData fields keep their defaults; this
			// lets a switch or low object react to the hit.
			if (((Masks)collider.Entity.Mask & Masks.CollidableObjectLow) != Masks.None || ((Masks)collider.Entity.Mask & Masks.ImpactSwitch) != Masks.None)
			{
				collider.Entity.OnMessageReceived(Shooter, Messages.Damage, new DamageData
				{
					Weapon = this,
				});
			}

			if (collider.Entity is Entities.EntityItems.Shield)
			{
				HitShield(collider.Entity as Entities.EntityItems.Shield);
			}

			World.Remove(this);
			return true;
		}
	}
}
