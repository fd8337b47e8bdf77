/*
 * Passes one trigger name on as another. When oneTime is set, it records its removal in map state
 * and takes itself out of the world after the first relay, so it fires only once.
 */
using Microsoft.Xna.Framework;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
	class TriggerChainer : Entity
	{
		private readonly bool oneTime;
		private readonly string trigger, triggerSent;

		[MapConstructor]
		public TriggerChainer(string id, Rectangle bounds, [Optional(false)]bool oneTime, string trigger, string triggerSent)
		{
			Name = id;
			Position = bounds.Center.ToVector2();
			this.oneTime = oneTime;
			this.trigger = trigger;
			this.triggerSent = triggerSent;
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			if (messageId == Messages.Trigger && (string)messageData == trigger) {
				SendMessage(Messages.Trigger, triggerSent);
				if (oneTime) {
					GameStateManager.CurrentState.MapState.EntityRemoved(Name);
					World.Remove(this);
				}
			}
		}
	}
}
