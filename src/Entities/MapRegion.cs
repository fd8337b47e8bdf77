/*
 * A named rectangular area from the map that has no graphic or collider; it keeps the full bounds,
 * while Position sits at their center.
 */
namespace Shipwreck.Entities
{
    using Microsoft.Xna.Framework;
    using Utility;

    internal class MapRegion : Entity
    {
        public readonly Rectangle Bounds;

        [MapConstructor]
        public MapRegion(string id, Rectangle bounds)
        {
            this.Name = id;
            this.Position = bounds.Center.ToVector2();
            this.Bounds = bounds;
        }
    }
}
