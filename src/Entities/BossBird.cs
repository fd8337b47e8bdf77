/*
 * Runs a bird boss as a cycle of states: it waits, makes a run of short hops inside hopBounds,
 * lifts off, hovers with dive attacks, flies out of view while crows drop in, then flies back down
 * and lands to hop again. Update runs the damage flash and contact damage, then advances the state
 * machine. Every state moves the owner's Position and shadow.Offset.Y, and the shadow offset
 * serves as a height gauge: 14 on the ground, 28 in the air. At zero health the boss is recorded
 * as removed, the game is saved, and a poof sequence removes it.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.Script.Sequences;
using Shipwreck.Utility;
using System.Collections.Generic;
using System;
using Shipwreck.Audio;
using Shipwreck.Layers;
using Shipwreck.State;
using Random = Shipwreck.Utility.Random;

namespace Shipwreck.Entities
{
	/// <summary>
	/// Bird boss.
	/// </summary>
	class BossBird : Entity
	{
		/// <summary>
		/// Number of crows WaitOutOfRoom spawns and must see gone before the boss returns.
		/// </summary>
		private const int crowCount = 3;

		#region Static Graphics
		private readonly Sprite body;
		private readonly Sprite head;
		private readonly Sprite shadow;
		private readonly Sprite wingsClosed;
		private readonly AnimatedSprite wingsOpen;
		#endregion

		/// <summary>
		/// Area the boss hops, hovers and lands in, and where crows are aimed; built in the
		/// constructor from startingPosition.
		/// </summary>
		private readonly Rectangle hopBounds;
		private readonly Vector2 startingPosition;

		private readonly StateMachine<BossBird> stateMachine = new StateMachine<BossBird>();

		/// <summary>
		/// Twelve points of health; OnMessageReceived clamps it to 0 on death, and Update treats
		/// exactly 0 as dead.
		/// </summary>
		private int health = 12;
		/// <summary>
		/// Frames of invulnerability left after a hit; Update counts it down and flashes the sprite
		/// meanwhile.
		/// </summary>
		private int damageCooldown = 0;

		public override void DebugDraw(IDrawer drawer, Camera camera)
		{
			base.DebugDraw(drawer, camera);

			// 2x2 square centred on the origin, moved to the entity position and then into screen
			// space by subtracting the camera position.
			Rectangle bounds = new Rectangle(-1, -1, 2, 2);

			// draw position
			bounds = bounds.Translate(Position.ToPoint());
			bounds = bounds.Translate((-camera.Position).ToPoint());
			drawer.FillRectangle(bounds, Color.Black);

			// draw hop bounds
			bounds = hopBounds;
			bounds = bounds.Translate((-camera.Position).ToPoint());
			drawer.FillRectangle(bounds, new Color(1f, 0f, 1f, 0.2f));
		}

		[MapConstructor]
		public BossBird(string id, Rectangle bounds)
		{
			Name = id;
			// Starts 5 px above the centre of the map rectangle.
			Position = startingPosition = (bounds.Center.ToVector2() - new Vector2(0f, 5f));
			Mask = (int)Masks.Enemy;

			// A 96x48 box centred horizontally on the start, with its top 13 px above it; for a
			// start of (200,100) that is x 152..248, y 87..135.
			hopBounds = new Rectangle((int)startingPosition.X - 48, (int)startingPosition.Y - 21 + 8, 96, 48);

			GraphicList graphics = new GraphicList();
			Graphic = graphics;
			ColliderList colliders = new ColliderList();
			Collider = colliders;

			// shadow
			{
				AtlasTexture tex = TextureDB.GetTexture("bossbird_shadow");
				shadow = new Sprite(tex.Texture)
				{
					SourceRect = tex.SourceRectangle,
					Origin = new Point(tex.SourceRectangle.Width / 2, tex.SourceRectangle.Height / 2),
					Offset = new Vector2(0f, 14f)
				};
				graphics.Add(shadow);
			}

			// body
			{
				AtlasTexture tex = TextureDB.GetTexture("bossbird_body");
				body = new Sprite(tex.Texture)
				{
					SourceRect = tex.SourceRectangle,
					Origin = new Point(tex.SourceRectangle.Width / 2, tex.SourceRectangle.Height / 2)
				};
				graphics.Add(body);
				// Body, head and both wing sprites each add a collider; the shadow adds none, so
				// it never causes contact damage.
				colliders.Add(new SpriteCollider(body));
			}

			// head
			{
				AtlasTexture tex = TextureDB.GetTexture("bossbird_head");
				head = new Sprite(tex.Texture)
				{
					SourceRect = tex.SourceRectangle,
					Origin = new Point(tex.SourceRectangle.Width / 2, tex.SourceRectangle.Height / 2),
					Offset = new Vector2(0f, -12f)
				};
				graphics.Add(head);
				colliders.Add(new SpriteCollider(head));
			}

			// wings closed
			{
				AtlasTexture tex = TextureDB.GetTexture("bossbird_wings_closed");
				wingsClosed = new Sprite(tex.Texture)
				{
					SourceRect = tex.SourceRectangle,
					Origin = new Point(tex.SourceRectangle.Width / 2, tex.SourceRectangle.Height / 2),
					Offset = new Vector2(0f, -4f)
				};
				graphics.Add(wingsClosed);
				colliders.Add(new SpriteCollider(wingsClosed));
			}

			// wings open
			{
				AtlasTexture tex = TextureDB.GetTexture("bossbird_wings_open");
				wingsOpen = new AnimatedSprite(tex.Texture)
				{
					SourceRect = tex.SourceRectangle,
					IsVisible = false,
					Offset = new Vector2(0f, -8f)
				};
				wingsOpen.AddAnimations(TextureDB.GetSpriteAnimations("bossbird_wings_open"), new Point(tex.SourceRectangle.X, tex.SourceRectangle.Y));
				wingsOpen.SetAnimation("flap");
				// The origin comes from the first "flap" frame, so it can only be set after
				// SetAnimation has picked a current animation; animation stays off until LiftOff
				// enables it.
				wingsOpen.Origin = new Point(wingsOpen.CurrentAnimation.CurrentFrame.SourceRect.Width / 2, wingsOpen.CurrentAnimation.CurrentFrame.SourceRect.Height / 2);
				wingsOpen.EnableAnimation = false;
				graphics.Add(wingsOpen);
				colliders.Add(new SpriteCollider(wingsOpen));
			}

			stateMachine.Owner = this;
			stateMachine.AddState("wait", new WaitOnGround());
			stateMachine.AddState("hop", new HopOnGround());
			stateMachine.AddState("lift_off", new LiftOff());
			stateMachine.AddState("hover", new HoverAroundRoom());
			stateMachine.AddState("attack", new Attack());
			stateMachine.AddState("fly_out", new FlyOutOfRoom());
			stateMachine.AddState("wait_out", new WaitOutOfRoom());
			stateMachine.AddState("fly_down", new FlyDownToRoom());
			stateMachine.AddState("land", new LandOnGround());
			// Only the first cycle starts in "wait"; later cycles reach "hop" through
			// LandOnGround.
			stateMachine.ChangeState("wait");
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			// Hits during the cooldown or after death are ignored entirely.
			if (damageCooldown <= 0 && health > 0 && messageId == Messages.Damage)
			{
				DamageData data = (DamageData)messageData;
				health -= data.DamageAmount;
				Sfx.Play("damage");
				if (health <= 0)
				{
					health = 0;
					// Marks the boss as removed in the map state and saves before the poof plays;
					// the callback then fires the "boss_clear" trigger and takes the entity out of
					// the world.
					GameStateManager.CurrentState.MapState.EntityRemoved(Name);
					GameStateManager.SaveCurrentState();
					ScriptLayer.Instance.RunSequence(new BossPoofSequence(Collider.WorldBounds, 15f, () => { SendMessage(Messages.Trigger, "boss_clear"); World.Remove(this); }));
				}
				else
				{
					// Starts 60 frames of invulnerability; Update makes the sprite flash for that
					// time.
					damageCooldown = 60;
				}
			}
		}

		public override void Update()
		{
			// While the poof sequence runs, the boss stays visible and does nothing, with no
			// contact damage and no state updates.
			if (health == 0)
			{
				Graphic.IsVisible = true;
				return;
			}

			if (damageCooldown > 0)
			{
				--damageCooldown;
				if (damageCooldown == 0)
				{
					Graphic.IsVisible = true;
				}
				else if (damageCooldown % 3 == 0)
				{
					Graphic.IsVisible = !Graphic.IsVisible;
				}
			}

			if (health > 0)
			{
				// Touching the player deals 1 damage with knockback on every frame of overlap.
				if (Collider.Collide(Collider, Player.Instance.SpriteCollider))
				{
					Player.Instance.OnMessageReceived(this, Messages.Damage, new DamageData { DamageAmount = 1, Knockback = true });
				}

				stateMachine.Update();
			}

			base.Update();
		}

		private class WaitOnGround : State<BossBird>
		{
			private int time;

			public override void OnEnter()
			{
				time = 30;
			}

			public override void OnUpdate()
			{
				--time;
				if (time <= 0)
				{
					ChangeState("hop");
				}
			}
		}

		private class HopOnGround : State<BossBird>
		{
			/// <summary>
			/// Persists across hops because the state object is reused; it is re-rolled only after
			/// counting down to 0, so a fresh run starts after each landing.
			/// </summary>
			private int hopCount = 0;

			private readonly FloatTween heightTween = new FloatTween();
			private readonly Vector2Tween positionTween = new Vector2Tween();
			private readonly FloatTween shadowOffsetTween = new FloatTween();

			public override void OnEnter()
			{
				if (hopCount == 0)
				{
					hopCount = Random.Next(3, 6);
				}

				Owner.wingsOpen.IsVisible = false;
				Owner.wingsClosed.IsVisible = true;

				// The height and shadow both run 30-frame out-and-back curves. The height goes 0
				// to 4 to 0 and the shadow 14 to 18 to 14, so the shadow offset is back at 14 when
				// the hop ends.
				heightTween.Start(0f, 4f, 30, OutAndBack);
				shadowOffsetTween.Start(14f, 18f, 30, OutAndBack);

				// Aims at a random point but always steps 16 px toward it, then clamps into
				// hopBounds. From (100,50) toward (140,80), the unit direction (0.8,0.6) times 16
				// gives (112.8,59.6).
				Vector2 destination = Random.PointInRegion(Owner.hopBounds);
				if ((destination - Owner.Position).LengthSquared() > 0)
				{
					destination = Owner.Position + (destination - Owner.Position).NormalizedCopy() * 16f;
				}
				destination = Vector2.Clamp(destination, new Vector2(Owner.hopBounds.Left, Owner.hopBounds.Top), new Vector2(Owner.hopBounds.Right, Owner.hopBounds.Bottom));
				positionTween.Start(Owner.Position, destination, 30, ScaleFuncs.Linear);
				
				Sfx.Play("bossbird_hop");
			}

			public override void OnUpdate()
			{
				heightTween.Update();
				shadowOffsetTween.Update();
				positionTween.Update();

				Owner.Position = positionTween.CurrentValue;
				// Position is reset from the tween each frame before the height is subtracted, so
				// the lift never accumulates.
				Owner.Position.Y -= heightTween.CurrentValue;
				Owner.shadow.Offset.Y = shadowOffsetTween.CurrentValue;

				// The three tweens share a 30-frame length, so the height tween stopping marks the
				// end of the hop.
				if (heightTween.State == TweenState.Stopped)
				{
					--hopCount;
					if (hopCount > 0)
					{
						ChangeState("hop");
					}
					else
					{
						ChangeState("lift_off");
					}
				}
			}

			private static float OutAndBack(float progress)
			{
				// Maps 0..0.5 to an ease-out from 0 to 1 and 0.5..1 to an ease-in back down to 0.
				// At progress 0.25 it returns QuadraticEaseOut(0.5), and at 0.75 it returns
				// QuadraticEaseIn(0.5).
				if (progress < 0.5f)
				{
					return ScaleFuncs.QuadraticEaseOut(progress * 2);
				}
				else
				{
					return ScaleFuncs.QuadraticEaseIn(1f - (progress - 0.5f) * 2);
				}
			}
		}

		private class LiftOff : State<BossBird>
		{
			public override void OnEnter()
			{
				Owner.wingsOpen.IsVisible = true;
				Owner.wingsOpen.SetAnimation("flap", AnimationResetOption.ResetAlways);
				Owner.wingsOpen.EnableAnimation = true;

				Owner.wingsClosed.IsVisible = false;

				// play 'bird flapping wings' sfx
				Sfx.Play("bossbird_flap_wings");
			}

			public override void OnUpdate()
			{
				// move up & increase shadow offset
				if (Owner.shadow.Offset.Y < 28f)
				{
					// Starting from a shadow offset of 14, this takes 28 frames and raises the
					// bird 14 px, keeping height equal to the offset minus 14.
					Owner.shadow.Offset.Y += 0.5f;
					Owner.Position.Y -= 0.5f;
				}
				else
				{
					ChangeState("hover");
				}
			}
		}

		private class HoverAroundRoom : State<BossBird>
		{
			private int time;
			private int attackCooldown;

			private Vector2 target, dir;

			public override void OnEnter()
			{
				// The timer is reset only when it is 0. Returning from an attack keeps the
				// remaining time, so hovering lasts 135 hover frames in total.
				if (time == 0)
				{
					time = 135;
					attackCooldown = 0;
				}
				FindTarget();
			}

			public override void OnUpdate()
			{
				if (attackCooldown > 0)
				{
					--attackCooldown;
				}

				// Dives only when the bird is within 8 px horizontally of the player, above them,
				// and no more than 36 px above.
				if (attackCooldown <= 0 && Math.Abs(Owner.Position.X - Player.Instance.Position.X) <= 8f && Owner.Position.Y < Player.Instance.Position.Y && Owner.Position.Y >= Player.Instance.Position.Y - 36f)
				{
					// The cooldown only ticks inside this state, so on return from the attack
					// FindTarget picks a random point and the bird does not chase straight away.
					attackCooldown = 30;
					ChangeState("attack");
				}
				else if (Vector2.Distance(Owner.Position, target) <= 2f)
				{
					FindTarget();
				}
				else
				{
					// Moves at half a pixel per frame along the direction fixed in FindTarget,
					// retargeting once within 2 px.
					Owner.Position += dir * 0.5f;
				}

				--time;
				if (time == 0)
				{
					ChangeState("fly_out");
				}
			}

			private void FindTarget()
			{
				if (attackCooldown <= 0)
				{
					// Chases a point 14 px above the player, clamped into hopBounds, unless the
					// cooldown is still running.
					target = Player.Instance.Position - new Vector2(0f, 14f);
					target.X = MathHelper.Clamp(target.X, Owner.hopBounds.Left, Owner.hopBounds.Right);
					target.Y = MathHelper.Clamp(target.Y, Owner.hopBounds.Top, Owner.hopBounds.Bottom);
				}
				else
				{
					target = Random.PointInRegion(Owner.hopBounds);
				}
				dir = (target - Owner.Position).NormalizedCopy();
			}
		}

		private class Attack : State<BossBird>
		{
			private bool moveDown;

			public override void OnEnter()
			{
				moveDown = true;
			}

			public override void OnUpdate()
			{
				if (moveDown)
				{
					// increment height & decrement shadow offset
					if (Owner.shadow.Offset.Y > 14f)
					{
						--Owner.shadow.Offset.Y;
						++Owner.Position.Y;
					}
					else
					{
						moveDown = false;
					}
				}
				else
				{
					if (Owner.shadow.Offset.Y < 28f)
					{
						++Owner.shadow.Offset.Y;
						--Owner.Position.Y;
					}
					else
					{
						ChangeState("hover");
					}
				}
			}
		}

		private class FlyOutOfRoom : State<BossBird>
		{
			public override void OnEnter()
			{
				// play 'bird flapping wings' sfx
				Sfx.Play("bossbird_flap_wings");
				// FlyDownToRoom's OnExit sets DrawOrder back to 0 when the bird lands.
				Owner.DrawOrder = 1;
			}

			public override void OnUpdate()
			{
				// Climbs 1 px per frame until 20 px above the top of the camera's game bounds,
				// fading the shadow by 25 alpha a frame.
				if (Owner.Position.Y > Owner.World.Camera.GameBounds.Top - 20)
				{
					--Owner.Position.Y;
					++Owner.shadow.Offset.Y;
					Owner.shadow.Color.A = (byte)MathHelper.Clamp(Owner.shadow.Color.A - 25, 0, 255);
				}
				else
				{
					ChangeState("wait_out");
				}
			}
		}

		private class WaitOutOfRoom : State<BossBird>
		{
			private readonly Crow[] crows = new Crow[crowCount];
			private readonly Vector2[] targets = new Vector2[crowCount];

			private bool crowsInPlay;

			public override void OnEnter()
			{
				crowsInPlay = false;

				for (int i = 0; i < crowCount; ++i)
				{
					Crow c = new Crow();
					Owner.World.Add(c);

					// Crows start with their own state machines off and cannot be stunned, so this
					// state moves them in by hand.
					AnimatedSprite spr = c.Sprite as AnimatedSprite;
					spr.SetAnimation("fly");
					c.updateStateMachine = false;
					c.IsStunnable = false;

					crows[i] = c;

					targets[i] = Random.PointInRegion(Owner.hopBounds);
					// Each crow starts 80 px above its random target inside hopBounds.
					c.Position = targets[i] - new Vector2(0f, 80f);
				}
			}

			public override void OnUpdate()
			{
				if (crowsInPlay)
				{
					// make sure none of the crows have died
					for (int i = 0; i < crowCount; ++i)
					{
						// A crow whose World has become null has been removed, so it is counted as
						// dead.
						if (crows[i] != null && crows[i].World == null)
						{
							crows[i] = null;
						}
					}

					// transition states if all crows have died
					bool crowsDead = true;
					for (int i = 0; i < crowCount; ++i)
					{
						if (crows[i] != null)
						{
							crowsDead = false;
							break;
						}
					}

					// Only when every crow is gone does the boss come back down.
					if (crowsDead)
					{
						ChangeState("fly_down");
					}
				}
				else
				{
					// move crows down
					for (int i = 0; i < crowCount; ++i)
					{
						Crow c = crows[i];
						// Crows already released fly on their own.
						if (c.updateStateMachine)
							continue;

						c.Position.Y += 1f;
						if (c.World != null)
						{
							c.World.UpdateCollisionList(crows[i], Owner.Position);
						}

						// A crow is handed to its own "hover" state after 80 one-pixel steps reach
						// the target height, or earlier once its health falls below 2.
						if (c.Position.Y == targets[i].Y || crows[i].health < 2)
						{
							c.stateMachine.ChangeState("hover");
							c.updateStateMachine = true;
							c.IsStunnable = true;
						}
					}

					// transition states if all crows are in their states
					bool crowsInPlay = true;
					for (int i = 0; i < crowCount; ++i)
					{
						if (crows[i].updateStateMachine == false)
						{
							crowsInPlay = false;
							break;
						}
					}

					if (crowsInPlay)
					{
						this.crowsInPlay = true;
					}
				}
			}
		}

		private class FlyDownToRoom : State<BossBird>
		{
			private Vector2 target;
			public override void OnEnter()
			{
				// play 'bird flapping wings' sfx
				Sfx.Play("bossbird_flap_wings");

				// Picks a landing point and snaps X to it at once, so the descent is purely
				// vertical.
				target = Random.PointInRegion(Owner.hopBounds);
				Owner.Position.X = target.X;
				Owner.DrawOrder = 1;
			}

			public override void OnExit()
			{
				Owner.DrawOrder = 0;

				base.OnExit();
			}

			public override void OnUpdate()
			{
				if (Owner.Position.Y < target.Y)
				{
					++Owner.Position.Y;
					--Owner.shadow.Offset.Y;
					// Undoes the fly-out fade by adding 25 alpha a frame, clamped to 255.
					Owner.shadow.Color.A = (byte)MathHelper.Clamp(Owner.shadow.Color.A + 25, 0, 255);
				}
				else
				{
					ChangeState("land");
				}
			}
		}

		private class LandOnGround : State<BossBird>
		{
			public override void OnUpdate()
			{
				// move down & decrease shadow offset
				if (Owner.shadow.Offset.Y > 14f)
				{
					// Descends half a pixel per frame until the shadow offset is back at 14.
					// HopOnGround then finds hopCount at 0 and rolls a new run of hops.
					Owner.shadow.Offset.Y -= 0.5f;
					Owner.Position.Y += 0.5f;
				}
				else
				{
					ChangeState("hop");
				}
			}
		}
	}
}
