/*
 * A map tile drawn from one frame of a tileset that a sword hit cuts away, with a sound, and that
 * may then throw out a drop chosen by DropAlgorithm. It always has a sprite-shaped collider and,
 * when solid, also a rectangle whose collision mask depends on whether it is low or tall.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Entities.EntityItems;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    internal class CutableTile : Entity
    {
        /// <summary>
        /// Without explicit values, the solid box is 16x16 at the entity origin.
        /// </summary>
        [MapConstructor]
        public CutableTile(string id, Rectangle bounds, string tileset, int tile,
            [Optional(false)]bool isSolid, [Optional(0)]int boundsX, [Optional(0)]int boundsY,
            [Optional(16)]int boundsWidth, [Optional(16)]int boundsHeight, [Optional(true)]bool low) : base()
        {
            // Always breakable; solidity only adds a collision mask and the extra rectangle.
            Mask = (int)Masks.BreakableObject;
            // Low solid tiles use the chest mask (CollidableObjectLow) while tall ones use
            // CollidableObjectHigh, so low ones are treated like chests where masks are checked.
            if (isSolid) Mask |= (int)(low ? Masks.CollidableObjectLow : Masks.CollidableObjectHigh);
            Name = id;
            Position = new Vector2(bounds.X, bounds.Y);

            var texture = TextureDB.GetTexture(tileset);
            Graphic = new Sprite(texture.Texture) { SourceRect = texture.GetFrameRect(tile) };

            Collider = new ColliderList(new SpriteCollider((Sprite)Graphic));
            if (isSolid)
            {
                ((ColliderList)Collider).Add(new RectangleCollider(new Rectangle(boundsX, boundsY, boundsWidth, boundsHeight)));
            }
        }

        public override void OnMessageReceived(Entity sender, int messageId, object messageData)
        {
            // Only damage messages from a weapon implementing ISword cut the tile; anything else
            // is ignored.
            if (messageId == Messages.Damage)
            {
                var data = (DamageData)messageData;
                if (data.Weapon is ISword)
                {
                    Sfx.Play("bush_cut_down");
                    // Removed from the world first; the drop is then computed and spawned around
                    // the position it had.
                    World.Remove(this);
                    var drop = DropAlgorithm.NextDrop(this);
                    // A null result means nothing drops.
                    if (drop != null)
                    {
                        // Drops start at the tile centre (an 8,8 offset), thrown 4 high, upward
                        // within ±45 degrees.
                        var spawnPos = Position + new Vector2(8, 8);
                        var up = new Vector2(0, -1);
                        var throwHeight = 4;
                        switch (drop.Value.Item)
                        {
                            case Content.DropItem.Apple:
                                World.SpawnApple(spawnPos, throwHeight, Vector2.Rotate(up, Random.NextFloat(-MathHelper.PiOver4, MathHelper.PiOver4)), false);
                                break;

                            case Content.DropItem.Coin:
                                // Coins spawn once per drop.Value.Count; an apple or arrow bundle
                                // spawns a single one, and other drop items spawn nothing.
                                for (var i = 0; i < drop.Value.Count; i++)
                                {
                                    World.SpawnCoin(spawnPos, throwHeight, Vector2.Rotate(up, Random.NextFloat(-MathHelper.PiOver4, MathHelper.PiOver4)), false);
                                }
                                break;

                            case Content.DropItem.ArrowBundle:
                                World.SpawnArrowBundle(spawnPos, throwHeight, Vector2.Rotate(up, Random.NextFloat(-MathHelper.PiOver4, MathHelper.PiOver4)), false);
                                break;
                        }
                    }
                }
            }
        }
    }
}
