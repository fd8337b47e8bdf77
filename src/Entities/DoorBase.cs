/*
 * Door entity whose open or closed state follows a requested target state, with subclasses
 * reacting through the open and close hooks. Setting IsOpen records the target and tries to apply
 * it at once, and Update reapplies it every frame. Opening takes effect immediately. Closing is
 * held back until no player collider overlaps the door, so a pending close keeps retrying each
 * update.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    class DoorBase : Entity, IReset
    {
        protected readonly string id;
        protected readonly Sprite sprite;
        protected readonly AtlasTexture texture;
        bool isOpen, targetState;
        /// <summary>
        /// Returns the requested state rather than isOpen, so after IsOpen = false it reads false
        /// even while the door is still physically open waiting for the player to move away.
        /// </summary>
        public bool IsOpen { get { return targetState; } set { targetState = value; UpdateState(); } }

        protected DoorBase(string id, Rectangle bounds, string tileset, int tile, bool extendUp)
            : this(id, bounds, tileset, tile, extendUp, false)
        {
        }

        protected DoorBase(string id, Rectangle bounds, string tileset, int tile, bool extendUp, bool openToStart)
        {
            this.Name = id;
            this.Mask = (int)Masks.Door;
            this.Position = bounds.Center.ToVector2();
            this.texture = TextureDB.GetTexture(tileset);

            var tileRect = texture.GetFrameRect(tile);

            // Extending up grows the source rectangle 16 pixels upward, so a 16x16 frame becomes
            // 16x32 with the extra art above the tile.
            if (extendUp)
            {
                tileRect.Y -= 16;
                tileRect.Height += 16;
            }

            // The origin is centred horizontally and sits 8 pixels above the bottom of the source
            // rectangle, so a 16x32 rect gets origin (8, 24), and that point is drawn at the
            // bounds' centre.
            var sprite = new Sprite(texture.Texture)
                             {
                                 SourceRect = tileRect,
                                 Origin = new Point(tileRect.Width / 2, tileRect.Height - 8)
                             };

            this.sprite = sprite;
            this.Graphic = sprite;
            this.Collider = new SpriteCollider(this.Graphic as Sprite);
            this.id = id;
            this.isOpen = this.targetState = openToStart;
        }

        public virtual void Reset()
        {
        }

        public override void Update()
        {
            UpdateState();
            base.Update();
        }

        protected virtual void OnDoorClosed()
        {
        }

        protected virtual void OnDoorOpened()
        {
        }

        void UpdateState()
        {
            if (targetState != isOpen)
            {
                if (targetState)
                {
                    isOpen = true;
                    OnDoorOpened();
                }
                else
                {
                    // The collider is switched on just for the player overlap test and then put
                    // back to its previous enabled state, so the test sees the door's shape even
                    // when its collider is normally off.
                    var wasEnabled = Collider.IsEnabled;
                    Collider.IsEnabled = true;

                    // True when no player overlaps; the door only shuts once the player is clear,
                    // otherwise it stays open and retries every Update.
                    bool playerClear = Collide((int)Masks.Player) == null;

                    Collider.IsEnabled = wasEnabled;

                    if (playerClear)
                    {
                        isOpen = false;
                        OnDoorClosed();
                    }
                }
            }
        }
    }
}
