/*
 * Sends intervalTriggerSent every interval updates. A triggerRemove message records the removal in
 * the map state and removes the entity.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Utility;
using Shipwreck.Maps;
using Shipwreck.State;

namespace Shipwreck.Entities
{
	internal class TimeTrigger : Entity
	{
		private readonly int interval;
		private readonly string triggerRemove;
		private readonly string triggerSent;
		private int timer;

		[MapConstructor]
		public TimeTrigger(string id, Rectangle bounds, int interval, string intervalTriggerSent, [Optional(-1)] int initialTime, [Optional("")] string triggerRemove)
		{
			Name = id;
			Position = bounds.Center.ToVector2();
			IsVisible = false;
			this.interval = interval;
			// The timer counts down to the next send. For example, interval 60 and initialTime 20
			// give a timer of 40, so the first send comes after 40 updates; the default of -1
			// waits the full interval.
			timer = initialTime < 0 ? interval : interval - initialTime;
			triggerSent = intervalTriggerSent;
			this.triggerRemove = triggerRemove;
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			if (messageId == Messages.Trigger && !string.IsNullOrEmpty(triggerRemove) && (string)messageData == triggerRemove)
			{
				GameStateManager.CurrentState.MapState.EntityRemoved(Name);
				World.Remove(this);
			}
		}

		public override void Update()
		{
			timer--;
			// The trigger fires when the count reaches 0, or at once when initialTime used up the
			// whole interval.
			if (timer <= 0)
			{
				SendMessage(Messages.Trigger, triggerSent);
				timer = interval;
			}
		}
	}
}
