/*
 * Once the camera's game bounds overlap its area, it checks every entity in the world, not only
 * those inside bounds. If no active entity carries the enemy or breakable-object mask, it sends
 * its trigger once. It then records itself removed, deactivates and leaves the world.
 */
using Microsoft.Xna.Framework;
using Shipwreck.State;
using Shipwreck.Utility;

#nullable enable


namespace Shipwreck.Entities
{
    class ScreenClearTrigger : Entity
    {
        readonly Rectangle bounds;
        readonly string triggerSent;

        [MapConstructor]
        public ScreenClearTrigger(string id, Rectangle bounds, string triggerSent)
        {
            Name = id;
            Position = bounds.Center.ToVector2();
            this.bounds = bounds;
            IsVisible = false;
            this.triggerSent = triggerSent;
        }

        public override void Update()
        {
            // Nothing is checked until the camera view reaches this area.
            if (!World!.Camera.GameBounds.Intersects(bounds))
            {
                return;
            }

            var hasEnemies = false;
            // One active enemy or one active breakable anywhere in the world is enough to keep
            // waiting.
            foreach (var e in World.Entities)
            {
                if ((e.Mask & (int)Masks.Enemy) != 0 && e.IsActive)
                {
                    hasEnemies = true;
                    break;
                }

                if ((e.Mask & (int)Masks.BreakableObject) != 0 && e.IsActive)
                {
                    hasEnemies = true;
                    break;
                }
            }

            if (!hasEnemies)
            {
                SendMessage(Messages.Trigger, triggerSent);
                GameStateManager.CurrentState.MapState.EntityRemoved(Name!);
                IsActive = false;
                World!.Remove(this);
            }
        }
    }
}
