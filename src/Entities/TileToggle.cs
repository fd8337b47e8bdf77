/*
 * Shows or hides a rectangle of tiles in a named TileLayer. The state is loaded from the map state
 * by id, and markers override it both at construction and in Update. Each change from a trigger or
 * marker is written back to the map state. OnStart applies the current state to the layer. Toggle
 * flips and applies the state without saving it.
 */
using Shipwreck.Maps;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Entities
{
	internal class TileToggle : Entity, ITileToggle, IAlwaysUpdate
	{
		private readonly string layer;
		private readonly string markerOff;
		private readonly string markerOn;
		private readonly Rectangle tileBounds;
		private readonly string triggerOff;
		private readonly string triggerOn;
		private bool state;

		public bool DefaultState { get; private set; }
		public string ID { get; }

		[MapConstructor]
		public TileToggle(string id, Rectangle bounds, string layer, [Optional("")] string triggerOn, [Optional("")] string triggerOff, [Optional("")] string markerOn,
		[Optional("")] string markerOff, [Optional(true)] bool defaultState)
		{
			Name = ID = id;
			// The prefix matches TileLayer's Name format, so World.FindEntity can locate the
			// layer.
			this.layer = "TileLayer_" + layer;
			this.triggerOn = triggerOn;
			this.triggerOff = triggerOff;
			this.markerOn = markerOn;
			this.markerOff = markerOff;
			// Pixel bounds become tile units; integer division drops any part-tile remainder.
			tileBounds = new Rectangle(bounds.X / MapConstants.TileSize, bounds.Y / MapConstants.TileSize, bounds.Width / MapConstants.TileSize, bounds.Height / MapConstants.TileSize);
			Position = bounds.Center.ToVector2();
			Collider = new RectangleCollider(new Rectangle(bounds.X - (int)Position.X, bounds.Y - (int)Position.Y, bounds.Width, bounds.Height));

			DefaultState = defaultState;

			state = GameStateManager.CurrentState.MapState.GetEntityState(id, defaultState);
			// An active markerOff wins over a stored on state, and an active markerOn wins over a
			// stored off state.
			if (state && markerOff != "" && GameStateManager.CurrentState.CheckMarker(markerOff))
			{
				state = false;
			}
			else if (!state && markerOn != "" && GameStateManager.CurrentState.CheckMarker(markerOn))
			{
				state = true;
			}
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			if (messageId != Messages.Trigger)
				return;

			var trigger = (string) messageData;
			// Only the trigger for the opposite transition flips the state: triggerOff while on,
			// triggerOn while off. If both are the same string, each message toggles.
			if ((state && trigger != triggerOff) || (!state && trigger != triggerOn)) return;

			state = !state;
			GameStateManager.CurrentState.MapState.SetEntityState(ID, state);
			if (state)
				ShowTiles();
			else
				HideTiles();
		}

		public override void OnStart()
		{
			UpdateTiles();
		}

		public void Toggle()
		{
			state = !state;
			// Unlike the trigger and marker paths, this change is not saved to the map state.
			UpdateTiles();
		}

		public override void Update()
		{
			if (state && markerOff != "" && GameStateManager.CurrentState.CheckMarker(markerOff))
			{
				state = false;
				HideTiles();
				GameStateManager.CurrentState.MapState.SetEntityState(ID, state);
			}
			else if (!state && markerOn != "" && GameStateManager.CurrentState.CheckMarker(markerOn))
			{
				state = true;
				ShowTiles();
				GameStateManager.CurrentState.MapState.SetEntityState(ID, state);
			}
			base.Update();
		}

		public void UpdateTiles()
		{
			if (state)
				ShowTiles();
			else
				HideTiles();
		}

		void HideTiles()
		{
			var tileLayer = World.FindEntity(layer) as TileLayer;
			// If no layer with that name exists, nothing changes.
			if (tileLayer != null)
				tileLayer.HideTiles(tileBounds);
		}

		void ShowTiles()
		{
			var tileLayer = World.FindEntity(layer) as TileLayer;
			if (tileLayer != null)
				tileLayer.ShowTiles(tileBounds);
		}
	}
}
