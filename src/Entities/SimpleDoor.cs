/*
 * A door that opens while an NPC overlaps its collider, or while the player does when the door is
 * not locked to the player. It animates through three tiles with consecutive numbers. Locking is
 * worked out once at start from the storm and quest state. CheckCollision runs on every update to
 * set IsOpen, and Update then steps the tile one frame toward open or closed. The open and closed
 * hooks switch the collider and restart the frame timer, playing a sound unless the tile is
 * already at that end.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Graphics;
using Shipwreck.State;
using Shipwreck.Utility;

#nullable enable


namespace Shipwreck.Entities
{
    class SimpleDoor : DoorBase
    {
        /// <summary>
        /// Each tile step takes this many updates, so a full open from tile 0 to tile 2 takes six.
        /// </summary>
        const int frameLength = 3;
        public bool IsLockedToPlayer;
        int animationTimer;
        int currentTile;
        readonly bool lockedDuringStorm;
        readonly bool lockedDuringLighthouse = true;
        /// <summary>
        /// The three tiles are tile, tile+1 and tile+2, from closed to fully open.
        /// </summary>
        readonly int[] tiles = new int[3];

        [MapConstructor]
        public SimpleDoor(string id, Rectangle bounds, string tileset, int tile, [Optional(false)] bool extendUp, [Optional(true)] bool lockedDuringStorm, [Optional(true)] bool lockedDuringLighthouse) : base(id, bounds, tileset, tile, extendUp)
        {
            DrawOrder = -1;
            this.lockedDuringStorm = lockedDuringStorm;
            this.lockedDuringLighthouse = lockedDuringLighthouse;
            tiles[0] = tile;
            tiles[1] = tile + 1;
            tiles[2] = tile + 2;
        }

        public override void OnStart()
        {
            base.OnStart();
            // The door locks during a storm when lockedDuringStorm is set. It also locks when
            // every quest item is held during a storm and lockedDuringLighthouse is set.
            IsLockedToPlayer = lockedDuringStorm && GameStateManager.CurrentState.IsStormy;

            if (GameStateManager.CurrentState.HasAllQuestItems && GameStateManager.CurrentState.IsStormy && lockedDuringLighthouse)
            {
                IsLockedToPlayer = true;
            }

            CheckCollision(true);
        }

        public override void Update()
        {
            base.Update();
            CheckCollision(false);

            if (IsOpen)
            {
                if (currentTile < tiles.Length - 1)
                {
                    animationTimer++;

                    if (animationTimer >= frameLength)
                    {
                        currentTile++;
                        animationTimer = 0;
                        sprite.SourceRect = texture!.GetFrameRect(tiles[currentTile]);
                    }
                }
            }
            else
            {
                if (currentTile > 0)
                {
                    animationTimer++;

                    if (animationTimer >= frameLength)
                    {
                        currentTile--;
                        animationTimer = 0;
                        sprite.SourceRect = texture!.GetFrameRect(tiles[currentTile]);
                    }
                }
            }
        }

        protected override void OnDoorClosed()
        {
            Collider.IsEnabled = true;

            // When the door is already on the closed tile, no sound plays and the timer is left as
            // it is.
            if (currentTile == 0)
            {
                return;
            }

            Sfx.Play("town_door_closing");
            animationTimer = 0;
        }

        protected override void OnDoorOpened()
        {
            Collider.IsEnabled = false;

            // When the door is already on the fully open tile, no sound plays and the timer is
            // left as it is.
            if (currentTile == tiles.Length - 1)
            {
                return;
            }

            Sfx.Play("town_door_opening");
            animationTimer = 0;
        }

        void CheckCollision(bool onStart)
        {
            var collisionMask = Masks.NPC;
            if (!IsLockedToPlayer)
            {
                collisionMask |= Masks.Player;
            }

            // The collider is turned on for the test and left on only when nothing overlaps, so it
            // is off while the door is open.
            Collider.IsEnabled = true;
            var collision = World!.Collide(Collider, (int)collisionMask) != null;
            IsOpen = collision;
            Collider.IsEnabled = !collision;

            // At start, the door jumps straight to its end tile instead of animating.
            if (onStart)
            {
                if (collision)
                {
                    currentTile = tiles.Length - 1;
                    sprite.SourceRect = texture!.GetFrameRect(tiles[currentTile]);
                }
                else
                {
                    currentTile = 0;
                    sprite.SourceRect = texture!.GetFrameRect(tiles[currentTile]);
                }
            }
        }
    }
}
