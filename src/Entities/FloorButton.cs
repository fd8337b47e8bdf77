/*
 * Checks each frame whether a player or movable object overlaps the button and turns that into
 * pressed and released trigger messages, swapping between two adjacent 16×16 tile images for up
 * and down. OnStart reads the saved fired flag from map state before the first overlap check, so a
 * oneTime stayDown button that already fired starts pressed. Fire is the only place that sets
 * hasFired and saves it. An optional triggerRelease message can push a held button back up.
 */
using System;
using Shipwreck.Audio;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shipwreck.Entities
{
	/// <summary>
	/// Pressure plate pressed by a player or movable object. It sends a trigger when
	/// pressed and another when released. With oneTime, triggers go out only until the first one
	/// fires, and that first firing is saved per map.
	/// </summary>
	class FloorButton : Entity
	{
		private readonly bool oneTime;
		private readonly string pressedTriggerSent;
		private readonly string releasedTriggerSent;
		private readonly Sprite sprite;
		private readonly bool stayDown;
		private readonly string triggerRelease;
		private readonly Rectangle upRect;
		private readonly Rectangle downRect;

		private bool hasFired;
		private bool isDown;

		public string Id
		{
			get { return Name; }
		}

		[MapConstructor]
		public FloorButton(string id, Rectangle bounds, string tileset, int tile, [Optional(true)] bool oneTime, [Optional("")] string pressedTriggerSent, [Optional("")] string releasedTriggerSent, [Optional("")] string triggerRelease, [Optional(false)] bool stayDown)
		{
			Name = id;
			Position = bounds.Center.ToVector2();

			Texture2D texture;
			Rectangle sourceRect;
			TextureDB.Get(tileset, tile, out texture, out sourceRect);

			sprite = new Sprite(texture)
			{
				Origin = new Point(8, 8)
			};

			Graphic = sprite;

			// Turns the map rectangle into one centred on the entity, then shrinks it 3 pixels per
			// side; a 16×16 tile becomes a 10×10 box starting at (-5, -5).
			bounds = new Rectangle(-bounds.Width / 2, -bounds.Height / 2, bounds.Width, bounds.Height);
			bounds.Inflate(-3, -3);
			Collider = new RectangleCollider(bounds);

			upRect = new Rectangle(sourceRect.X, sourceRect.Y, 16, 16);
			// The pressed image is the 16-pixel tile just right of the up image in the sheet.
			downRect = new Rectangle(sourceRect.X + 16, sourceRect.Y, 16, 16);

			sprite.SourceRect = upRect;

			this.oneTime = oneTime;
			this.pressedTriggerSent = pressedTriggerSent;
			this.releasedTriggerSent = releasedTriggerSent;
			this.triggerRelease = triggerRelease;
			this.stayDown = stayDown;

			DrawOrder = -1;
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			// Only a button that is down reacts, and an empty triggerRelease disables this path.
			if (isDown && messageId == Messages.Trigger && !String.IsNullOrEmpty(triggerRelease) && (string) messageData == triggerRelease)
			{
				isDown = false;

				sprite.SourceRect = upRect;

				if (!hasFired || !oneTime)
					Fire(releasedTriggerSent);
			}
		}

		public override void OnStart()
		{
			hasFired = GameStateManager.CurrentState.MapState.GetEntityState(Id, false);

			if (hasFired && stayDown && oneTime)
			{
				isDown = true;
				sprite.SourceRect = downRect;
			}

			// playSound is false here, so a button covered at start goes down silently, though its
			// pressed trigger still fires if allowed.
			CheckForObject(false);
			base.OnStart();
		}

		public override void Update()
		{
			CheckForObject(true);
		}

		private void CheckForObject(bool playSound)
		{
			if (Collide((int)(Masks.Player | Masks.MovableObject)) != null)
			{
				if (!isDown)
				{
					if (playSound)
						Sfx.Play("floor_panel");

					isDown = true;
					sprite.SourceRect = downRect;

					if (!hasFired || !oneTime)
						Fire(pressedTriggerSent);
				}
			}
			else if (isDown && !stayDown)
			{
				// With stayDown this branch is skipped, so leaving the plate does not raise it;
				// only triggerRelease does.
				isDown = false;
				sprite.SourceRect = upRect;

				if (!hasFired || !oneTime)
					Fire(releasedTriggerSent);
			}
		}

		private void Fire(string triggerName)
		{
			if (!String.IsNullOrEmpty(triggerName))
			{
				SendMessage(Messages.Trigger, triggerName);
				GameStateManager.CurrentState.MapState.SetEntityState(Id, true);

				hasFired = true;
			}
		}
	}
}
