/*
 * Places a solid pedestal that shows an item on top until the player takes it. The player must
 * stand in a thin strip just below the pedestal and face up to interact. Taking the item records
 * it as opened in the map state, which uses the same record as chests, and adds it to the game
 * state, so a reloaded pedestal appears empty.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Layers;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    class Pedestal : Entity, IInteractable
    {
        private Rectangle interactableBounds;
        private string item;
        private Sprite itemSprite;


        [MapConstructor]
        public Pedestal(string id, string item, Rectangle bounds)
        {
            Name = id;
            Position = bounds.Center.ToVector2();
            Mask = (int)Masks.CollidableObject;
            // The collider is centered on Position, which is the center of the map bounds, so it
            // covers exactly those bounds.
            Collider = new RectangleCollider(new Rectangle(-bounds.Width / 2, -bounds.Height / 2, bounds.Width, bounds.Height));

            // A 3-pixel-tall strip along the pedestal's bottom edge, where the player stands while
            // facing up at it.
            interactableBounds = new Rectangle(bounds.X, bounds.Bottom, bounds.Width, 3);

            AtlasTexture atlasTexture = TextureDB.GetTexture("pedestal");

            Graphic = new Sprite(atlasTexture.Texture)
            {
                SourceRect = atlasTexture.SourceRectangle,
                Origin = new Point(8, 8),
            };

            if (GameStateManager.CurrentState.MapState.IsChestOpened(id))
            {
                this.item = null;
            }
            else
            {
                // Only an unclaimed pedestal wraps its graphic in a list, so the item sprite can
                // be layered on top of the pedestal and removed later.
                GraphicList graphicList = new GraphicList();
                graphicList.Add(Graphic);
                Graphic = graphicList;

                this.item = item;
                AtlasTexture itemTexture = TextureDB.GetTexture(item);
                // The -8 offset lifts the item 8 pixels so it sits on top of the pedestal.
                graphicList.Add(this.itemSprite = new Sprite(itemTexture.Texture)
                {
                    SourceRect = itemTexture.SourceRectangle,
                    Origin = new Point(8, 8),
                    Offset = new Vector2(0, -8),
                });
            }
        }

        public bool CanInteract(Player player)
        {
            return !string.IsNullOrEmpty(item) && interactableBounds.Intersects(player.SpriteCollider.WorldBounds) && player.Facing == Direction.Up;
        }

        public override void DebugDraw(IDrawer drawer, Camera camera)
        {
            base.DebugDraw(drawer, camera);

            Rectangle bounds = interactableBounds.Translate((-camera.Position).ToPoint());
            drawer.FillRectangle(bounds, Color.Gold.ColorWithAlpha(0.2f));
        }

        public void Interact()
        {
            // The item is only set on a pedestal that was not yet opened, so this also makes sure
            // the graphic list from the constructor exists before RemoveItem uses it.
            if (string.IsNullOrEmpty(item)) return;

            GameStateManager.CurrentState.MapState.ChestOpened(Name);
            GameStateManager.CurrentState.AddItem(item);
            RemoveItem();
        }

        public void RemoveItem()
        {
            (this.Graphic as GraphicList).Remove(itemSprite);
            itemSprite = null;
            item = null;
        }
    }
}
