/*
 * Models a wall switch that the player flips by facing it from one side, or that named trigger
 * messages flip. Every change goes through the SwitchedDown setter. The setter plays a sound,
 * swaps the sprite between two 16x16 frames, sends the optional down or up trigger and stores the
 * new state in the map state under Id. The constructor reads that stored state back, so a reloaded
 * map restores the switch. When stayDown is false, Update counts downCount from 10 to zero and
 * then pops the switch back up. For one-time switches, a non-zero downCount blocks both the setter
 * and CanInteract.
 */
using Shipwreck.Maps;
using Shipwreck.Physics;
using Shipwreck.Graphics;
using Shipwreck.State;
using Shipwreck.Audio; using Shipwreck.Utility;
using Microsoft.Xna.Framework;
using Texture2D = Microsoft.Xna.Framework.Graphics.Texture2D;

namespace Shipwreck.Entities
{
	internal class Switch : Entity, IInteractable, IReset
	{
		private readonly bool initialState;
		private readonly Rectangle interactableBounds;
		private readonly bool oneTime;
		private readonly Rectangle onRect;
		private readonly Rectangle offRect;
		private readonly Direction playerFacing;
		private readonly Sprite sprite;
		private readonly bool stayDown;
		private readonly string switchDownTriggerSent;
		private readonly string switchUpTriggerSent;
		private readonly string toggleTrigger;
		private readonly string triggerSwitchUp;
		/// <summary>
		/// Set to 10 on each switch-down. The constructor sets it to 1 for a one-time switch
		/// already used. It only decreases when stayDown is false.
		/// </summary>
		private int downCount;
		private bool switchedDown;

		public string Id => this.Name;

		public bool SwitchedDown
		{
			get { return switchedDown; }
			set
			{
				if (switchedDown != value)
				{
					// For example, a one-time switch with stayDown true keeps downCount at 10
					// after its first press, so every later change is refused.
					if (!oneTime || downCount == 0)
					{
						switchedDown = value;
						Sfx.Play("switch_toggle");
						if (switchedDown)
						{
							downCount = 10;
						}

						sprite.SourceRect = switchedDown ? onRect : offRect;
						if (value && !string.IsNullOrEmpty(switchDownTriggerSent))
						{
							SendMessage(Messages.Trigger, switchDownTriggerSent);
						}
						else if (!value && !string.IsNullOrEmpty(switchUpTriggerSent))
						{
							SendMessage(Messages.Trigger, switchUpTriggerSent);
						}

						// The value is stored under the entity's Name, which is what the
						// constructor's GetEntityState reads on reload.
						GameStateManager.CurrentState.MapState.SetEntityState(Id, value);
					}
				}
			}
		}

		[MapConstructor]
		public Switch(string id, Rectangle bounds, Direction direction, float rotation, string tileset, int tile, [Optional(false)] bool oneTime,
		[Optional(false)] bool initialState, [Optional(true)] bool stayDown, [Optional("")] string toggleTrigger, [Optional("")] string switchDownTriggerSent,
		[Optional("")] string switchUpTriggerSent, [Optional("")] string triggerSwitchUp, [Optional(16)] int size, [Optional(false)] bool collide)
		{
			DrawOrder = -1;
			Name = id;
			Position = bounds.Center.ToVector2();
			this.initialState = initialState;
			Mask = (int)(Masks.BreakableObject | Masks.CollidableObjectHigh);
			switch (direction)
			{
				case Direction.Down:
					playerFacing = Direction.Up;
					// The interaction strip is 1 pixel thick, lying size pixels into the bounds.
					// For example, with bounds Top 32 and size 16 the strip sits at y 48 across
					// the full width, and the player must face Up to use it.
					interactableBounds = new Rectangle(bounds.X, bounds.Top + size, bounds.Width, 1);
					break;
				case Direction.Up:
					playerFacing = Direction.Down;
					// With bounds Bottom 64 and size 16, the strip sits at y 47, the row just
					// above the bottom size pixels.
					interactableBounds = new Rectangle(bounds.X, bounds.Bottom - size - 1, bounds.Width, 1);
					break;
				case Direction.Right:
					playerFacing = Direction.Left;
					interactableBounds = new Rectangle(bounds.Left + size, bounds.Top, 1, bounds.Height);
					break;
				case Direction.Left:
					playerFacing = Direction.Right;
					interactableBounds = new Rectangle(bounds.Right - size - 1, bounds.Top, 1, bounds.Height);
					break;
			}

			Texture2D texture;
			Rectangle sourceRect;
			TextureDB.Get(tileset, tile, out texture, out sourceRect);
			Graphic = sprite = new Sprite(texture)
			{
				Origin = new Point(8, 8),
				Rotation = rotation
			};

			// The off frame is the tileset's frame; the on frame is the 16x16 cell immediately to
			// its right in the atlas.
			offRect = new Rectangle(sourceRect.X, sourceRect.Y, 16, 16);
			onRect = new Rectangle(sourceRect.X + 16, sourceRect.Y, 16, 16);
			if (collide)
			{
				var collisionRect = new Rectangle();
				switch (direction)
				{
					case Direction.Down:
						collisionRect = new Rectangle(bounds.X, bounds.Top, bounds.Width, size);
						break;
					case Direction.Up:
						collisionRect = new Rectangle(bounds.X, bounds.Bottom - size, bounds.Width, size);
						break;
					case Direction.Right:
						collisionRect = new Rectangle(bounds.X, bounds.Top, size, bounds.Height);
						break;
					case Direction.Left:
						collisionRect = new Rectangle(bounds.Right - size, bounds.Top, size, bounds.Height);
						break;
				}
				// The rectangle is shifted by minus the bounds centre, which equals Position, so
				// the collider box is relative to the entity.
				collisionRect = collisionRect.Translate(new Point(-bounds.Center.X, -bounds.Center.Y));

				Collider = new RectangleCollider(collisionRect);
			}

			switchedDown = GameStateManager.CurrentState.MapState.GetEntityState(Id, initialState);
			// If the stored state differs from initialState, a one-time switch has already been
			// used, and downCount 1 locks it. If stayDown is false, the next Update counts this to
			// 0 and sets SwitchedDown to false.
			if (switchedDown != initialState && oneTime)
			{
				downCount = 1;
			}
			sprite.SourceRect = switchedDown ? onRect : offRect;
			this.oneTime = oneTime;
			this.stayDown = stayDown;
			this.toggleTrigger = toggleTrigger;
			this.switchDownTriggerSent = switchDownTriggerSent;
			this.switchUpTriggerSent = switchUpTriggerSent;
			this.triggerSwitchUp = triggerSwitchUp;
		}

		public bool CanInteract(Player player)
		{
			if (!oneTime || downCount == 0)
			{
				// The player must face opposite the switch's direction and overlap the 1-pixel
				// strip; any other facing returns false.
				if (player.Facing == playerFacing)
					return player.RectangleCollider.WorldBounds.Intersects(interactableBounds);
			}
			return false;
		}

		public override void DebugDraw(IDrawer drawer, Camera camera)
		{
			base.DebugDraw(drawer, camera);
			var bounds = interactableBounds.Translate((-camera.Position).ToPoint());
			drawer.FillRectangle(bounds, Color.Gold.ColorWithAlpha(0.2f));
		}

		public void Interact()
		{
			SwitchedDown = !SwitchedDown;
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			if (messageId == Messages.Trigger)
			{
				// The toggle trigger is checked first, so if toggleTrigger and triggerSwitchUp are
				// the same string, only the toggle happens.
				if (!string.IsNullOrEmpty(toggleTrigger) && (string)messageData == toggleTrigger)
				{
					SwitchedDown = !SwitchedDown;
				}
				else if (!string.IsNullOrEmpty(triggerSwitchUp) && (string)messageData == triggerSwitchUp)
				{
					SwitchedDown = false;
				}
			}
		}

		public void Reset()
		{
			// Only the stored map state is rewritten to initialState; the live switch's sprite and
			// switchedDown stay as they are until the map reloads.
			GameStateManager.CurrentState.MapState.SetEntityState(this.Name, initialState);
		}

		public override void Update()
		{
			// While stayDown is false, a down switch lasts 10 updates. Setting SwitchedDown to
			// false then works even for one-time switches, because downCount has just reached 0.
			if (downCount > 0 && !stayDown)
			{
				downCount--;
				if (downCount == 0)
				{
					SwitchedDown = false;
				}
			}
		}
	}
}
