/*
 * A flying mob run by a two-state machine. It stays perched until the player comes within 32 units
 * or it takes damage, then flies a wandering path until its fly time runs out over a non-AI tile.
 * Bat forwards sweep collisions to the Flying state, which reverses the blocked part of its
 * heading, and it pauses its animation while stunned.
 */
#region Using Statements
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;
#endregion

namespace Shipwreck.Entities
{
	class Bat : Mob, ICanFly
	{
		private class Perched : State<Bat>
		{
			public override void OnEnter()
			{
				this.Owner.sprite.SetAnimation("wait");
			}

			public override void OnExit()
			{
                // Plays whenever the perch is left, whether the player came close or damage forced
                // the change.
                Audio.Sfx.Play("mob_take_flight");
			}

			public override void OnUpdate()
			{
				if (Vector2.Distance(this.Owner.Position, Player.Instance.Position) < 32f)
				{
					this.ChangeState("fly");
				}
			}
		}

		private class Flying : State<Bat>
		{
			private const float turn = MathHelper.Pi / 8f;

			private Vector2 direction;
			private float directionAngle;

			private int directionTime;
			private int flyTime;


			/// <summary>
			/// Reverses X only when the heading points into the hit side: for sign &gt; 0 the angle
			/// must lie between -Pi/2 and Pi/2, and for sign &lt; 0 outside that range. For
			/// example, angle 0.3 with sign 1 becomes about Pi - 0.3, and then PickDirection adds
			/// jitter and a new duration.
			/// </summary>
			public void OnCollideX(int sign)
			{
				if ((sign > 0 && (directionAngle > -MathHelper.Pi / 2f && directionAngle < MathHelper.Pi / 2f)) || (sign < 0 && (directionAngle < -MathHelper.Pi / 2f || directionAngle > MathHelper.Pi / 2f)))
				{
					this.direction.X *= -1f;
					this.directionAngle = Vector2Ex.Angle(this.direction);
					this.PickDirection();
				}
			}

			public void OnCollideY(int sign)
			{
				// The same test for Y: sign > 0 needs a positive angle and sign < 0 a negative
				// one.
				if ((sign > 0 && directionAngle > 0f) || (sign < 0 && directionAngle < 0f))
				{
					this.direction.Y *= -1f;
					this.directionAngle = Vector2Ex.Angle(this.direction);
					this.PickDirection();
				}
			}

			public override void OnEnter()
			{
				this.PickFlyTime();

				this.Owner.sprite.SetAnimation("fly");
				// The first heading points from the player to the bat, so the bat starts flying
				// away before the random turn is added.
				this.directionAngle = Vector2Ex.Angle(this.Owner.Position - Player.Instance.Position);				
				this.PickDirection();
			}

			public override void OnUpdate()
			{
                // every bat has a time limit to fly before trying to perch.
				this.flyTime--;
				if (this.flyTime == 0)
				{
					// A bat over an AI tile keeps flying with a fresh fly time instead of
					// perching.
					if (!GameLayer.Instance.Map.IsAITile(this.Owner.Position.ToPoint()))
					{
						this.ChangeState("perch");
					}
					else
					{
						this.PickFlyTime();
					}
				}

                // every bat has a time limit to keep moving in a single direction.
				this.directionTime--;
				if (this.directionTime == 0)
				{
					this.PickDirection();
				}

				// A zero X component leaves the mirroring as it was.
				if (this.direction.X > 0f)
				{
					this.Owner.sprite.Mirror = Mirror.None;
				}
				else if (this.direction.X < 0f)
				{
					this.Owner.sprite.Mirror = Mirror.Horizontal;
				}

				this.Owner.Sweep(this.direction, (int)(Masks.Player | Masks.FlyingMobMovementBarriers));
			}

			private void PickDirection()
			{
				// Each new heading turns the current angle by up to Pi/8 either way and lasts
				// Random.Next(5, 10) updates, so the path wanders instead of running straight.
				this.directionAngle = MathHelper.WrapAngle(this.directionAngle + Random.NextFloat(-Flying.turn, Flying.turn));
				this.direction = Vector2Ex.FromAngle(this.directionAngle);
				this.directionTime = Random.Next(5, 10);
			}

			private void PickFlyTime()
			{
				this.flyTime = Random.Next(60, 180);	
			}
		}

		private readonly AnimatedSprite sprite;
		private SpriteCollider spriteCollider;
		private readonly StateMachine<Bat> stateMachine = new StateMachine<Bat>();

		[MapConstructor]
		public Bat(string id, Rectangle bounds, [Optional(DropItem.None)] DropItem item)
			: base(id, bounds, item)
		{
			this.DrawOrder = 10;

			var texture = TextureDB.GetTexture("black_bat");
			this.sprite = new AnimatedSprite(texture.Texture);
			this.sprite.AddAnimations(TextureDB.GetSpriteAnimations("black_bat"), new Point(texture.SourceRectangle.X, texture.SourceRectangle.Y));
			this.sprite.SetAnimation("wait");

			// The origin is the centre of the wait animation's current frame.
			this.sprite.Origin = new Point(this.sprite.CurrentAnimation.CurrentFrame.SourceRect.Width / 2, this.sprite.CurrentAnimation.CurrentFrame.SourceRect.Height / 2);
			this.Graphic = this.sprite;

			var list = new ColliderList();
			this.Collider = list;
			list.Add(this.spriteCollider = new SpriteCollider(this.sprite));
			list.Add(new RectangleCollider(new Rectangle(-7, -5, 14, 10)));

			this.itemDropHeight = 10;

			this.stateMachine.Owner = this;
			this.stateMachine.AddState("perch", new Perched());
			this.stateMachine.AddState("fly", new Flying());
			this.stateMachine.ChangeState("perch");
		}

		protected override void OnMobUpdate()
		{
			this.stateMachine.Update();
		}

		protected override void OnStunned(Entity sender, DamageData damage)
		{
			this.sprite.EnableAnimation = false;
		}

		protected override bool OnSweepCollideX(Collider collider, int sign)
		{
			// Only the Flying state reacts to walls; the base handling runs in every state.
			if(this.stateMachine.CurrentState is Flying)
				(this.stateMachine.CurrentState as Flying).OnCollideX(sign);

			return base.OnSweepCollideX(collider, sign);
		}

		protected override bool OnSweepCollideY(Collider collider, int sign)
		{
			if(this.stateMachine.CurrentState is Flying)
				(this.stateMachine.CurrentState as Flying).OnCollideY(sign);

			return base.OnSweepCollideY(collider, sign);
		}

		protected override void OnTakeDamage(Entity sender, DamageData damage)
		{
			// Damage makes the bat take flight even when perched.
			this.stateMachine.ChangeState("fly");
		}

		protected override void OnUnstunned()
		{
			this.sprite.EnableAnimation = true;
		}
	}
}
