#region Using Statements
using System;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Audio;
using Shipwreck.Graphics;
using Shipwreck.State;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;
#endregion

namespace Shipwreck.Entities
{
	/// <summary>
	/// Fires an arrow when its trigger arrives, limited by a cooldown and to one shot per frame.
	/// </summary>
	class ArrowTrap : Entity
    {
        /// <summary>
        /// In frames; with ignoreCooldown the trap can fire on every frame a trigger arrives.
        /// </summary>
        private const int cooldownLength = 65;

        private readonly string triggerId;
        private readonly Direction direction;
        private readonly bool ignoreCooldown;
        private readonly bool spawnAtPosition;
        private readonly Vector2 arrowSpawn;

        private int cooldown;
        private bool firedThisFrame;

		[MapConstructor]
        public ArrowTrap(string id, Rectangle bounds, string tileset, int tile, string trigger, Direction direction,
            [Optional(false)] bool ignoreCooldown,
            [Optional(false)] bool spawnAtPosition)
        {
            this.Name = id;
            this.Position = bounds.Center.ToVector2();
            this.triggerId = trigger;
            this.direction = direction;
            this.ignoreCooldown = ignoreCooldown;
            this.spawnAtPosition = spawnAtPosition;

            // output texture
            Texture2D out_tex;
            Rectangle out_rect;

            // grab the texture from the db
            TextureDB.Get(tileset, tile, out out_tex, out out_rect);

            // create the sprite and origin
            this.Graphic = new Sprite(out_tex) {Origin = new Point(8, 8), SourceRect = out_rect};

            // Otherwise the spawn point is offset one 16-pixel tile based on the facing direction.
            if (spawnAtPosition)
            {
                this.arrowSpawn = this.Position;
            }
            else
            {
                switch (direction)
                {
                    // arrow trap faces down
                    case Direction.Down:
                        this.arrowSpawn = this.Position; // fire arrow from the center of the tile
                        break;

                    // arrow trap faces up
                    case Direction.Up:
                        this.arrowSpawn = this.Position + new Vector2(0, Maps.MapConstants.TileSize); // fire arrow below the tile
                        break;

                    // arrow trap faces right
                    case Direction.Right:
                        this.arrowSpawn = this.Position - new Vector2(Maps.MapConstants.TileSize, 0); // fire arrow to the left of the tile
                        break;

                    // arrow trap faces left
                    case Direction.Left:
                        this.arrowSpawn = this.Position + new Vector2(Maps.MapConstants.TileSize, 0); // fire arrow to the right of the tile
                        break;

                    default:
                        this.arrowSpawn = this.Position;
                        break;
                }
            }

            // this means we're using a sprite trap sheet, which
            // contains the orientation on the same tile.
            if (!tileset.Contains("sprites"))
                return;

            (this.Graphic as Sprite).SourceRect = new Rectangle(out_rect.X + 16 * ((int) direction), out_rect.Y, 16, 16);
        }

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
		    // Stops several matching triggers in the same frame from firing several arrows, even
		    // when the cooldown is ignored.
		    if(this.firedThisFrame)
                return;		 

			if(messageId != Messages.Trigger)
				return;

            if(this.cooldown > 0 && !this.ignoreCooldown)
                return;

			if((string)messageData == this.triggerId)
			{
				Sfx.Play("fire_crossbow");
                // Player and Enemy form the arrow's attack mask, deciding what it damages.
                this.World.SpawnArrow(this, this.arrowSpawn, this.direction, (int)(Masks.Player | Masks.Enemy));
                this.cooldown = cooldownLength;
			    this.firedThisFrame = true;
			}
		}

        public override void Update()
        {
            if (this.cooldown > 0)
                --this.cooldown;

            // Reset each Update, so a trigger received after this trap's update still counts for
            // the next frame.
            this.firedThisFrame = false;
        }
    }
}
