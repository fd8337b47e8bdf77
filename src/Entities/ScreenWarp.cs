/*
 * While the player's position point is inside bounds, it sets the camera warp to targetMarker
 * every update. On the first update after the player leaves, it clears the warp. wasPlayerInside
 * limits the clearing to that one transition, so a warp the player never entered does not clear
 * another warp's target.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Utility;

#nullable enable


namespace Shipwreck.Entities
{
    class ScreenWarp : Entity
    {
        readonly Rectangle bounds;
        readonly string targetMarker;
        bool wasPlayerInside;

        [MapConstructor]
        public ScreenWarp(string id, Rectangle bounds, string targetMarker)
        {
            Name = id;
            Position = bounds.Center.ToVector2();
            this.bounds = bounds;
            this.targetMarker = targetMarker;
        }

        public override void Update()
        {
            if (bounds.Contains(Player.Instance.Position.ToPoint()))
            {
                World!.Camera.SetWarp(targetMarker);
                wasPlayerInside = true;
            }
            else
            {
                if (wasPlayerInside)
                {
                    wasPlayerInside = false;
                    World!.Camera.SetWarp(null);
                }
            }
        }
    }
}
