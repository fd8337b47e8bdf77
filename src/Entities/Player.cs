/*
 * Drives the player character each frame. HandleInput turns the input state into a pending
 * movement vector and into item use or interaction, and Update then applies knockback, the damage
 * blink, facing, walking and animation before calling the base update. Health lives in the shared
 * game state: damage messages subtract from it there, and reaching zero starts the death animation
 * and later a fade to the game-over layer. The fields movement, freezeFacing and
 * playingItemAnimation carry state from input handling into Update, and movement is cleared once
 * it has been used. While the player is presenting an item, animating in a script or falling,
 * input is ignored and Update only advances the fall.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Entities.EntityItems;
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Items;
using Shipwreck.Layers;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
	public class Player : Entity, IFacing, IAlwaysUpdate, ICanFallInHoles
	{
		/// <summary>
		/// Knockback stops at screen barriers but not at damaging hazards, while walking
		/// (SweepMask) is the reverse.
		/// </summary>
		public const int KnockBackMask = (int)(Masks.Tiles | Masks.CollidableObjectHigh | Masks.ScreenBarrier | Masks.WorldEdge | Masks.Door | Masks.CollidableObjectLow);
		public const int SweepMask = (int)(Masks.Tiles | Masks.CollidableObjectHigh | Masks.WorldEdge | Masks.Door | Masks.CollidableObjectLow | Masks.DamagingHazard);

		public readonly AnimatedSprite AnimatedSprite;
		public readonly GraphicList GraphicsList;
		public readonly Collider KnockbackCollider;
		public readonly RectangleCollider RectangleCollider;
		public readonly SpriteCollider SpriteCollider;

		public bool EnableInput = true;
		public bool IsAnimatingInScript;
		public AtlasTexture ItemToPresent;
		public bool PresentingItem;

		/// <summary>
		/// Update counts this down once per frame and toggles visibility whenever it reaches a
		/// multiple of 6, so a 60-frame cooldown gives 10 blink toggles.
		/// </summary>
		private readonly int damageCooldownLength = 60;

		private readonly Vector2Tween fallTween = new Vector2Tween();
		
		/// <summary>
		/// Reused by CanInteract and cleared at the start of each call.
		/// </summary>
		private readonly List<Entity> interactionEntities = new List<Entity>();

		private int damageCooldown;
		private Direction facing;
		private bool fadingOutFromDeath;
		private bool freezeFacing;
		private Vector2 knockBackVelocity;
		/// <summary>
		/// Cycles 1, 2, 0 during diagonal movement, and the player moves only when it is non-zero,
		/// so diagonal steps happen on two frames out of three.
		/// </summary>
		private int moveFrame;
		private Vector2 movement;
		private bool playingItemAnimation;
		/// <summary>
		/// Saved by StartPresentingItem and put back by StopPresentingItem.
		/// </summary>
		private Rectangle presentingItemPreviousSourceRect;
		/// <summary>
		/// Lets the first diagonal frame snap the position to whole pixels once, not on every
		/// frame.
		/// </summary>
		private bool wasDiagonal;

		public Player()
		{
			this.HelpAroundCorners = true;
			// The static instance is the most recently constructed player, which other entities
			// such as Portal read.
			Instance = this;
			Name = "Player";
			Mask = (int)Masks.Player;
			AtlasTexture playerTexture = TextureDB.GetTexture("player");
			Graphic = GraphicsList = new GraphicList();
			AnimatedSprite = new AnimatedSprite(playerTexture.Texture)
			{
				Origin = new Point(8, 8)
			};
			AnimatedSprite.AddAnimations(TextureDB.GetSpriteAnimations("player"), new Point(playerTexture.SourceRectangle.X, playerTexture.SourceRectangle.Y));
			GraphicsList.Add(AnimatedSprite);
			AnimatedSprite.SetAnimation("down");
			// Shows frame 3 of the down animation, then clears the animation so the sprite holds
			// that still frame.
			AnimatedSprite.SourceRect = AnimatedSprite.CurrentAnimation.Frames[3].SourceRect;
			AnimatedSprite.SetAnimation(null);
			var colliders = new ColliderList();
			Collider = colliders;
			colliders.Add(SpriteCollider = new SpriteCollider(AnimatedSprite));
			// A 10x13 box from (-5,-5) relative to the position, used for walking sweeps and for
			// queries.
			colliders.Add(RectangleCollider = new RectangleCollider(new Rectangle(-5, -5, 10, 13)));
			QueryCollider = RectangleCollider;
			// Adds a 16x16 box that collides only with screen-barrier entities to the sprite and
			// rectangle colliders. Entity is set by hand because this list is not the entity's
			// Collider.
			KnockbackCollider = new ColliderList(new RectangleCollider(new Rectangle(-8, -8, 16, 16))
			{
				ManualFilter = o => o.Entity.Mask == (int)Masks.ScreenBarrier
			}, SpriteCollider, RectangleCollider) {Entity = this};
		}

		public static Player Instance { get; private set; }

		public bool IsDead
		{
			get { return GameStateManager.CurrentState.Health == 0; }
		}

		public bool IsFalling
		{
			get { return fallTween.State == TweenState.Running; }
		}

		public bool IsRecoveringFromDamage
		{
			get { return damageCooldown > 0; }
		}

		public Direction Facing
		{
			get { return facing; }
			// Switches to the walk animation for the new direction and, unless a script is
			// animating the player, freezes it on its first frame. Update writes the field
			// directly so that this freeze is skipped while walking.
			set
			{
				facing = value;
				switch (facing)
				{
					case Direction.Down:
						AnimatedSprite.SetAnimation("down");
						break;
					case Direction.Up:
						AnimatedSprite.SetAnimation("up");
						break;
					case Direction.Right:
						AnimatedSprite.SetAnimation("right");
						break;
					case Direction.Left:
						AnimatedSprite.SetAnimation("left");
						break;
				}
				if (!IsAnimatingInScript)
				{
					StopAnimating();
				}
			}
		}

		public Rectangle FallInHoleBounds
		{
			// An 8x5 box spanning x -4..+3 and y -1..+3 around the position.
			get { return new Rectangle(-4, -1, 8, 5).Translate(Position.ToPoint()); }
		}

		public IEntityItem ItemA
		{
			get
			{
				// An empty item name means no item. Each read looks the item up again through
				// ItemDB and GetPlayerItem.
				if (!string.IsNullOrEmpty(GameStateManager.CurrentState.ItemA))
				{
					return EntityItem<Player>.GetPlayerItem(ItemDB.GetItem(GameStateManager.CurrentState.ItemA), this);
				}
				return null;
			}
		}

		public IEntityItem ItemB
		{
			get
			{
				if (!string.IsNullOrEmpty(GameStateManager.CurrentState.ItemB))
				{
					return EntityItem<Player>.GetPlayerItem(ItemDB.GetItem(GameStateManager.CurrentState.ItemB), this);
				}
				return null;
			}
		}

		public Sprite Sprite
		{
			get { return AnimatedSprite; }
		}

		/// <summary>
		/// The first interactable returned by FindEntities that accepts the player wins.
		/// </summary>
		public bool CanInteract(out Entity interactableEntity)
		{
			interactionEntities.Clear();
			World.FindEntities(typeof (IInteractable), interactionEntities);
			foreach (IInteractable ia in interactionEntities)
			{
				if (ia.CanInteract(this))
				{
					interactableEntity = ia as Entity;
					return true;
				}
			}
			interactableEntity = null;
			return false;
		}

		public void FallToLocation(Vector2 target)
		{
			// Starts at the camera's top edge directly above the target. The duration is 0.35 per
			// pixel of drop; for example, a target 200 pixels below the camera gives 70. The
			// position is set at once so that the player appears at the start point before the
			// first tween update.
			fallTween.Start(new Vector2(target.X, GameLayer.Instance.Camera.Position.Y), target, (int) ((target.Y - GameLayer.Instance.Camera.Position.Y)*0.35f), ScaleFuncs.QuadraticEaseIn);
			Position = fallTween.StartValue;
		}

		public void HandleInput(InputState input)
		{
			if (IsDead || !EnableInput || PresentingItem || IsAnimatingInScript || IsFalling)
				return;
			movement = input.Movement;
			IEntityItem itemA = ItemA;
			IEntityItem itemB = ItemB;
			// A fresh press of A or B first tries to interact. Items are used only when the button
			// was held rather than just pressed, or when nothing was interacted with.
			if (input.A || input.B)
			{
				if ((!input.AJustPressed && !input.BJustPressed) || !Interact())
				{
					if (input.A && itemA != null)
					{
						// Holding the button of an item already in use continues it, and HoldDown
						// decides whether facing stays locked.
						if (itemA.IsInUse)
						{
							freezeFacing = itemA.HoldDown();
						}
						else if (itemB == null || !itemB.IsInUse)
						{
							// NeedsJustPressed items start once per press, not on every frame the
							// button is held.
							if (!itemA.NeedsJustPressed || input.AJustPressed)
							{
								freezeFacing = itemA.Use();
								string animation = itemA.GetAnimation(facing);
								// If Use locked facing and the item has an animation for this
								// direction, that animation plays, and Update restores the walk
								// pose when it completes.
								if (freezeFacing && !string.IsNullOrEmpty(animation))
								{
									StopAnimating();
									AnimatedSprite.SetAnimation(animation);
									playingItemAnimation = true;
								}
							}
						}
					}
					else if (itemA != null && itemA.IsInUse)
					{
						itemA.Release();
						freezeFacing = false;
					}
					if (input.B && itemB != null)
					{
						if (itemB.IsInUse)
						{
							freezeFacing = itemB.HoldDown();
							return;
						}
						if (itemA == null || !itemA.IsInUse)
						{
							if (!itemB.NeedsJustPressed || input.BJustPressed)
							{
								freezeFacing = itemB.Use();
								string animation = itemB.GetAnimation(facing);
								if (freezeFacing && !string.IsNullOrEmpty(animation))
								{
									StopAnimating();
									AnimatedSprite.SetAnimation(animation);
									playingItemAnimation = true;
									return;
								}
							}
						}
					}
					else if (itemB != null && ItemB.IsInUse)
					{
						ItemB.Release();
						freezeFacing = false;
						return;
					}
				}
			}
			else
			{
				// With neither button down, both items are released and facing is unlocked.
				if (itemA != null && itemA.IsInUse)
				{
					itemA.Release();
				}
				if (itemB != null && itemB.IsInUse)
				{
					itemB.Release();
				}
				freezeFacing = false;
			}
		}

		/// <summary>
		/// Releases any item in use as soon as the fall down a hole begins.
		/// </summary>
		public void OnFallingDownHole()
		{
			if (ItemA != null && ItemA.IsInUse)
			{
				ItemA.Release();
			}
			if (ItemB != null && ItemB.IsInUse)
			{
				ItemB.Release();
			}
		}

		public void OnFellInHole()
		{
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			if (IsDead)
			{
				return;
			}
			if (messageId == Messages.Damage)
			{
				var damageData = (DamageData) messageData;
				bool damaged = false;
				// During a sword challenge, damage goes to the challenge instead of health; the
				// sound plays but no cooldown is set.
				if (GameLayer.Instance.SwordChallenge != null)
				{
					// ReSharper disable once PossibleInvalidCastException
					GameLayer.Instance.SwordChallenge.OnMessageReceived(this, Messages.Damage, damageData);
					Sfx.Play("player_damage");
				}
				else if (damageCooldown <= 0 && damageData.DamageAmount > 0)
				{
					GameStateManager.CurrentState.Health -= damageData.DamageAmount;
					if (IsDead)
					{
						OnDeath();
					}
					else
					{
						Sfx.Play("player_damage");
						damageCooldown = damageCooldownLength;
						damaged = true;
					}
				}
				// A hit that just did damage has already set the cooldown to 60, so the damaged
				// flag is needed for it to still shake the camera and knock back. A fatal hit
				// leaves the cooldown untouched and passes through the first test.
				if ((damageCooldown <= 0 || damageData.DamageAmount == 0) || damaged)
				{
					if (!damageData.SuppressScreenShake)
					{
						World.Camera.Shake();
					}
					if (damageData.Knockback)
					{
						// 2 pixels per frame directly away from the sender; a sender straight to
						// the left gives (2,0), and KnockbackPlus raises this to (2.9,0).
						knockBackVelocity = (Position - sender.Position).NormalizedCopy()*2f;
					}
					if (damageData.KnockbackPlus)
					{
						knockBackVelocity *= 1.45f;
					}
				}
			}
			else if (messageId == Messages.SpikeDamage)
			{
				// Spike knockback is applied even during the cooldown, with a smaller 1.25 boost,
				// and damage is applied afterwards.
				var damageData = (DamageData) messageData;
				if (damageData.Knockback)
				{
					knockBackVelocity = (Position - sender.Position).NormalizedCopy()*2f;
				}
				if (damageData.KnockbackPlus)
				{
					knockBackVelocity *= 1.25f;
				}
				if (damageCooldown <= 0 && damageData.DamageAmount > 0)
				{
					GameStateManager.CurrentState.Health -= damageData.DamageAmount;
					if (IsDead)
					{
						OnDeath();
						return;
					}
					Sfx.Play("player_damage");
					damageCooldown = damageCooldownLength;
				}
			}
		}

		public void StartPresentingItem(string item)
		{
			if (!PresentingItem)
			{
				// Forces visibility so that a damage blink cannot hide the pose. An empty item
				// name leaves the previous ItemToPresent in place.
				IsVisible = true;
				PresentingItem = true;
				presentingItemPreviousSourceRect = AnimatedSprite.SourceRect;
				AnimatedSprite.SetAnimation("present-item");
				if (!string.IsNullOrEmpty(item))
				{
					ItemToPresent = ItemDB.GetInGameTexture(item);
				}
			}
		}

		public void StopAnimating()
		{
			// Freezes on frame 0. This is skipped while presenting so that the present pose stays.
			if (AnimatedSprite.CurrentAnimation != null && !PresentingItem)
			{
				AnimatedSprite.SourceRect = AnimatedSprite.CurrentAnimation.Frames[0].SourceRect;
				AnimatedSprite.SetAnimation(null);
			}
		}

		public void StopPresentingItem()
		{
			if (PresentingItem)
			{
				PresentingItem = false;
				AnimatedSprite.SourceRect = presentingItemPreviousSourceRect;
				AnimatedSprite.SetAnimation(null);
				ItemToPresent = null;
			}
		}

		public override void Update()
		{
			if (playingItemAnimation)
			{
				// When an item animation ends, the Facing setter restores the walk pose. This is
				// skipped when dead so that the death animation is not replaced.
				if (AnimatedSprite.CurrentAnimation == null || AnimatedSprite.CurrentAnimation.IsComplete)
				{
					if (!IsDead)
					{
						playingItemAnimation = false;
						Facing = facing;
						StopAnimating();
					}
				}
			}
			// In these states, the only extra work is advancing the fall.
			if (PresentingItem || IsAnimatingInScript || IsFalling)
			{
				if (IsFalling)
				{
					fallTween.Update();
					Position = fallTween.CurrentValue;
					// On landing, input returns. If the player is not over a hole, the fall costs
					// 1 health and starts the cooldown, unless it kills.
					if (fallTween.State == TweenState.Stopped)
					{
						EnableInput = true;
						Sfx.Play("player_damage");
						if (Collide((int)Masks.Hole) == null)
						{
							GameStateManager.CurrentState.Health--;
							if (IsDead)
							{
								OnDeath();
							}
							else
							{
								damageCooldown = damageCooldownLength;
							}
							GameLayer.Instance.Camera.Shake();
						}
					}
				}
				base.Update();
				return;
			}
			if (IsDead)
			{
				base.Update();
				// Once the death animation ends, one 60-frame fade is started (guarded by
				// fadingOutFromDeath), which ends by replacing every layer with the game-over
				// layer.
				if (AnimatedSprite.CurrentAnimation == null || AnimatedSprite.CurrentAnimation.IsComplete)
				{
					if (!fadingOutFromDeath)
					{
						fadingOutFromDeath = true;
						var fader = new FadeThroughColorLayer{FadeTime = 60};
						fader.FadeOut(delegate
						{
							LayerManager.RemoveAllLayers();
							LayerManager.AddLayer(new GameOverLayer());
						});
						LayerManager.AddLayer(fader);
					}
				}
				return;
			}
			// Knockback decays by 0.9 per frame. A speed of 2 sweeps 7 times (2, 1.8, … 1.06)
			// before 0.96 falls below the threshold and is zeroed.
			if (knockBackVelocity.LengthSquared() < 1.0f)
			{
				knockBackVelocity = Vector2.Zero;
			}
			else
			{
				Sweep(knockBackVelocity, KnockBackMask, KnockbackCollider);
				knockBackVelocity *= 0.9f;
			}
			if (damageCooldown > 0)
			{
				damageCooldown--;
				if (damageCooldown % 6 == 0)
				{
					IsVisible = !IsVisible;
				}
			}
			else
			{
				// Ensures visibility once the cooldown ends, even if the last toggle hid the
				// player.
				IsVisible = true;
			}
			if (movement != Vector2.Zero)
			{
				// Facing follows movement only when it is not frozen and no item in use forbids
				// turning.
				if (!freezeFacing)
				{
					if (ItemA == null || !ItemA.IsInUse || ItemA.CanChangeDirectionWhileUsing)
					{
						if (ItemB == null || !ItemB.IsInUse || ItemB.CanChangeDirectionWhileUsing)
						{
							facing = DirectionHelpers.GetDirectionFromVector(facing, movement);
						}
					}
				}

				// Keeps an item animation playing instead of replacing it with the walk cycle.
				if (!playingItemAnimation)
				{
					AnimatedSprite.SetAnimation(facing.AsStringLower());
				}

				if (ItemA == null || !ItemA.IsInUse || ItemA.CanWalkWhileUsing)
				{
					if (ItemB == null || !ItemB.IsInUse || ItemB.CanWalkWhileUsing)
					{
						if (movement.LengthSquared() > 0.0f)
						{
							// Straight moves are normalized to one unit per frame. Diagonal moves
							// use the raw vector on the frames chosen by moveFrame.
							if (movement.X == 0.0f || movement.Y == 0.0f)
							{
								Sweep(movement.NormalizedCopy(), SweepMask, RectangleCollider);
								moveFrame = 0;
								wasDiagonal = false;
							}
							else
							{
								if (!wasDiagonal)
								{
									Position = Vector2Ex.ToPoint(Position).ToVector2();
									wasDiagonal = true;
								}
								moveFrame = (moveFrame + 1)%3;
								if (moveFrame > 0)
								{
									Sweep(movement, SweepMask, RectangleCollider);
								}
							}
						}
						// Consumes the movement so that it is not repeated without new input.
						movement.X = 0.0f;
						movement.Y = 0.0f;
					}
					else
					{
						// An item in use blocks walking, so the walk animation stops and the
						// position snaps to whole pixels.
						if (AnimatedSprite.CurrentAnimation != null)
						{
							if (!playingItemAnimation)
							{
								StopAnimating();
							}
							wasDiagonal = false;
							Position = Vector2Ex.ToPoint(Position).ToVector2();
						}
					}
				}
				else
				{
					if (AnimatedSprite.CurrentAnimation != null)
					{
						if (!playingItemAnimation)
						{
							StopAnimating();
						}
						wasDiagonal = false;
						Position = Vector2Ex.ToPoint(Position).ToVector2();
					}
				}
			}
			else
			{
				// Idle: stop the walk animation and snap to whole pixels.
				if (AnimatedSprite.CurrentAnimation != null)
				{
					if (!playingItemAnimation)
					{
						StopAnimating();
					}
					wasDiagonal = false;
					Position = Vector2Ex.ToPoint(Position).ToVector2();
				}
			}
			base.Update();
		}

		protected override bool OnSweepCollideX(Collider collider, int sign)
		{
			// Walking into a movable object sends it a push with the direction sign. The sprite
			// collider is disabled while the object handles the message, so collision checks made
			// then ignore it.
			if ((collider.Entity.Mask & (int)Masks.MovableObject) != 0)
			{
				SpriteCollider.IsEnabled = false;
				collider.Entity.OnMessageReceived(this, Messages.PlayerPushed, new PlayerPushData {SignX = sign});
				SpriteCollider.IsEnabled = true;
			}
			return base.OnSweepCollideX(collider, sign);
		}

		protected override bool OnSweepCollideY(Collider collider, int sign)
		{
			if ((collider.Entity.Mask & (int)Masks.MovableObject) != 0)
			{
				SpriteCollider.IsEnabled = false;
				collider.Entity.OnMessageReceived(this, Messages.PlayerPushed, new PlayerPushData {SignY = sign});
				SpriteCollider.IsEnabled = true;
			}
			return base.OnSweepCollideY(collider, sign);
		}

		/// <summary>
		/// A true result makes HandleInput skip item use for this press.
		/// </summary>
		private bool Interact()
		{
			Entity ent;
			if (CanInteract(out ent))
			{
				// ReSharper disable PossibleInvalidCastException
				((IInteractable) ent).Interact();
				// ReSharper restore PossibleInvalidCastException
				return true;
			}
			return false;
		}

		private void OnDeath()
		{
			SendMessage(Messages.PlayerDied, this);
			Sfx.Play("player_death");
			Music.FadeOut();
			// ResetAlways restarts the death animation from its first frame. Items in use are
			// force-stopped rather than released.
			AnimatedSprite.SetAnimation("death", AnimationResetOption.ResetAlways);
			if (ItemA != null && ItemA.IsInUse)
			{
				ItemA.ForceStop();
			}
			if (ItemB != null && ItemB.IsInUse)
			{
				ItemB.ForceStop();
			}
		}
	}
}
