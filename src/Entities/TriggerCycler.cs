/*
 * Each time the matching trigger arrives, sends the next name in a list of up to ten, skipping
 * empty slots and wrapping back to the first slot.
 */
using System;
using Microsoft.Xna.Framework;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
	class TriggerCycler : Entity
	{
		readonly string trigger;

		int triggerIndex;
		/// <summary>
		/// Ten fixed slots filled by the constructor; empty optional names are skipped when
		/// advancing.
		/// </summary>
		readonly string[] triggerList = new string[10];

		[MapConstructor]
		public TriggerCycler(string id, Rectangle bounds, string trigger,
			string triggerSent1, string triggerSent2,
			[Optional("")]string triggerSent3, [Optional("")] string triggerSent4, [Optional("")] string triggerSent5,
			[Optional("")]string triggerSent6, [Optional("")] string triggerSent7, [Optional("")] string triggerSent8,
			[Optional("")]string triggerSent9, [Optional("")] string triggerSent10)
		{
			Name = id;
			Position = bounds.Center.ToVector2();
			this.trigger = trigger;

			triggerList[0] = triggerSent1;
			triggerList[1] = triggerSent2;
			triggerList[2] = triggerSent3;
			triggerList[3] = triggerSent4;
			triggerList[4] = triggerSent5;
			triggerList[5] = triggerSent6;
			triggerList[6] = triggerSent7;
			triggerList[7] = triggerSent8;
			triggerList[8] = triggerSent9;
			triggerList[9] = triggerSent10;
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			if (messageId == Messages.Trigger && (string)messageData == trigger) {
				// The first message sends slot 0, which is triggerSent1.
				SendMessage(Messages.Trigger, triggerList[triggerIndex]);
				triggerIndex++;
				if (triggerIndex == triggerList.Length)
					triggerIndex = 0;
				// Moves past empty slots and wraps after the last one. For example, with three
				// names set, sending slot 2 moves the index to 3; slots 3 to 9 are empty, so it
				// wraps to 0.
				while (String.IsNullOrEmpty(triggerList[triggerIndex])) {
					if (triggerIndex == triggerList.Length - 1)
						triggerIndex = 0;
					else
						triggerIndex++;
				}
			}
		}
	}
}
