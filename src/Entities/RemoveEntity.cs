/*
 * Waits for a trigger message that equals its trigger string. It then removes the entity named
 * targetID and itself from the world, and records both names as removed in map state.
 */
using Microsoft.Xna.Framework;
using Shipwreck.State;
using Shipwreck.Utility;

#nullable enable


namespace Shipwreck.Entities
{
    class RemoveEntity : Entity
    {
        readonly string targetID;
        readonly string trigger;

        [MapConstructor]
        public RemoveEntity(string id, Rectangle bounds, string trigger, string targetID)
        {
            Name = id;
            Position = bounds.Center.ToVector2();
            this.trigger = trigger;
            this.targetID = targetID;
        }

        public override void OnMessageReceived(Entity sender, int messageId, object? messageData)
        {
            // Base handling runs whether or not the trigger matched.
            if (messageId == Messages.Trigger && (string?)messageData == trigger)
            {
                var e = World!.FindEntity(targetID);
                World!.Remove(e);
                World!.Remove(this);
                GameStateManager.CurrentState.MapState.EntityRemoved(targetID);
                GameStateManager.CurrentState.MapState.EntityRemoved(Name!);
            }

            base.OnMessageReceived(sender, messageId, messageData);
        }
    }
}
