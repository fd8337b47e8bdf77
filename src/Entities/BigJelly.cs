/*
 * A mob that loops through idle, pre-jump, jump and land states, hopping up to 24 units toward the
 * player each cycle. JumpFromBossSwampMonster switches it to a second jump path, which moves
 * Position straight to a target with no sweep, draws it at order 100 and blocks damage until the
 * jump ends. Damage or a stun sends it back to idle, and its death spawns two or three SmallJelly
 * entities.
 */
#region Using Statements
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;
#endregion

namespace Shipwreck.Entities
{
	class BigJelly : Mob
	{
		private class Idle : State<BigJelly>
		{
			private int idleTime;


			public override void OnEnter()
			{
				this.idleTime = Random.Next(30, 45);

				// A hop cut short by damage or a stun leaves the sprite raised.
				this.Owner.sprite.Offset = Vector2.Zero;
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

		private class PreJump : State<BigJelly>
		{
			public override void OnEnter()
			{
				this.Owner.sprite.SetAnimation("pre-jump");
			}

			public override void OnUpdate()
			{
				if (this.Owner.sprite.CurrentAnimation.IsComplete)
				{
					this.ChangeState("jump");
				}
			}
		}

		private class Jump : State<BigJelly>
		{
			private readonly FloatTween heightTween = new FloatTween();
			private readonly Vector2Tween posTween = new Vector2Tween();

			
			public override void OnEnter()
			{
			    int duration = 30;
				if (this.Owner.jumpingFromBoss)
				{
                    // The duration grows with distance; a target 80 units away gives 60 updates.
                    duration = (int)(Vector2.Distance(this.Owner.Position, this.Owner.bossJumpTarget) * .75f);
					this.posTween.Start(this.Owner.Position, this.Owner.bossJumpTarget, duration, this.BossJump);
				}
				else
				{
					Vector2 direction = Player.Instance.Position - this.Owner.Position;
					float amount = 0f;
					if (direction != Vector2.Zero)
					{
						amount = direction.Length();
						direction.Normalize();
					}
					// Caps the hop at 24 units: a player 10 units away gives a 10-unit hop, and
					// one 50 away gives 24. If the player stands exactly on the jelly, direction
					// stays zero and the jelly hops in place.
					this.posTween.Start(this.Owner.Position, this.Owner.Position + direction * MathHelper.Min(amount, 24f), duration, ScaleFuncs.Linear);
				}
				this.heightTween.Start(0f, 4f, duration, this.OutAndBack);
				this.Owner.sprite.SetAnimation("jump");
			}
		    private float BossJump(float progress)
            {
				// Starts by moving slightly backward: progress 0.25 gives -0.125, 0.5 gives 0 and
				// 1 reaches the full target.
				return 2f * progress * progress - 1f * progress;
			}

			public override void OnUpdate()
			{
				this.posTween.Update();
				this.heightTween.Update();
				if (this.Owner.jumpingFromBoss)
				{
					// On the boss path the height is subtracted from Position itself. A normal hop
					// lifts only the sprite offset and sweeps the body along the ground, so
					// blocked movement leaves Position short of the tween value and the next sweep
					// tries to cover the gap.
					this.Owner.Position = this.posTween.CurrentValue - new Vector2(0f, this.heightTween.CurrentValue);
				}
				else
				{
					this.Owner.sprite.Offset = new Vector2(0f, -this.heightTween.CurrentValue);
					this.Owner.Sweep(this.posTween.CurrentValue - this.Owner.Position, (int)(Masks.Player | Masks.MobSweepBarriers | Masks.Enemy));
				}
				if (this.posTween.State == TweenState.Stopped)
				{
					this.Owner.jumpingFromBoss = false;
					this.ChangeState("land");
				}
			}

			/// <summary>
			/// Eases out over the first half up to 1 at progress 0.5, then eases in back to 0 at
			/// progress 1, so the hop height peaks mid-jump.
			/// </summary>
			private float OutAndBack(float progress)
			{
				if (progress < 0.5f)
				{
					return ScaleFuncs.QuadraticEaseOut(progress * 2f);
				}
				return ScaleFuncs.QuadraticEaseIn(1f - (progress - 0.5f) * 2f);
			}
		}

		private class Landing : State<BigJelly>
		{
			public override void OnEnter()
			{
				this.Owner.sprite.SetAnimation("land");
                Audio.Sfx.Play("jelly_land_big");
			}

			public override void OnUpdate()
			{
				if (this.Owner.sprite.CurrentAnimation.IsComplete)
				{
					this.ChangeState("idle");
				}
			}
		}

		private Vector2 bossJumpTarget;
		private bool jumpingFromBoss;
		private AnimatedSprite sprite;
		private SpriteCollider spriteCollider;
		private readonly StateMachine<BigJelly> stateMachine = new StateMachine<BigJelly>();

		public BigJelly(Vector2 position, DropItem item)
			: base(position, item)
		{
			this.Init ();
		}

		[MapConstructor]
		public BigJelly(string id, Rectangle bounds, [Optional(DropItem.None)] DropItem item)
			: base(id, bounds, item)
		{
			this.Init();
		}

		public void JumpFromBossSwampMonster(Vector2 startPos, Vector2 targetPosition)
		{
			// The flag and target must be set before ChangeState, because Jump.OnEnter reads them
			// to choose the boss path.
			this.jumpingFromBoss = true;
			this.Position = startPos;
			this.bossJumpTarget = targetPosition;
			this.stateMachine.ChangeState("jump");
		}

		protected override void OnKilled(Entity sender, DamageData damage)
		{
			// Each SmallJelly gets speed 3 in a direction within Pi/3 (60 degrees) of the line
			// from the killer to this jelly; Random.Chance decides whether a third is added.
			Vector2 unitToMe = (this.Position - sender.Position).NormalizedCopy();
			float randAngle = MathHelper.Pi / 3f;
			float vel = 3f;
			this.World.Add(new SmallJelly(this, Vector2.Rotate(unitToMe, Random.NextFloat(-randAngle, randAngle)) * vel));
			this.World.Add(new SmallJelly(this, Vector2.Rotate(unitToMe, Random.NextFloat(-randAngle, randAngle)) * vel));
			if (Random.Chance())
			{
				this.World.Add(new SmallJelly(this, Vector2.Rotate(unitToMe, Random.NextFloat(-randAngle, randAngle)) * vel));
			}
		}

		protected override void OnMobUpdate()
		{
			// During the boss path the jelly draws at order 100 and cannot be damaged.
			this.DrawOrder = (this.jumpingFromBoss ? 100 : 0);
			this.canBeDamaged = !this.jumpingFromBoss;
			this.stateMachine.Update();
		}

		protected override void OnStunned(Entity sender, DamageData damage)
		{
			this.stateMachine.ChangeState("idle");
			this.sprite.SetAnimation("idle");
			this.stunCooldown = 0;
		}

		protected override void OnTakeDamage(Entity sender, DamageData damage)
		{
			this.stateMachine.ChangeState("idle");
		}

		private void Init()
		{
			var texture = TextureDB.GetTexture("big_jelly");
			this.sprite = new AnimatedSprite(texture.Texture)
			{
				Origin = new Point(8, 8)
			};
			this.sprite.AddAnimations(TextureDB.GetSpriteAnimations("big_jelly"), new Point(texture.SourceRectangle.X, texture.SourceRectangle.Y));
			this.sprite.SetAnimation("idle");
			this.Graphic = this.sprite;
			this.Collider = new ColliderList(this.spriteCollider = new SpriteCollider(this.sprite), new RectangleCollider(new Rectangle(-5, -6, 10, 13)));
			this.stateMachine.Owner = this;
			this.stateMachine.AddState("idle", new Idle());
			this.stateMachine.AddState("pre-jump", new PreJump());
			this.stateMachine.AddState("jump", new Jump());
			this.stateMachine.AddState("land", new Landing());
			this.stateMachine.ChangeState("idle");
		}
	}
}
