/*
 * Defines a tile that breaks only when hit with a Pickaxe and may drop apples or coins. A named
 * trigger message can also remove it. Either way the removal is recorded in the map state. Door
 * tiles never drop loot, and instead hide the four neighbouring tiles of the breakable-doorway
 * layer.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Entities.EntityItems;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Entities;

internal class BreakableTile : Entity
{
    private readonly bool isDoor;

    private readonly string triggerRemove;

    private readonly string triggerSent;

    [MapConstructor]
    public BreakableTile(string id, Rectangle bounds, string tileset, int tile, [Optional("")] string triggerSent, [Optional("")] string triggerRemove, [Optional(false)] bool isDoor)
    {
        Name = id;
        Mask = (int)(Masks.BreakableObject | Masks.CollidableObject);
        Position = bounds.Center.ToVector2();
        this.triggerSent = triggerSent;
        this.triggerRemove = triggerRemove;
        this.isDoor = isDoor;
        AtlasTexture texture = TextureDB.GetTexture(tileset);
        Graphic = new Sprite(texture.Texture)
        {
            Origin = new Point(8, 8),
            SourceRect = texture.GetFrameRect(tile)
        };
        Collider = new SpriteCollider(Graphic as Sprite);
    }

    public override void OnMessageReceived(Entity sender, int messageId, object messageData)
    {
        // Other weapons and message types do nothing here.
        if (messageId == Messages.Damage && ((DamageData)messageData).Weapon is Pickaxe)
        {
            if (!isDoor)
            {
                DropInfo? dropInfo = DropAlgorithm.NextDrop(this);
                if (dropInfo.HasValue)
                {
                    Vector2 position = Position;
                    // Each dropped item is thrown upward from throw height 4, tilted randomly up
                    // to 45 degrees either side.
                    Vector2 up = new Vector2(0f, -1f);
                    int throwHeight = 4;
                    Vector2 velocity;
                    switch (dropInfo.Value.Item)
                    {
                        case DropItem.Apple:
                            velocity = Vector2.Rotate(up, Random.NextFloat(-MathHelper.PiOver4, MathHelper.PiOver4));
                            World.SpawnApple(position, throwHeight, velocity, fromChest: false);
                            break;
                        case DropItem.Coin:
                            for (int i = 0; i < dropInfo.Value.Count; i++)
                            {
                                velocity = Vector2.Rotate(up, Random.NextFloat(-MathHelper.PiOver4, MathHelper.PiOver4));
                                World.SpawnCoin(position, throwHeight, velocity, fromChest: false);
                            }
                            break;
                    }
                }
            }
            Sfx.Play("rock_break");
            World.SpawnPoof(Position);
            Remove();
            // After breaking, the tile can notify other entities by sending triggerSent.
            if (!string.IsNullOrEmpty(triggerSent))
            {
                SendMessage(Messages.Trigger, triggerSent);
            }
        }
        // A trigger whose payload equals triggerRemove removes the tile with no drops, sound or
        // poof.
        if (messageId == Messages.Trigger && (string)messageData == triggerRemove)
        {
            Remove();
        }
    }

    private void Remove()
    {
        GameStateManager.CurrentState.MapState.EntityRemoved(Name);
        World.Remove(this);
        if (isDoor && GameLayer.Instance.TileLayers.TryGetValue("BREAKABLE DOORWAYS", out TileLayer doorways))
        {
            // Converts the centre position to a tile column and row, then hides the tiles to its
            // left, right, above and below.
            int col = (int)Position.X / Maps.MapConstants.TileSize;
            int row = (int)Position.Y / Maps.MapConstants.TileSize;
            doorways.HideTile(col - 1, row);
            doorways.HideTile(col + 1, row);
            doorways.HideTile(col, row - 1);
            doorways.HideTile(col, row + 1);
        }
    }
}
