/*
 * A door that opens when the player has at least one small key, stands in a one-pixel strip on the
 * door's given side and faces the door. The direction sets which side the strip is on, and the
 * player must face the opposite way. When opened, the door plays sounds, spends a key, disables
 * its collider, hides, leaves the world, sends an optional trigger and records its removal in the
 * map state.
 */
namespace Shipwreck.Entities
{
    using Audio;
    using Microsoft.Xna.Framework;
    using State;

    internal class LockedDoor : DoorBase
    {
        private readonly Rectangle interactableBounds;

        private readonly Direction playerFacing;

        private readonly string triggerSent;

        [MapConstructor]
        public LockedDoor(
            string id,
            Rectangle bounds,
            string tileset,
            int tile,
            Direction direction,
            [Optional(false)]
            bool extendUp,
            [Optional("")]
            string unlockedTriggerSent)
            : base(id, bounds, tileset, tile, extendUp)
        {
            this.Mask = (int)Masks.CollidableObject;

            this.triggerSent = unlockedTriggerSent;

            switch (direction)
            {
                case Direction.Down:
                    this.playerFacing = Direction.Up;
                    // Bottom is exclusive, so this is the pixel row just below the door. Example:
                    // bounds (0,0,16,16) gives (0,16,16,1).
                    this.interactableBounds = new Rectangle(bounds.X, bounds.Bottom, bounds.Width, 1);
                    break;
                case Direction.Up:
                    this.playerFacing = Direction.Down;
                    // This is the pixel row just above the door, and the player must face Down
                    // into it.
                    this.interactableBounds = new Rectangle(bounds.X, bounds.Top - 1, bounds.Width, 1);
                    break;
                case Direction.Right:
                    this.playerFacing = Direction.Left;
                    // This is the pixel column just right of the door, and the player must face
                    // Left.
                    this.interactableBounds = new Rectangle(bounds.Right, bounds.Top, 1, bounds.Height);
                    break;
                case Direction.Left:
                    this.playerFacing = Direction.Right;
                    this.interactableBounds = new Rectangle(bounds.X - 1, bounds.Top, 1, bounds.Height);
                    break;
            }
        }

        /// <summary>
        /// Only the key-and-player check runs here; base.Update is not called.
        /// </summary>
        public override void Update()
        {
            this.CheckCollisionWithPlayer();
        }

        protected override void OnDoorOpened()
        {
            Sfx.Play("locked_door_unlocking");
            Sfx.Play("dungeon_door_opening");

            // A key is spent only here; the check below allows opening only when at least one key
            // is held.
            GameStateManager.CurrentState.DungeonState.SmallKeys--;
            this.Collider.IsEnabled = false;
            this.IsVisible = false;
            this.World.Remove(this);

            if (!string.IsNullOrEmpty(this.triggerSent))
            {
                this.SendMessage(Messages.Trigger, this.triggerSent);
            }

            // The removal is recorded under the id kept by DoorBase.
            GameStateManager.CurrentState.MapState.EntityRemoved(this.id);
        }

        private void CheckCollisionWithPlayer()
        {
            if (GameStateManager.CurrentState.DungeonState.SmallKeys <= 0)
            {
                return;
            }

            // Whatever entity is found under the player mask is cast to Player to read its facing.
            var entity = this.World.FindEntityIntersectingArea(this.interactableBounds, (int)Masks.Player);
            if (entity == null)
            {
                return;
            }

            if ((entity as Player).Facing != this.playerFacing)
            {
                return;
            }

            // Opening is handed to DoorBase through IsOpen.
            this.IsOpen = true;
        }
    }
}
