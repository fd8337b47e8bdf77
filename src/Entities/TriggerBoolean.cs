/*
 * Acts as an AND gate over two named trigger inputs. It sends triggerSent once both inputs have
 * been received. Each input flag is stored in map state under the entity id plus "_t1" or "_t2",
 * so a half-finished state survives a reload. Every change to a flag goes through Fire, which
 * saves both flags and then sends either triggerSent or the optional undoTriggerSent. The reset
 * trigger clears and saves both flags without sending anything.
 */
using Microsoft.Xna.Framework;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
	/// <summary>
	/// A general-purpose class that implements conditional (AND) triggers.
	/// </summary>
	class TriggerBoolean : Entity, IAlwaysUpdate
	{
		/// <summary>
		/// Trigger names are matched against Trigger message data; triggerSent fires only
		/// when both inputs have been received.
		/// </summary>
		private readonly string trigger1, trigger2, triggerSent, triggerReset;
		private readonly string undoTrigger1, undoTrigger2, undoTriggerSent;
		private bool gotTrigger1, gotTrigger2;

		[MapConstructor]
		// ReSharper disable once TooManyDependencies
		public TriggerBoolean(string id, Rectangle bounds,
			string trigger1, [Optional("")]string undoTrigger1,
			string trigger2, [Optional("")]string undoTrigger2,
			string triggerSent, [Optional("")]string undoTriggerSent,
			[Optional("")]string triggerReset)
		{
			Name = id;
			Position = bounds.Center.ToVector2();
			this.trigger1 = trigger1; this.trigger2 = trigger2; this.triggerSent = triggerSent;
			this.undoTrigger1 = undoTrigger1; this.undoTrigger2 = undoTrigger2; this.undoTriggerSent = undoTriggerSent;
			this.triggerReset = triggerReset;

			// Restores the flags saved under these keys by Fire or by a reset.
			gotTrigger1 = GameStateManager.CurrentState.MapState.GetEntityState(id + "_t1");
			gotTrigger2 = GameStateManager.CurrentState.MapState.GetEntityState(id + "_t2");
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			if (messageId != Messages.Trigger)
				return;
			var triggerName = (string)messageData;

			// The reset is handled before the inputs, so a name that matches both the reset and an
			// input leaves that input set.
			if (!string.IsNullOrEmpty(triggerReset) && triggerName == triggerReset) {
				gotTrigger1 = gotTrigger2 = false;
				GameStateManager.CurrentState.MapState.SetEntityState(Name + "_t1", gotTrigger1);
				GameStateManager.CurrentState.MapState.SetEntityState(Name + "_t2", gotTrigger2);
			}

			// The guard ignores repeats, so a duplicate trigger1 does not send triggerSent again.
			if (triggerName == trigger1 && !gotTrigger1) {
				gotTrigger1 = true;
				Fire();
			}
			if (triggerName == trigger2 && !gotTrigger2) {
				gotTrigger2 = true;
				Fire();
			}
			// Let the trigger get undone in any situation:
			if (!string.IsNullOrEmpty(undoTrigger1) && undoTrigger1 == triggerName && gotTrigger1) {
				gotTrigger1 = false;
				Fire();
			}
			if (!string.IsNullOrEmpty(undoTrigger2) && undoTrigger2 == triggerName && gotTrigger2) {
				gotTrigger2 = false;
				Fire();
			}
		}

		private void Fire()
		{
			GameStateManager.CurrentState.MapState.SetEntityState(Name + "_t1", gotTrigger1);
			GameStateManager.CurrentState.MapState.SetEntityState(Name + "_t2", gotTrigger2);

			// For example, trigger1 alone gives (true, false) and sends undoTriggerSent if it is
			// set. Trigger2 then gives (true, true) and sends triggerSent. Undoing either input
			// afterwards sends undoTriggerSent again.
			if (gotTrigger1 && gotTrigger2)
				SendMessage(Messages.Trigger, triggerSent);
			else if (!string.IsNullOrEmpty(undoTriggerSent))
				SendMessage(Messages.Trigger, undoTriggerSent);
		}
	}
}
