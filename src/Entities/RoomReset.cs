/*
 * Captures every entity in its room when started. When reset, it undoes their removal in map state
 * and sets each TileToggle back to its default state or calls Reset on each IReset. A reset comes
 * from a DoRoomReset message or a direct DoReset call. Instances keeps a weak reference to each
 * constructed RoomReset, which does not keep it from being collected. A trigger equal to
 * triggerRemove marks it removed, saves the game state and blocks any later reset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Layers;
using Shipwreck.State;
using Shipwreck.Utility;

#nullable enable


namespace Shipwreck.Entities
{
    class RoomReset : Entity
    {
        public static List<WeakReference> Instances = new();

        readonly Rectangle bounds;
        readonly List<Entity> entities = new();
        readonly string triggerRemove;
        bool didReset;

        [MapConstructor]
        public RoomReset(string id, Rectangle bounds, [Optional("")] string triggerRemove)
        {
            Name = id;
            Position = bounds.Center.ToVector2();
            this.bounds = bounds;
            this.triggerRemove = triggerRemove;

            Instances.Add(new WeakReference(this));
        }

        public void DoReset()
        {
            // didReset makes resetting one-shot, and the triggerRemove path also sets it.
            if (didReset)
            {
                return;
            }

            didReset = true;

            var state = GameStateManager.CurrentState.MapState;

            foreach (var entity in entities)
            {
                // Removal is undone for every captured entity before the type-specific restore.
                // TileToggle is checked first, so an entity that is also an IReset takes the
                // toggle path only.
                state.UndoEntityRemoved(entity.Name!);

                if (entity is TileToggle)
                {
                    var toggle = (entity as TileToggle)!;
                    state.SetEntityState(toggle.ID, toggle.DefaultState);
                    continue;
                }

                if (entity is IReset)
                {
                    (entity as IReset)!.Reset();
                    continue;
                }
            }

            if (World != null)
            {
                World!.Remove(this);
            }
        }

        public override void OnMessageReceived(Entity sender, int messageId, object? messageData)
        {
            var state = GameStateManager.CurrentState.MapState;

            if (messageId == Messages.DoRoomReset)
            {
                DoReset();
                return;
            }
            else if (messageId == Messages.Trigger)
            {
                if ((string?)messageData == triggerRemove)
                {
                    state.EntityRemoved(Name!);
                    // The state is saved at once, so the removal is persisted along with it.
                    GameStateManager.SaveCurrentState();

                    if (World != null)
                    {
                        World!.Remove(this);
                    }

                    didReset = true;
                    return;
                }
            }
        }

        public override void OnStart()
        {
            var roomBounds = GameLayer.Instance.Map.GetRoom(Position.ToPoint()).WorldBounds;
            // The entity list is filled once, at start, from the map room that contains this
            // entity's position. The unmasked query also returns this entity, so it is taken out
            // of the list.
            World!.FindEntitiesIntersectingArea(roomBounds, entities);
            entities.Remove(this);

            base.OnStart();
        }
    }
}
