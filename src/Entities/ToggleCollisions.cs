/*
 * Turns tile collision off and on for a rectangle of tiles. It adds or removes tile points in the
 * map state's DisabledTiles, which TileCollider skips. Triggers drive the changes, and
 * disableOnStart disables the area at OnStart.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Utility;
using Shipwreck.Maps;
using Shipwreck.State;

namespace Shipwreck.Entities
{
	internal class ToggleCollisions : Entity
	{
		private readonly bool disableOnStart;
		private readonly string triggerOn;
		private readonly string triggerOff;
		
		private Rectangle bounds;

		[MapConstructor]
		public ToggleCollisions(string id, Rectangle bounds, [Optional("")] string triggerOn, [Optional("")] string triggerOff, [Optional(true)] bool disableOnStart)
		{
			Name = id;
			Position = bounds.Center.ToVector2();
			// Pixel bounds are converted to tile units; integer division drops partial tiles.
			this.bounds = new Rectangle( 
				bounds.X / MapConstants.TileSize,
				bounds.Y / MapConstants.TileSize,
				bounds.Width / MapConstants.TileSize,
				bounds.Height / MapConstants.TileSize);
			this.triggerOn = triggerOn;
			this.triggerOff = triggerOff;
			this.disableOnStart = disableOnStart;
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			if (messageId == Messages.Trigger)
			{
				// The two checks are independent; if triggerOn equals triggerOff, Disable runs and
				// then Enable, so the area ends up enabled.
				if (!string.IsNullOrEmpty(triggerOff) && (string)messageData == triggerOff)
				{
					Disable();
				}

				if (!string.IsNullOrEmpty(triggerOn) && (string)messageData == triggerOn)
				{
					Enable();
				}
			}
		}

		public override void OnStart()
		{
			if (disableOnStart)
				Disable();
			base.OnStart();
		}

		private void Disable()
		{
			// Each tile in the rectangle is added, Top to Bottom-1 by Left to Right-1.
			for (int y = bounds.Top; y < bounds.Bottom; y++)
			{
				for (int x = bounds.Left; x < bounds.Right; x++)
				{
					GameStateManager.CurrentState.MapState.DisabledTiles.Add(new Point(x, y));
				}
			}
		}

		private void Enable()
		{
			for (int y = bounds.Top; y < bounds.Bottom; y++)
			{
				for (int x = bounds.Left; x < bounds.Right; x++)
				{
					GameStateManager.CurrentState.MapState.DisabledTiles.Remove(new Point(x, y));
				}
			}
		}
	}
}
