/*
 * A one-shot region that watches for the player. Each update it searches for an entity with the
 * player mask that overlaps its bounds. On the first hit it sends its trigger, hides the tiles it
 * covers on the named layer, and removes itself from the world.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Maps;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
	class TripWire : Entity, IAlwaysUpdate
	{
		readonly Rectangle bounds;
		readonly string layer;
		readonly Rectangle tileBounds;
		readonly string trigger;
		readonly int triggerMask;

		public string ID { get; private set; }

		[MapConstructor]
		public TripWire(string id, Rectangle bounds, string layer, string trigger)
		{
			Name = ID = id;
			this.layer = "TileLayer_" + layer;
			this.trigger = trigger;
			this.bounds = bounds;
			// Pixel bounds are turned into tile units by integer division. For example, with a
			// tile size of 16, (32,48,64,16) becomes (2,3,4,1).
			this.tileBounds = new Rectangle(bounds.X / MapConstants.TileSize, bounds.Y / MapConstants.TileSize, bounds.Width / MapConstants.TileSize, bounds.Height / MapConstants.TileSize);
			Position = bounds.Center.ToVector2();
			triggerMask = (int)Masks.Player;

			// The collider is placed relative to Position, which is the centre of the bounds.
			Collider = new Physics.RectangleCollider(new Rectangle(bounds.X - (int)Position.X, bounds.Y - (int)Position.Y, bounds.Width, bounds.Height));
		}

		public override void Update()
		{
			var e = World.FindEntityIntersectingArea(bounds, triggerMask);
			if (e != null)
				OnEntityEnteredRegion(e);
		}

		private void HideTiles()
		{
			var tileLayer = World.FindEntity(layer) as TileLayer;
			if (tileLayer != null)
				tileLayer.HideTiles(tileBounds);
		}

		void OnEntityEnteredRegion(Entity e)
		{
			// With an empty trigger the wire stays in the world and checks again on every update
			// without doing anything.
			if (!string.IsNullOrEmpty(trigger)) {
				SendMessage(Messages.Trigger, trigger);
				HideTiles();
				World.Remove(this);
			}
		}
	}
}
