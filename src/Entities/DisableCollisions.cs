/*
 * An invisible map entity that waits for a trigger message matching its trigger string. On that
 * message, it adds every tile inside its area to the map state's disabled tiles, records itself as
 * removed and leaves the world.
 */
using Microsoft.Xna.Framework;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    internal class DisableCollisions : Entity
    {
        private Rectangle bounds;
        private readonly string trigger;

        [MapConstructor]
        public DisableCollisions(string id, Rectangle bounds, string trigger) : base()
        {
            Name = id;
            Position = bounds.Center.ToVector2();
            // Pixel bounds become tile units by integer division; with a TileSize of 16, a
            // rectangle at x=40 and 48 wide becomes tile x=2 and 3 tiles wide.
            this.bounds = new Rectangle(bounds.X / Maps.MapConstants.TileSize, bounds.Y / Maps.MapConstants.TileSize, bounds.Width / Maps.MapConstants.TileSize, bounds.Height / Maps.MapConstants.TileSize);
            this.trigger = trigger;
        }

        public override void OnMessageReceived(Entity sender, int messageId, object messageData)
        {
            if (messageId == Messages.Trigger && (string)messageData == trigger)
            {
                // Half-open loops cover exactly Width x Height tiles, starting at the top-left
                // tile.
                for (var y = bounds.Top; y < bounds.Bottom; y++)
                {
                    for (var x = bounds.Left; x < bounds.Right; x++)
                    {
                        GameStateManager.CurrentState.MapState.DisabledTiles.Add(new Point(x, y));
                    }
                }
                // Recorded under the entity's id in the map state before it removes itself.
                GameStateManager.CurrentState.MapState.EntityRemoved(Name);
                World.Remove(this);
            }
        }
    }
}
