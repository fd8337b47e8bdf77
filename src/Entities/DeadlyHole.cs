/*
 * A hole that, when the player falls in, has the camera reset the player and then deals 2 damage,
 * with no screen shake and no knockback. With no respawn marker, the player goes to the position
 * the camera passes back. With a marker, the player goes to that marker's position and direction.
 * In both cases the player's sprite scale is restored to one.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Layers;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    internal class DeadlyHole : HoleBase
    {
        public readonly Rectangle Bounds;
        private readonly string respawnMarker;

        [MapConstructor]
        public DeadlyHole(string id, Rectangle bounds, [Optional("")] string respawnMarker)
            : base(id, bounds)
        {
            Bounds = bounds;
            this.respawnMarker = respawnMarker;
        }

        protected override void OnPlayerFellInHole(Player player)
        {
            // A null or empty marker id means the camera-supplied room-entrance position is used.
            if (string.IsNullOrEmpty(respawnMarker))
            {
                GameLayer.Instance.Camera.ResetPlayerToRoomEntrance(playerPos =>
                {
                    player.Position = playerPos;
                    player.Sprite.Scale = Vector2.One;
                    player.OnMessageReceived(this, Messages.Damage, new DamageData
                    {
                        DamageAmount = 2,
                        SuppressScreenShake = true,
                        Knockback = false
                    });
                });
            }
            else
            {
                // The marker is looked up by Id when the fall happens; the callback then ignores
                // playerPos and uses the marker's position and facing.
                var marker = GameLayer.Instance.Map.Markers.Find(m => m.Id == respawnMarker);
                GameLayer.Instance.Camera.ResetPlayerToRoomEntrance(playerPos =>
                {
                    player.Facing = marker.Direction;
                    player.Position = marker.Position.ToVector2();
                    player.Sprite.Scale = Vector2.One;
                    player.OnMessageReceived(this, Messages.Damage, new DamageData
                    {
                        DamageAmount = 2,
                        SuppressScreenShake = true,
                        Knockback = false
                    });
                });
            }
        }
    }
}
