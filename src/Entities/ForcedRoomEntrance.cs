/*
 * Region that, when the player enters, runs an EnterRoom sequence walking the player a set
 * distance in one direction and then broadcasts triggerSent. With oneTime, receiving triggerSent
 * or the optional removeTrigger records the entrance as removed and takes it out of the world.
 */
using System;
using Shipwreck.Layers;
using Shipwreck.Script.Sequences;
using Shipwreck.State;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Entities
{
	class ForcedRoomEntrance : RegionTriggerBase
	{
		private readonly bool oneTime;
		private readonly string removeTrigger;
		private readonly string triggerSent;
		private readonly Direction walkDirection;
		private readonly int walkDistance;

		[MapConstructor]
		public ForcedRoomEntrance(string id, Rectangle bounds, Direction direction, string triggerSent, [Optional(16)] int distance, [Optional(true)] bool oneTime, [Optional("")] string removeTrigger)
			: base(id, bounds, Masks.Player, false)
		{
			walkDirection = direction;
			this.triggerSent = triggerSent;
			this.removeTrigger = removeTrigger;
			walkDistance = distance;
			this.oneTime = oneTime;
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			if (messageId == Messages.Trigger)
			{
				if ((string) messageData == triggerSent || !String.IsNullOrEmpty(removeTrigger) && (string) messageData == removeTrigger)
				{
					if (oneTime)
					{
						GameStateManager.CurrentState.MapState.EntityRemoved(Name);
						World.Remove(this);
					}
				}
			}
		}

		protected override void OnEntityEnteredRegion(Entity e)
		{
			// World is captured now because the callback runs when the sequence ends, and by then
			// this entity may have been removed, leaving its World null.
			var world = World;

			ScriptLayer.Instance.RunSequence(new EnterRoom(walkDirection, walkDistance, () => world.SendMessage(this, Messages.Trigger, triggerSent, 0, true)));
		}
	}
}
