/*
 * A map-placed chest that the player opens by facing up from a thin strip just below it. Interact
 * saves the chest as opened in the map state, credits its contents to the game state and shows the
 * item through the script layer. For coins, it instead turns on a throw that Update carries out,
 * spawning the coins one by one over a fixed number of ticks. Update also keeps the collider from
 * blocking a player who overlapped the chest when it started, until that player steps off.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    internal class Chest : Entity, IInteractable
    {
        /// <summary>
        /// Number of Update ticks over which a chest's coins are spread; with quantity 10 a coin
        /// spawns every 3 ticks.
        /// </summary>
        private const float coinThrowTime = 30;
        private readonly Rectangle closedRect;
        private readonly Rectangle openRect;
        private readonly Rectangle interactableBounds;
        private readonly DropItem item;
        private readonly string itemName;
        private readonly Sprite sprite;
        /// <summary>
        /// Ticks between two coins, set in Interact as coinThrowTime / quantity.
        /// </summary>
        private float coinSpawn;
        /// <summary>
        /// Counts Update ticks during a throw; the remainder after each spawn is kept, so
        /// fractional intervals average out.
        /// </summary>
        private float coinTimer;
        /// <summary>
        /// True when the player overlapped the chest in OnStart; cleared in Update once they no
        /// longer overlap.
        /// </summary>
        private bool isPlayerOn;
        /// <summary>
        /// Set only around the overlap check in Update, so the filter does not hide the player from
        /// that check.
        /// </summary>
        private bool manualCollisionTest;
        private bool opened;
        /// <summary>
        /// Amount granted for counted items; for coins it is decremented as each coin is spawned.
        /// </summary>
        private int quantity;
        private bool throwCoins;

        /// <summary>
        /// Built from map data: quantity defaults to 1 and genericItem to an empty string.
        /// </summary>
        [MapConstructor]
        public Chest(string id, Rectangle bounds, DropItem item, [Optional(1)] int quantity, [Optional("")] string genericItem) : base()
        {
            Name = id;
            this.item = item;

            Mask = (int)Masks.CollidableObjectLow;
            Position = new Vector2(bounds.X, bounds.Y);

            Collider = new RectangleCollider(new Rectangle(1, 3, 14, 13));
            ((RectangleCollider)Collider).ManualFilter = (Collider other) => manualCollisionTest || !(other.Entity is Player) || !isPlayerOn;
            // A 3-pixel strip in world coordinates directly under the chest's bounds, as wide as
            // the chest; CanInteract and DebugDraw use it.
            interactableBounds = new Rectangle(bounds.X, bounds.Bottom, bounds.Width, 3);

            var texture = TextureDB.GetTexture("chest");
            // Closed and open frames are the first and second 16x16 cells of the "chest" texture
            // region.
            closedRect = new Rectangle(texture.SourceRectangle.X, texture.SourceRectangle.Y, 16, 16);
            openRect = new Rectangle(texture.SourceRectangle.X + 16, texture.SourceRectangle.Y, 16, 16);

            Graphic = sprite = new Sprite(texture.Texture);
            // Read from saved map state, so a chest opened earlier shows as open and refuses
            // interaction when rebuilt.
            opened = GameStateManager.CurrentState.MapState.IsChestOpened(id);
            sprite.SourceRect = opened ? openRect : closedRect;

            // itemName starts as genericItem and is replaced only for the listed DropItem values;
            // other values keep genericItem, which Interact's default case adds to the inventory.
            itemName = genericItem;
            switch (item)
            {
                case DropItem.SmallKey: itemName = "small_key"; break;
                case DropItem.Apple: itemName = "apple"; break;
                case DropItem.Bread: itemName = "bread"; break;
                case DropItem.BigHeart: itemName = "big_heart"; break;
                case DropItem.Coin: itemName = "coin"; break;
                case DropItem.ArrowBundle: itemName = "arrow_bundle"; break;
                case DropItem.Map: itemName = "map"; break;
                case DropItem.PieceOfHull: itemName = "hull"; break;
            }
            this.quantity = quantity;
        }

        public bool CanInteract(Player player)
        {
            if (opened) return false;
                
            // The player must face up and their sprite collider's world bounds must touch the
            // strip below the chest.
            return player.Facing == Direction.Up && interactableBounds.Intersects(player.SpriteCollider.WorldBounds);
        }

        public override void DebugDraw(IDrawer drawer, Camera camera)
        {
            base.DebugDraw(drawer, camera);
            // Shifts the world-space strip by the negative camera position into screen space.
            var rect = interactableBounds.Translate((-camera.Position).ToPoint());
            drawer.FillRectangle(rect, ColorEx.ColorWithAlpha(Color.Gold, 0.2f));
        }

        public void Interact()
        {
            GameStateManager.CurrentState.MapState.ChestOpened(Name);

            switch (item)
            {
                case DropItem.SmallKey:
                    // A small key adds exactly one, whatever the quantity.
                    GameStateManager.CurrentState.DungeonState.SmallKeys++;
                    break;

                case DropItem.Apple:
                    GameStateManager.CurrentState.Apples += quantity;
                    break;

                case DropItem.Bread:
                    GameStateManager.CurrentState.Breads += quantity;
                    break;

                case DropItem.BigHeart:
                    GameStateManager.CurrentState.AddItem("big_heart");
                    break;

                case DropItem.Coin:
                    Sfx.Play("present_item");
                    throwCoins = true;
                    coinTimer = 0;
                    // Float division: quantity 5 gives 6 ticks per coin, and quantity 60 gives
                    // 0.5, so Update's loop spawns two per tick; quantity 0 yields infinity and no
                    // coin spawns.
                    coinSpawn = coinThrowTime / quantity;
                    break;

                case DropItem.ArrowBundle:
                    GameStateManager.CurrentState.Arrows += quantity;
                    break;

                case DropItem.Map:
                    GameStateManager.CurrentState.DungeonState.HasMap = true;
                    break;

                default: GameStateManager.CurrentState.AddItem(itemName, false); break;
            }

            Sfx.Play("chest_opening");
            opened = true;
            sprite.SourceRect = openRect;

            // Coins are not presented, since they come out as physical pickups over the next
            // ticks.
            if (item != DropItem.Coin)
            {
                ScriptLayer.Instance.PresentItem(itemName, quantity);
            }
        }

        public override void OnStart()
        {
            isPlayerOn = Collide((int)Masks.Player) != null;
        }

        public override void Update()
        {
            if (isPlayerOn)
            {
                manualCollisionTest = true;
                // manualCollisionTest lets the player through the filter for this check; once
                // there is no overlap, the chest starts blocking the player.
                if (Collide((int)Masks.Player) == null) isPlayerOn = false;
                manualCollisionTest = false;
            }

            if (throwCoins)
            {
                coinTimer++;
                // A loop rather than an if, so intervals below one tick spawn several coins in the
                // same Update.
                while (coinTimer >= coinSpawn && quantity > 0)
                {
                    coinTimer -= coinSpawn;

                    var spawnPos = Position + new Vector2(8, 8);
                    // Up vector rotated by a random angle within ±45 degrees, then scaled by 1.25.
                    var velocity = Vector2.Rotate(new Vector2(0, -1), Random.NextFloat(-MathHelper.PiOver4, MathHelper.PiOver4));
                    velocity.Y *= 1.25f; velocity.X *= 1.25f;
                    var throwHeight = Random.Next(12, 20);
                    World.SpawnCoin(spawnPos, throwHeight, velocity, true);

                    quantity--;
                    // The last coin ends the throw; only the chest named "@1w" grants the
                    // achievement.
                    if (quantity <= 0)
                    {
                        throwCoins = false;
                        if (Name == "@1w")
                        {
                            Steam.GrantAchievement("ACHIEVEMENT_CHEST");
                        }
                    }
                }
            }

            base.Update();
        }
    }
}
