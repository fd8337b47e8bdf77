using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Audio;
using Shipwreck.Graphics;
using Shipwreck.Physics;

namespace Shipwreck.Entities.EntityItems
{
	/// <summary>
	/// 	Represents a shield.
	/// </summary>
	internal class Shield : EntityItem<Player>, IAlwaysUpdate
	{
		/// <summary>
		/// 	The collision bounds of the shield.
		/// </summary>
		private readonly RectangleCollider collider;

		/// <summary>
		/// 	The shield's sprite.
		/// </summary>
		private readonly Sprite sprite;

		/// <summary>
		/// Source rectangles for each facing; the strip is laid out down, right, up, left at
		/// 16-pixel steps from the texture's origin.
		/// </summary>
		private readonly Rectangle up;
		private readonly Rectangle down;
		private readonly Rectangle left;
		private readonly Rectangle right;

		#region Property Definitions

		/// <summary>
		/// 	Whether or not the user can change the direction that they're facing
		/// 	while using the item.
		/// </summary>
		public override bool CanChangeDirectionWhileUsing
		{
			get { return true; }
		}

		/// <summary>
		/// 	Whether or not the player can walk while using the item.
		/// </summary>
		public override bool CanWalkWhileUsing
		{
			get { return true; }
		}

		public override bool NeedsJustPressed { get { return false; } }

		#endregion

		public Shield()
		{
			var texture = TextureDB.GetTexture("shield_anim");
			sprite = new Sprite(texture.Texture) { Origin = new Point(8, 8) };
			Graphic = sprite;

			// Mobs and projectiles sweep against the Shield mask; the shield does not block
			// terrain.
			Mask = (int)Masks.Shield;
			// Bounds start empty and are set per facing by UpdateFacing before any collision test.
			Collider = collider = new RectangleCollider(new Rectangle());

			// Up is the third 16-pixel frame, so its X is the strip origin plus 32.
			up = new Rectangle(texture.SourceRectangle.X + 32, texture.SourceRectangle.Y, 16, 16);
			down = new Rectangle(texture.SourceRectangle.X, texture.SourceRectangle.Y, 16, 16);
			left = new Rectangle(texture.SourceRectangle.X + 48, texture.SourceRectangle.Y, 16, 16);
			right = new Rectangle(texture.SourceRectangle.X + 16, texture.SourceRectangle.Y, 16, 16);
		}

		public override void ForceStop()
		{
			IsInUse = false;
			Owner.World.Remove(this);
		}

		public override string GetAnimation(Direction direction)
		{
			return null;
		}

		#region Event Handlers

		/// <summary>
		/// Facing must be set before the sweep so the collider has the right bounds when it moves;
		/// collision is checked after the move.
		/// </summary>
		public override void Update()
		{
			UpdateFacing();
			UpdatePosition();
			CheckForCollision();

			base.Update();
		}

		#endregion

		#region Private Methods

		private void CheckForCollision()
		{
			var col = Collide((int)Masks.Enemy | (int)Masks.Boss);
			if (col != null)
			{
				KnockBack(col);
			}
		}

		/// <summary>
		/// 	Knocks back the entity that collided into the shield.
		/// </summary>
		private void KnockBack(Collider collider)
		{
			// Butterflies pass through the shield with no effect on either side.
			if (collider.Entity is Butterfly)
				return;

			// Projectiles handle their own deflection, and no knockback is sent to the player for
			// them.
			if (collider.Entity is Projectile)
			{
				(collider.Entity as Projectile).HitShield(this);
				return;
			}

			// Non-mob entities are treated as both able to stun the player and able to be stunned.
			var enemy = collider.Entity as Mob;
			// Zero damage: the shield only pushes back, and screen shake is suppressed so repeated
			// blocks stay calm.
			var damageData = new DamageData { DamageAmount = 0, Knockback = true, SuppressScreenShake = true };

			// The player is pushed back by the blocked enemy unless that mob cannot stun the
			// player.
			if (enemy == null || enemy.CanStunPlayer)
			{
				Owner.OnMessageReceived(collider.Entity, Messages.Damage, damageData);
			}

			if (enemy == null || enemy.CanBeStunned)
			{
				collider.Entity.OnMessageReceived(this, Messages.Stun, damageData);
			}
		}

		/// <summary>
		/// 	Updates the facing direction of the shield.
		/// </summary>
		private void UpdateFacing()
		{
			switch (Owner.Facing)
			{
				case Direction.Right:
					sprite.SourceRect = right;
					sprite.Offset = Vector2.Zero;
					// A 2-pixel-thin strip on the facing side; for right, X 7 to 9 and Y -8 to 8
					// relative to the owner.
					collider.LocalBounds = new Rectangle(7, -8, 2, 16);
					break;

				case Direction.Left:
					sprite.SourceRect = left;
					sprite.Offset = Vector2.Zero;
					collider.LocalBounds = new Rectangle(-9, -8, 2, 16);
					break;

				case Direction.Up:
					sprite.SourceRect = up;
					// The up frame is drawn 3 pixels higher, while the collider sits just above
					// the owner at Y -9.
					sprite.Offset = new Vector2(0, -3);
					collider.LocalBounds = new Rectangle(-8, -9, 16, 2);
					break;

				case Direction.Down:
					sprite.SourceRect = down;
					sprite.Offset = Vector2.Zero;
					collider.LocalBounds = new Rectangle(-8, 8, 16, 2);
					break;
			}
		}

		public void UpdatePosition()
		{
			// The old position is needed so the world can move this entity between collision
			// cells.
			var previousPosition = Position;
			if (World != null)
			{
				// Sweeping toward the owner lets entities crossed on the way be knocked back
				// through the sweep callbacks.
				this.Sweep(Owner.Position - Position, (int)(Masks.Enemy | Masks.Boss | Masks.Projectile));
				World.UpdateCollisionList(this, previousPosition);
			}
			else
			{
				// Outside a world there is nothing to collide with, so the shield snaps straight
				// to the owner.
				Position = Owner.Position;
			}
		}

		#endregion

		#region IEntityItem Methods

		public override Boolean Use()
		{
			Sfx.Play("use_shield");
			IsInUse = true;
			Position = Owner.Position;
			UpdateFacing();
			// The shield is added to the world only while in use; Release and ForceStop remove it.
			Owner.World.Add(this);

			// Check for any entity colliding with us immediately.
			var collidingEntity = Owner.World.Collide(Collider, (int)Masks.Enemy | (int)Masks.Boss);
			if (collidingEntity != null)
			{
				KnockBack(collidingEntity);
			}

			// Returning false here, unlike the sword, reports that the use did not start a
			// one-shot action.
			return false;
		}

		public override bool HoldDown()
		{
			return false;
		}

		public override void Release()
		{
			IsInUse = false;
			Owner.World.Remove(this);
		}

		#endregion

		#region Sweep Callbacks

		/// <summary>
		/// 	Called when this entity collides with another on the x-axis during
		/// 	a sweeping motion.
		/// </summary>
		/// <param name="collider">
		/// 	The collider the entity collided with.
		/// </param>
		/// <param name="sign">
		/// 	The direction the entity was travelling.
		/// </param>
		protected override bool OnSweepCollideX(Collider collider, int sign)
		{
			// Returning false lets the sweep go on past the collider, so the shield still reaches
			// the owner.
			KnockBack(collider);
			return false;
		}

		/// <summary>
		/// 	Called when this entity collides with another on the y-axis during
		/// 	a sweeping motion.
		/// </summary>
		/// <param name="collider">
		/// 	The collider the entity collided with.
		/// </param>
		/// <param name="sign">
		/// 	The direction the entity was travelling.
		/// </param>
		protected override bool OnSweepCollideY(Collider collider, int sign)
		{
			KnockBack(collider);
			return false;
		}

		#endregion

		protected override void SetDrawOrder()
		{
			switch (Owner.Facing)
			{
				case Direction.Down:
					DrawOrder = Owner.DrawOrder + 1;
					break;
				case Direction.Up:
					// Facing up the shield is behind the player, so it draws below; in every other
					// facing it draws on top.
					DrawOrder = Owner.DrawOrder - 1;
					break;
				case Direction.Right:
				case Direction.Left:
					DrawOrder = Owner.DrawOrder + 1;
					break;
			}
		}
	}
}
