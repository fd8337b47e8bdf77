/*
 * A sword swing that follows its owner, plays a directional animation and damages what it touches.
 * Use starts a swing only when none is running, picks the swing animation from the owner's facing
 * and adds the sword to the owner's world. Update then tracks the owner, tests three mask groups
 * and removes the sword once the visible animation completes. The set of colliders already struck
 * is cleared at the start of each swing, so each collider is hit at most once per swing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Physics;

namespace Shipwreck.Entities.EntityItems
{
	/// <summary>
	/// 	Represents a sword.
	/// </summary>
	internal class Sword<T> : EntityItem<T>, ISword where T : Entity, IFacing
	{
		/// <summary>
		/// Drives the SpriteCollider rather than the drawing, so hits follow the collision frames
		/// of the same animation.
		/// </summary>
		private readonly AnimatedSprite collisionSprite;
		private readonly AnimatedSprite sprite;

		public int AttackMask = (int)Masks.Enemy;

		#region Constructor

		/// <summary>
		/// Shared by all three checks in Update, so a collider that falls in more than one group is
		/// still hit only once per swing.
		/// </summary>
		private readonly HashSet<Collider> collidersHitThisSwing = new HashSet<Collider>();

		public Sword()
		{
			// Sword mask only; attack targets are found by explicit Collide calls in Update.
			Mask = (int)Masks.Sword;

			var swordTexture = TextureDB.GetTexture("sword_anim");
			sprite = new AnimatedSprite(swordTexture.Texture);

			var collisionTexture = TextureDB.GetTexture("sword_anim_collision");
			collisionSprite = new AnimatedSprite(collisionTexture.Texture);

			var anims = TextureDB.GetSpriteAnimations("sword");
			sprite.AddAnimations(anims, new Point(swordTexture.SourceRectangle.X, swordTexture.SourceRectangle.Y));
			collisionSprite.AddAnimations(anims, new Point(collisionTexture.SourceRectangle.X, collisionTexture.SourceRectangle.Y));

			Graphic = sprite;
			Collider = new SpriteCollider(collisionSprite);
		}

		#endregion

		#region IEntityItem Methods

		public override void ForceStop()
		{
			IsInUse = false;
			Owner.World.Remove(this);
		}

		#endregion

		#region Event Handlers

		public override void Update()
		{
			var previousPosition = Position;
			// The sword is placed 8 left and 8 up of the owner on every update, before any
			// collision test, so hits are checked at its current spot.
			Position = Owner.Position - new Vector2(8, 8);
			World.UpdateCollisionList(this, previousPosition);

			// Each Collide call yields one collider, so at most one new target per group is hit
			// each update. Others still touching are caught in later updates.
			var col = Collide(AttackMask);
			if (col != null && !collidersHitThisSwing.Contains(col))
			{
				collidersHitThisSwing.Add(col);
				col.Entity.OnMessageReceived(Owner, Messages.Damage, new DamageData { DamageAmount = 1, Knockback = true, Weapon = this });
			}

			col = Collide((int)Masks.Boss | (int)Masks.BreakableObject);
			if (col != null && !collidersHitThisSwing.Contains(col))
			{
				collidersHitThisSwing.Add(col);
				col.Entity.OnMessageReceived(Owner, Messages.Damage, new DamageData { DamageAmount = 1, Knockback = true, Weapon = this });
			}

			col = Collide((int)Masks.ImpactSwitch);
			if (col != null && !collidersHitThisSwing.Contains(col))
			{
				collidersHitThisSwing.Add(col);
				// Impact switches get a message with no damage data.
				col.Entity.OnMessageReceived(Owner, Messages.Damage, null);
			}

			if (sprite.CurrentAnimation.IsComplete)
			{
				IsInUse = false;
				Owner.World.Remove(this);
			}

			base.Update();
			// The collision sprite is not the Graphic, so it is stepped here by hand to keep
			// advancing with the swing.
			collisionSprite.Update();
		}

		#endregion

		#region IEntityItem Methods

		public override bool Use()
		{
			if (!IsInUse)
			{
				IsInUse = true;
				collidersHitThisSwing.Clear();

				switch (Owner.Facing)
				{
					case Direction.Down:
						sprite.SetAnimation("swing_down", AnimationResetOption.ResetAlways);
						collisionSprite.SetAnimation("swing_down", AnimationResetOption.ResetAlways);
						break;

					case Direction.Up:
						sprite.SetAnimation("swing_up", AnimationResetOption.ResetAlways);
						collisionSprite.SetAnimation("swing_up", AnimationResetOption.ResetAlways);
						break;

					case Direction.Right:
						sprite.SetAnimation("swing_right", AnimationResetOption.ResetAlways);
						collisionSprite.SetAnimation("swing_right", AnimationResetOption.ResetAlways);
						break;

					case Direction.Left:
						sprite.SetAnimation("swing_left", AnimationResetOption.ResetAlways);
						collisionSprite.SetAnimation("swing_left", AnimationResetOption.ResetAlways);
						break;
				}

				Position = Owner.Position - new Vector2(8, 8);
				Owner.World.Add(this);
				Sfx.Play("sword_swing");

				return true;
			}

			// A Use while a swing is running returns false and changes nothing.
			return false;
		}

		#endregion
	}
}
