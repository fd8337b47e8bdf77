/*
 * A door that opens and closes on two named triggers. It can optionally save its open state in map
 * state under its id. The base class gets the starting state from saved state when rememberState
 * is set, and from startOpen otherwise. Opening hides the door and disables its collider, and
 * closing restores both, each with a sound.
 */
using Shipwreck.State;
using Shipwreck.Audio;
using System;
using Microsoft.Xna.Framework;

namespace Shipwreck.Entities
{
	class TriggeredDoor : DoorBase
	{
		readonly bool rememberState, startOpen;
		readonly string triggerOpen;
		readonly string triggerClose;

		[MapConstructor]
		public TriggeredDoor(
			string id, Rectangle bounds, string tileset, int tile, [Optional(false)]bool startOpen, [Optional(false)]bool extendUp,
			[Optional(true)]bool rememberState, [Optional("")]string triggerOpen, [Optional("")]string triggerClose)
			: base(id, bounds, tileset, tile, extendUp, rememberState ? GameStateManager.CurrentState.MapState.GetEntityState(id, startOpen) : startOpen)
		{
			Mask = (int)(Masks.Tiles | Masks.CollidableObjectHigh);

			this.triggerOpen = triggerOpen;
			this.triggerClose = triggerClose;
			this.rememberState = rememberState;

			// startOpen records the state the door actually began in, which may come from saved
			// state, and Reset writes that value back.
			if (IsOpen) {
				this.startOpen = true;
				Collider.IsEnabled = false;
				IsVisible = false;
			} else {
				this.startOpen = false;
				Collider.IsEnabled = true;
				IsVisible = true;
			}
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			if (messageId == Messages.Trigger) {
				var triggerName = (string)messageData;
				// Only the trigger for the opposite state has any effect, so an open trigger is
				// ignored while the door is open. An empty name never matches.
				if ((IsOpen && !String.IsNullOrEmpty(triggerClose) && triggerName == triggerClose)
					|| (!IsOpen && !String.IsNullOrEmpty(triggerOpen) && triggerName == triggerOpen)) {
					IsOpen = !IsOpen;
					// Saving after each change makes the door reload in its new state.
					if (rememberState)
						GameStateManager.CurrentState.MapState.SetEntityState(id, IsOpen);
				}
			}
		}

		public override void Reset()
		{
			if (rememberState)
				GameStateManager.CurrentState.MapState.SetEntityState(id, startOpen);
		}

		protected override void OnDoorClosed()
		{
			Sfx.Play("dungeon_door_closing");
			Collider.IsEnabled = true;
			IsVisible = true;
		}

		protected override void OnDoorOpened()
		{
			Sfx.Play("dungeon_door_opening");
			Collider.IsEnabled = false;
			IsVisible = false;
		}
	}
}
