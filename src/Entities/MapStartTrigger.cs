/*
 * Sends one trigger message when the map starts. It then removes itself from the world and records
 * its removal under its id in the map state.
 */
namespace Shipwreck.Entities
{
    using Microsoft.Xna.Framework;
    using State;
    using Utility;

    internal class MapStartTrigger : Entity
    {
        private readonly string triggerSent;

        [MapConstructor]
        public MapStartTrigger(string id, Rectangle bounds, string triggerSent)
        {
            this.Name = id;
            this.Position = bounds.Center.ToVector2();
            this.triggerSent = triggerSent;
        }

        public override void OnStart()
        {
            this.SendMessage(Messages.Trigger, this.triggerSent);
            this.World.Remove(this);
            GameStateManager.CurrentState.MapState.EntityRemoved(this.Name);
        }
    }
}
