/*
 * Hides the HiddenPath tile layer inside its rectangle. It places a Pillar on each whole tile
 * there whose Base tile is empty and whose point 8 pixels into the tile isn't inside a DeadlyHole.
 * Every frame it shows each pillar within 48 pixels of the player, playing a sound when it
 * appears, and hides it again once the player moves away.
 */
using System.Collections.Generic;
using Shipwreck.Audio;
using Shipwreck.Layers;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Entities
{
	class HiddenPathRoom : Entity, IAlwaysUpdate
	{
		private readonly Rectangle bounds;
		private readonly Rectangle tileBounds;
		private readonly Pillar[,] path;

		[MapConstructor]
		public HiddenPathRoom(string id, Rectangle bounds)
		{
			Name = id;
			this.bounds = bounds;
			Position = bounds.Center.ToVector2();

			tileBounds = bounds.ToTileBounds();

			// One slot per whole tile; a width that isn't a multiple of TileSize drops the
			// remainder, and slots stay null where no pillar is placed.
			path = new Pillar[bounds.Width / Maps.MapConstants.TileSize, bounds.Height / Maps.MapConstants.TileSize];
		}

		public override void OnStart()
		{
			GameLayer.Instance.TileLayers["HiddenPath"].HideTiles(tileBounds);

			var holes = new List<Entity>();

			World.FindEntitiesInArea(bounds, typeof (DeadlyHole), holes);

			// The x + TileSize <= Right test visits only tiles lying wholly inside the bounds,
			// matching the array size.
			for (var x = bounds.Left; x + Maps.MapConstants.TileSize <= bounds.Right; x += Maps.MapConstants.TileSize)
			{
				for (var y = bounds.Top; y + Maps.MapConstants.TileSize <= bounds.Bottom; y += Maps.MapConstants.TileSize)
				{
					var inHole = false;

					foreach (var hole in holes)
					{
						if (((DeadlyHole) hole).Bounds.Contains(x + 8, y + 8))
						{
							inHole = true;
							break;
						}
					}

					if (!inHole && GameLayer.Instance.TileLayers["Base"].GetTile(x/Maps.MapConstants.TileSize, y/Maps.MapConstants.TileSize).TileIndex == -1)
					{
						var pillar = new Pillar("hprp", new Rectangle(x, y, Maps.MapConstants.TileSize, Maps.MapConstants.TileSize));
						World.Add(pillar);
						path[(x - bounds.Left)/Maps.MapConstants.TileSize, (y - bounds.Top)/Maps.MapConstants.TileSize] = pillar;
					}
				}
			}
		}

		public override void Update()
		{
			var showThreshold = 48;

			for (var x = 0; x < bounds.Width / Maps.MapConstants.TileSize; x++)
			{
				for (var y = 0; y < bounds.Height / Maps.MapConstants.TileSize; y++)
				{
					if (path[x, y] != null)
					{
						// Distance is measured from the player's position to each pillar tile's
						// centre.
						var show = Vector2.Distance(Player.Instance.Position, path[x, y].bounds.Center.ToVector2()) < showThreshold;

						if (show && !path[x, y].shown)
						{
							Sfx.Play("hidden_room_noise");
							path[x, y].Show();
						}
						else if( !show && path[x, y].shown)
							path[x, y].Hide();
					}
				}
			}
		}
	}
}
