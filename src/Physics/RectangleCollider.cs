/*
 * A box collider whose LocalBounds are relative to the owning entity's position, drawn in
 * translucent red for debugging.
 */
namespace Shipwreck.Physics
{
    using Microsoft.Xna.Framework;
    using Shipwreck.Graphics;
    using Shipwreck.Utility;

    public class RectangleCollider : Collider
    {
        public Rectangle LocalBounds;

        public override Rectangle WorldBounds
        {
            get
            {
                // Entity must be set before the bounds are read, or this throws
                // NullReferenceException.
                return this.LocalBounds.Translate(this.Entity.Position.ToPoint());
            }
        }

        public RectangleCollider(Rectangle localBounds)
        {
            this.LocalBounds = localBounds;
        }

        public override void DebugDraw(IDrawer drawer, Camera camera)
        {
            // Subtracting the camera position turns world bounds into screen coordinates.
            drawer.FillRectangle(WorldBounds.Translate((-camera.Position).ToPoint()), new Color(1, 0, 0, 0.5f));
        }
    }
}
