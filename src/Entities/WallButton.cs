/*
 * A wall switch that is pressed when the player interacts while facing it, or when an arrow hits
 * it. Pressing swaps the sprite to the "on" frame, plays a sound, sends pressedTriggerSent and
 * saves the state in map state. A button without stayPressed springs back up once downCount runs
 * out after 10 updates. A button with stayPressed stays down and loads its saved state; a release
 * trigger clears stayPressed so that Update lets it up, and makeStayPressedLater then sets
 * stayPressed again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Audio;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Text;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
	class WallButton : Entity, IInteractable, IAlwaysUpdate
	{
		readonly Rectangle interactableBounds;
		readonly bool oneTime;
		/// <summary>
		/// The off frame is the 16x16 cell at the tile's source rectangle, and the on frame is the
		/// cell 16 pixels to its right.
		/// </summary>
		readonly Rectangle onRect, offRect;
		readonly Direction playerFacing;
		readonly string pressedTriggerSent, releaseTrigger;
		readonly Sprite sprite;
		/// <summary>
		/// Counts updates before a pressed button can spring back; each press sets it to 10.
		/// </summary>
		int downCount;
		/// <summary>
		/// A copy of the constructor's stayPressed, used to set stayPressed again after a release.
		/// </summary>
		readonly bool makeStayPressedLater;

		bool stayPressed;

		bool switchedDown;

		public string Id
		{
			get { return Name; }
		}

		public bool SwitchedDown
		{
			get { return switchedDown; }
			set
			{
				if (switchedDown == value)
					return;

				// A one-time button refuses every change once pressed.
				if (oneTime && switchedDown)
					return;

				switchedDown = value;
				Sfx.Play("switch_toggle");

				if (switchedDown)
					downCount = 10;

				sprite.SourceRect = switchedDown ? onRect : offRect;

				if (value && !string.IsNullOrEmpty(pressedTriggerSent))
					SendMessage(Messages.Trigger, pressedTriggerSent);
				// The constructor reads this saved value only when stayPressed is set.
				GameStateManager.CurrentState.MapState.SetEntityState(Id, value);
			}
		}

		[MapConstructor]
		public WallButton(string id, Rectangle bounds, Direction direction, float rotation, string tileset, int tile,
			[Optional(false)]bool oneTime, [Optional("")] string pressedTriggerSent, [Optional(false)]bool stayPressed, [Optional("")] string triggerRelease)
		{
			DrawOrder = -1;
			Name = id;
			Position = bounds.Center.ToVector2();
			Mask = (int)Masks.BreakableObject;

			// The button is nudged 2 pixels toward its direction, and an 8x2 or 2x8 strip in front
			// of it becomes the spot where the player must stand facing back at it. For example, a
			// Down button with bounds (32,32,16,16) gets the strip (36,50,8,2) and needs the
			// player to face Up.
			switch (direction) {
				case Direction.Down:
					Position.Y += 2;
					playerFacing = Direction.Up;
					interactableBounds = new Rectangle(bounds.X + 4, bounds.Bottom + 2, 8, 2);
					break;
				case Direction.Up:
					Position.Y -= 2;
					playerFacing = Direction.Down;
					interactableBounds = new Rectangle(bounds.X + 4, bounds.Top - 2 - 1, 8, 2);
					break;
				case Direction.Right:
					Position.X += 2;
					playerFacing = Direction.Left;
					interactableBounds = new Rectangle(bounds.Right + 2, bounds.Top + 4, 2, 8);
					break;
				case Direction.Left:
					Position.X -= 2;
					playerFacing = Direction.Right;
					interactableBounds = new Rectangle(bounds.X - 2 - 1, bounds.Top + 4, 2, 8);
					break;
			}

			Texture2D texture;
			Rectangle src;
			TextureDB.Get(tileset, tile, out texture, out src);

			Graphic = sprite = new Sprite(texture) {Origin = new Point(8, 8), Rotation = rotation};

			// The collider covers the interaction strip, placed relative to Position.
			var colliderBounds = interactableBounds.Translate((-Position).ToPoint());
			Collider = new RectangleCollider(colliderBounds);
			offRect = new Rectangle(src.X, src.Y, 16, 16);
			onRect = new Rectangle(src.X + 16, src.Y, 16, 16);
			sprite.SourceRect = switchedDown ? onRect : offRect;

			this.oneTime = oneTime;
			this.pressedTriggerSent = pressedTriggerSent;
			this.stayPressed = this.makeStayPressedLater = stayPressed;
			this.releaseTrigger = triggerRelease;

			if (!stayPressed)
				return;
			switchedDown = GameStateManager.CurrentState.MapState.GetEntityState(Id);
			sprite.SourceRect = switchedDown ? onRect : offRect;
		}

		public bool CanInteract(Player player)
		{
			// A button that is already down cannot be interacted with, so Interact only ever
			// presses it.
			return !switchedDown && player.Facing == playerFacing && player.RectangleCollider.WorldBounds.Intersects(interactableBounds);
		}

		public void Interact()
		{
			SwitchedDown = !SwitchedDown;
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			// A release only counts while the button is down. It just clears stayPressed, and the
			// next Update with downCount at 0 lets the button up.
			if (stayPressed && messageId == Messages.Trigger && !string.IsNullOrEmpty(releaseTrigger)) {
				if ((string)messageData == releaseTrigger && switchedDown) {
					stayPressed = false;
					return;
				}
			} else if (messageId == Messages.Damage && !switchedDown && ((DamageData)messageData).Weapon is Arrow)
				SwitchedDown = true;
		}

		public override void Update()
		{
			// The collider is turned off while the button is pressed.
			Collider.IsEnabled = !SwitchedDown;
			if (downCount > 0)
				--downCount;
			// For example, a normal button pressed now springs up 10 updates later. A oneTime
			// button refuses the change and stays down.
			if (!stayPressed && downCount == 0) {
				SwitchedDown = false;
				if (makeStayPressedLater)
					stayPressed = true;
			}
		}
	}
}
