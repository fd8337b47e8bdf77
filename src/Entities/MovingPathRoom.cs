/*
 * Switches every DeadlyHole in the world on or off each frame depending on how close the player
 * is. A hole whose bounds touch the player's sprite bounds, grown by half a tile, becomes inactive
 * and its base-layer tiles are shown. Every other hole is active and its tiles are hidden. OnStart
 * collects the holes once, so Update works only on holes present at start.
 */
namespace Shipwreck.Entities
{
    using Layers;
    using Microsoft.Xna.Framework;
    using Utility;

    internal class MovingPathRoom : Entity, IAlwaysUpdate
    {
        private readonly Rectangle bounds;
        private readonly int height;
        private readonly int heightCount;
        private readonly int width;
        private readonly int widthCount;
        /// <summary>
        /// OnStart replaces this with the holes found in the world.
        /// </summary>
        private DeadlyHole[] holes = new DeadlyHole[1];
        private Vector2[,] path = new Vector2[1, 1];

        [MapConstructor]
        public MovingPathRoom(string id, Rectangle bounds)
        {
            this.Name = id;
            this.bounds = bounds;
            this.Position = bounds.Center.ToVector2();

            this.width = bounds.Right - bounds.Left;
            // Integer division drops any partial tile.
            this.widthCount = this.width / Maps.MapConstants.TileSize;

            this.height = bounds.Bottom - bounds.Top;
            this.heightCount = this.height / Maps.MapConstants.TileSize;
        }

        public override void OnStart()
        {
            var foundHoles = new System.Collections.Generic.List<Entity>();
            // Each found entity is cast back to DeadlyHole below.
            this.World.FindEntities(typeof(DeadlyHole), foundHoles);

            int holeCount = foundHoles.Count;
            this.holes = new DeadlyHole[holeCount];
            int foundHolesCounter = 0;

            foreach (var hole in foundHoles)
            {
                this.holes[foundHolesCounter] = (DeadlyHole)hole;
                foundHolesCounter++;
            }

        }

        public override void Update()
        {

            var playerBound = Player.Instance.SpriteCollider.WorldBounds;
            // This grows each side by half a tile, so holes next to the player are switched before
            // the player reaches them.
            playerBound.Inflate(Maps.MapConstants.TileSize / 2, Maps.MapConstants.TileSize / 2);
            
            foreach (var hole in this.holes)
            {
                // ShowTiles or HideTiles is called for every hole on every frame, not only when
                // the state changes.
                bool withinBounds = hole.Bounds.Intersects(playerBound);

                //if whitin bounds, set hole inactive and TileLayer set
                if (withinBounds) {
                    hole.IsActive = false;
                    GameLayer.Instance.TileLayers["Base"].ShowTiles(hole.Bounds.ToTileBounds());
                }
                else
                {
                    hole.IsActive = true;
                    GameLayer.Instance.TileLayers["Base"].HideTiles(hole.Bounds.ToTileBounds());
                }
            }
        }
    }
}
