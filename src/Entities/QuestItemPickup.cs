/*
 * Quest item placed from map data that is picked up as soon as it touches the player. Pickup
 * removes it, adds the item to the game state, records the removal under its map id and runs the
 * collected sequence with the target map and marker.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Items;
using Shipwreck.Layers;
using Shipwreck.Physics;
using Shipwreck.Script.Sequences;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
	internal class QuestItemPickup : Entity, IPickup
	{
		private readonly string id;
		private readonly string itemName;
		private readonly string targetMap;
		private readonly string targetMarker;

		[MapConstructor]
		public QuestItemPickup(string id, Rectangle bounds, string itemName, string targetMap, string targetMarker)
		{
			// The entity name is the item name, while the map id is kept separately for the map
			// state.
			Name = itemName;
			Position = bounds.Center.ToVector2();
			this.id = id;
			this.itemName = itemName;
			this.targetMap = targetMap;
			this.targetMarker = targetMarker;
			Mask = (int)Masks.Pickup;
			AtlasTexture texture = ItemDB.GetInGameTexture(itemName);
			Graphic = new Sprite(texture.Texture)
			{
				Origin = new Point(texture.SourceRectangle.Width / 2, texture.SourceRectangle.Height / 2),
				SourceRect = texture.SourceRectangle
			};
			// The map rectangle is in world space; shifting it by -Position makes it local. For
			// example, (100,50,16,16) centred at (108,58) becomes (-8,-8,16,16).
			bounds = bounds.Translate((-Position).ToPoint());
			Collider = new RectangleCollider(bounds);
		}

		public void Pickup()
		{
			World.Remove(this);
			GameStateManager.CurrentState.AddItem(itemName);
			GameStateManager.CurrentState.MapState.EntityRemoved(id);
			ScriptLayer.Instance.RunSequence(new QuestItemCollectedSequence(itemName, targetMap, targetMarker));
		}

		public override void Update()
		{
			if (Collide((int)Masks.Player) != null)
			{
				Pickup();
			}
			base.Update();
		}
	}
}
