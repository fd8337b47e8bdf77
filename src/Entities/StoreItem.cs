/*
 * A shop item the player buys by facing up while standing in a thin strip just below it and
 * interacting. Interact hands the item to the script layer, which drives the Step coroutine. Step
 * freezes the player and walks the named shopkeeper one pixel per update until it lines up with
 * the item. It then shows the item text and a buy or don't-buy choice and checks coins, the carry
 * limits and, for arrows, the bow before charging and handing over the item. Missing reply texts
 * fall back to generic store texts picked at random. Finally the shopkeeper either walks back and
 * restores its facing or stays facing down, and the player is released.
 */
using System.Collections;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Script;
using Shipwreck.Text;
using Shipwreck.Audio;
using Microsoft.Xna.Framework;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    class StoreItem : Entity, IInteractable, IScriptedSequence
    {
        readonly string id;
        readonly Rectangle interactionBounds;
        readonly string itemName;
        readonly string itemText;
        readonly string itemTextShort;
        readonly int price;
        readonly string shopKeep;
        readonly string soldText;
        readonly string notEnoughMoneyText;
        readonly string declinedText;
        readonly bool oneTime;
        readonly bool returnShopKeep;

        [MapConstructor]
        public StoreItem(string id, Rectangle bounds, string item, string itemText, int price, string itemTextShort = "", string shopKeep = "shopkeep", string soldText = "", string notEnoughMoneyText = "", string declinedText = "", bool oneTime = false, bool returnShopKeep = false)
            : base()
        {
            this.Name = item;
            this.Position = bounds.Center.ToVector2();

            // The strip is 8 wide and 2 tall, starting 4 pixels in from the left edge and just
            // below the bottom edge. For bounds at (32, 48) with size 16x16, it covers x 36..44
            // and y 64..66.
            this.interactionBounds = new Rectangle(bounds.Left + 4, bounds.Bottom, 8, 2);

            this.id = id;
            this.itemName = item;
            this.itemText = itemText;
            this.price = price;
            this.itemTextShort = itemTextShort;
            this.shopKeep = shopKeep;
            this.soldText = soldText;
            this.notEnoughMoneyText = notEnoughMoneyText;
            this.declinedText = declinedText;
            this.oneTime = oneTime;
            this.returnShopKeep = returnShopKeep;

            // The default short text id is the item text id with "_short" appended, so "item_text"
            // becomes "item_text_short".
            if (string.IsNullOrEmpty(this.itemTextShort))
            {
                this.itemTextShort = this.itemText + "_short";
            }

            this.Mask = (int)Masks.Pickup;

            var atlasTexture = TextureDB.GetTexture(item);
            this.Graphic = new Sprite(atlasTexture.Texture)
            {
                Origin = new Point(atlasTexture.SourceRectangle.Width / 2, atlasTexture.SourceRectangle.Height / 2),
                SourceRect = atlasTexture.SourceRectangle,    
            };

            // Converts the world-space bounds into offsets from the centre. Bounds at (32, 48)
            // with size 16x16 have centre (40, 56) and become (-8, -8, 16, 16).
            bounds = bounds.Translate((-this.Position).ToPoint());
            this.Collider = new RectangleCollider(bounds);
        }

        public bool CanInteract(Player player)
        {
            // Both conditions must hold: facing up, and the player's collider overlapping the
            // strip below the item.
            return player.Facing == Direction.Up && this.interactionBounds.Intersects(player.RectangleCollider.WorldBounds);
        }

        public override void DebugDraw(IDrawer drawer, Camera camera)
        {
            base.DebugDraw(drawer, camera);
            // Shifted by the camera position so the interaction strip appears in screen space,
            // tinted gold at 20% alpha.
            drawer.FillRectangle(this.interactionBounds.Translate((-camera.Position).ToPoint()), Color.Gold.ColorWithAlpha(0.2f));
        }

        public void Interact()
        {
            ScriptLayer.Instance.RunSequence(this);
        }

        public IEnumerator Step()
        {
            // The player stays under script control until the last line of this sequence.
            Player.Instance.IsAnimatingInScript = true;
            Player.Instance.Facing = Direction.Up;
            Player.Instance.StopAnimating();

            NPC shopKeeper = null;
            var shopKeeperDirection = Direction.Down;
            var shopKeeperPosition = Vector2.Zero;
            if (!string.IsNullOrEmpty(this.shopKeep))
            {
                // Looked up by name. If no entity is found or it is not an NPC, the purchase runs
                // without any shopkeeper movement.
                shopKeeper = this.World.FindEntity(this.shopKeep) as NPC;
                if (shopKeeper != null)
                {
                    shopKeeper.IsAnimatingInScript = true;
                    // The starting facing and position are stored so returnShopKeep can walk the
                    // shopkeeper back and restore them.
                    shopKeeperDirection = shopKeeper.Facing;
                    shopKeeperPosition = shopKeeper.Position;
                }
            }

            yield return null;

            if (shopKeeper != null)
            {
                // At most one of these loops does the main walk, one pixel per update, so the
                // shopkeeper ends within a pixel of the item's X. For example, from 100.5 toward
                // 96 it steps left to 95.5, then the second loop steps right once to 96.5.
                while (shopKeeper.Position.X > this.Position.X)
                {
                    shopKeeper.Facing = Direction.Left;
                    shopKeeper.Position.X -= 1;
                    yield return null;
                }

                while (shopKeeper.Position.X < this.Position.X)
                {
                    shopKeeper.Facing = Direction.Right;
                    shopKeeper.Position.X += 1;
                    yield return null;
                }

                shopKeeper.Facing = Direction.Down;
                shopKeeper.StopAnimating();
            }

            yield return null;

            // Each text waits until the display closes before the next step, so the texts appear
            // one after another.
            ScriptLayer.Instance.DisplayText(TextDB.GetText(this.itemText));
            while (ScriptLayer.Instance.IsDisplayingText) { yield return null; }

            ScriptLayer.Instance.DisplayText(TextDB.GetText(this.itemTextShort));
            // The choices attach to the short text just displayed. Choice 0 is "buy" and any other
            // choice counts as declining.
            ScriptLayer.Instance.Display.AddChoices("generic_store_buy", "generic_store_dont_buy");
            while (ScriptLayer.Instance.IsDisplayingText) { yield return null; }

            var state = GameStateManager.CurrentState;
            if (ScriptLayer.Instance.Display.CurrentChoice == 0)
            {
                if (state.Coins >= this.price)
                {
                    // The carry limits are 99 arrows, 9 apples and 9 breads. The purchase is
                    // refused only when the count is exactly at the limit.
                    if ((this.itemName == "arrow_bundle" && state.Arrows == 99) ||
                        (this.itemName == "apple" && state.Apples == 9) ||
                        (this.itemName == "bread" && state.Breads == 9))
                    {
                        ScriptLayer.Instance.DisplayText(TextDB.GetText("generic_store_item_no_room"));
                        while (ScriptLayer.Instance.IsDisplayingText) { yield return null; }
                    }
                    else if (this.itemName == "arrow_bundle" && state.HasItem("bow") == false)
                    {
                        ScriptLayer.Instance.DisplayText(TextDB.GetText("general_store_arrows_need_bow"));
                        while (ScriptLayer.Instance.IsDisplayingText) { yield return null; }
                    }
                    else
                    {
                        // Coins are taken only after the money, limit and bow checks have all
                        // passed.
                        state.Coins -= this.price;
                        if (this.itemName == "arrow_bundle")
                        {
                            // An arrow bundle adds 10 to the arrow count instead of adding an
                            // inventory item, and is presented with its own text.
                            state.Arrows += 10;
                            ScriptLayer.Instance.PresentItem(this.itemName, 1, TextDB.GetText("general_store_buy_arrow_bundle"));
                        }
                        else
                        {
                            state.AddItem(this.itemName, false);
                            ScriptLayer.Instance.PresentItem(this.itemName);
                        }
                        Sfx.Play("bought_item");

                        if (this.oneTime)
                        {
                            this.World.Remove(this);
                            // Besides leaving the world, the item is recorded as removed in the
                            // map state under its map id.
                            state.MapState.EntityRemoved(this.id);
                        }

                        // Waits for the item presentation to close before the sold reply.
                        while (ScriptLayer.Instance.IsDisplayingText) { yield return null; }

                        if (string.IsNullOrEmpty(this.soldText))
                        {
                            // With no custom sold text, a random number is appended to the generic
                            // key to choose among the numbered variants.
                            ScriptLayer.Instance.DisplayText(TextDB.GetText("generic_store_item_sold_" + Random.Next(1, 4)));
                        }
                        else
                        {
                            ScriptLayer.Instance.DisplayText(TextDB.GetText(this.soldText));
                        }
                        while (ScriptLayer.Instance.IsDisplayingText) { yield return null; }
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(this.notEnoughMoneyText))
                    {
                        ScriptLayer.Instance.DisplayText(TextDB.GetText("generic_store_item_not_enough_money_" + Random.Next(1, 4)));
                    }
                    else
                    {
                        ScriptLayer.Instance.DisplayText(TextDB.GetText(this.notEnoughMoneyText));
                    }
                    while (ScriptLayer.Instance.IsDisplayingText) { yield return null; }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(this.declinedText))
                {
                    ScriptLayer.Instance.DisplayText(TextDB.GetText("generic_store_item_not_sold_" + Random.Next(1, 4)));
                }
                else
                {
                    ScriptLayer.Instance.DisplayText(TextDB.GetText(this.declinedText));
                }
                while (ScriptLayer.Instance.IsDisplayingText) { yield return null; }
            }
            yield return null;

            if (shopKeeper != null)
            {
                if (this.returnShopKeep)
                {
                    // Mirrors the approach walk, stepping one pixel per update back toward the
                    // saved X.
                    while (shopKeeper.Position.X < shopKeeperPosition.X)
                    {
                        shopKeeper.Facing = Direction.Right;
                        shopKeeper.Position.X += 1;
                        yield return null;
                    }

                    while (shopKeeper.Position.X > shopKeeperPosition.X)
                    {
                        shopKeeper.Facing = Direction.Left;
                        shopKeeper.Position.X -= 1;
                        yield return null;
                    }

                    // The original facing is restored only when the shopkeeper walked back.
                    // Otherwise it stays facing down.
                    shopKeeper.Facing = shopKeeperDirection;
                }
                else
                {
                    shopKeeper.Facing = Direction.Down;
                    shopKeeper.StopAnimating();
                }

                shopKeeper.IsAnimatingInScript = false;
            }

            yield return null;
            // The player is released one update after the shopkeeper, as the sequence's last step.
            Player.Instance.IsAnimatingInScript = false;
        }
    }
}
