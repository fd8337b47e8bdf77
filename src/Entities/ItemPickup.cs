/*
 * An item lying on the map that is collected when it collides with the player. Each Update checks
 * for a player collision. Pickup then sends an optional trigger, removes the entity from the
 * world, adds the item to the game state and records the removal under the map id.
 */
namespace Shipwreck.Entities
{
    using Graphics;
    using Items;
    using Microsoft.Xna.Framework;
    using Physics;
    using State;
    using Utility;

    internal class ItemPickup : Entity, IPickup
    {
        private readonly string id;
        private readonly string itemName;
        private readonly string pickUpTriggerSent;

        [MapConstructor]
        public ItemPickup(string id, Rectangle bounds, string itemName, [Optional("")] string pickUpTriggerSent)
        {
            // Name holds the item name, so the map id is kept separately in id for the removal
            // record.
            this.Name = itemName;
            this.Position = bounds.Center.ToVector2();
            this.id = id;
            this.itemName = itemName;
            this.pickUpTriggerSent = pickUpTriggerSent;

            this.Mask = (int)Masks.Pickup;

            var itemSpriteSheet = ItemDB.GetInGameTexture(itemName);

            this.Graphic = new Sprite(itemSpriteSheet.Texture)
                               {
                                   Origin = new Point(
                                       itemSpriteSheet.SourceRectangle.Width / 2,
                                       itemSpriteSheet.SourceRectangle.Height / 2),
                                   SourceRect = itemSpriteSheet.SourceRectangle
                               };

            // This turns the map bounds into coordinates relative to Position. Example: bounds
            // (32,48,16,16) has center (40,56), which gives (-8,-8,16,16).
            bounds = bounds.Translate((-this.Position).ToPoint());
            this.Collider = new RectangleCollider(bounds);
        }

        public void Pickup()
        {
            // The trigger goes out before the entity leaves the world and before the item is
            // added.
            if (!string.IsNullOrEmpty(this.pickUpTriggerSent))
            {
                this.SendMessage(Messages.Trigger, this.pickUpTriggerSent);
            }

            this.World.Remove(this);
            GameStateManager.CurrentState.AddItem(this.itemName);

            GameStateManager.CurrentState.MapState.EntityRemoved(this.id);
        }

        public override void Update()
        {
            if (this.Collide((int)Masks.Player) != null)
            {
                this.Pickup();
            }

            base.Update();
        }
    }
}
