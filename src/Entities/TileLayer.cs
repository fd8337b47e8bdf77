/*
 * Draws one map tile layer. Tiles that can change at runtime are copied into dynamicTiles and
 * looked up by row-major position through dynamicTileIndexMap; these are the animated ones and any
 * tile hidden or shown. GetTile and SaveTile check that map first, so once a tile is dynamic its
 * entry in tiles is no longer read. Update advances animated dynamic tiles every
 * AnimationFrameTime updates. Draw fills each tile's texture cache on first use. Hide and Show
 * change a tile's visibility and also record it in the map state under the layer name.
 */
using Shipwreck.Maps;
using Shipwreck.Graphics;
using Shipwreck.State;
using System.Collections.Generic;using System; using System.Linq;
using System.IO; using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Entities
{
	internal class TileLayer : Entity, IAlwaysUpdate
	{
		private readonly Dictionary<int, int> dynamicTileIndexMap = new Dictionary<int, int>();
		private readonly List<TileData> dynamicTiles = new List<TileData>();
		public readonly TileLayerData layerData;
		private readonly MapData mapData;
		private readonly MapGameState mapState;
		public readonly TileData[] tiles;
		private int animationTimer;

		public TileLayer(MapData mapData, TileLayerData layerData, bool aboveEntities)
		{
			Mask = (int)Masks.None;
			mapState = GameStateManager.CurrentState.MapState;
			if (aboveEntities)
			{
				// Above-entity layers get draw orders near int.MaxValue, the others near
				// int.MinValue. Adding the layer index keeps map layer order within each group;
				// for example, layer index 2 above entities gives int.MaxValue - 98.
				DrawOrder = int.MaxValue - 100 + mapData.Layers.IndexOf(layerData);
			}
			else
			{
				DrawOrder = int.MinValue + mapData.Layers.IndexOf(layerData);
			}
			Name = "TileLayer_" + layerData.Name;
			this.mapData = mapData;
			this.layerData = layerData;
			tiles = layerData.Tiles;
			// Animated tiles start out dynamic so that Update can cycle them.
			foreach (var ind in layerData.AnimatedTiles)
			{
				dynamicTileIndexMap.Add(ind, dynamicTiles.Count);
				dynamicTiles.Add(layerData.Tiles[ind]);
			}
		}

		public override void Draw(IDrawer drawer, Camera camera)
		{
			var bounds = camera.GameBounds;
			var startX = Math.Max(bounds.Left / MapConstants.TileSize, 0);
			var startY = Math.Max(bounds.Top / MapConstants.TileSize, 0);
			// The +1 includes the partly visible tile at the right and bottom edges; the range is
			// clamped to the map size.
			var endX = Math.Min((bounds.Right / MapConstants.TileSize) + 1, mapData.Width);
			var endY = Math.Min((bounds.Bottom / MapConstants.TileSize) + 1, mapData.Height);
			for (int x = startX; x < endX; x++)
			{
				for (int y = startY; y < endY; y++)
				{
					var tileData = GetTile(x, y);
					if (!tileData.Visible) continue;

					var tileSet = mapData.TileSets[tileData.TileSetIndex];

					var texture = tileData.TextureCache;
					var sourceRect = tileData.SourceRectCache;
					// A null cache means the tile was never drawn or was reset by animation. The
					// lookup result is written back through SaveTile so later frames reuse it.
					if (texture == null)
					{
						TextureDB.Get(tileSet.TextureName, tileData.TileIndex, out texture, out sourceRect);
						tileData.TextureCache = texture;
						tileData.SourceRectCache = sourceRect;
						SaveTile(x, y, tileData);
					}

					var mirror = Mirror.None;
					if (tileData.MirrorX)
						mirror |= Mirror.Horizontal;
					if (tileData.MirrorY)
						mirror |= Mirror.Vertical;
					drawer.DrawTexture(texture, (new Vector2(x + 0.5f, y + 0.5f)) * MapConstants.TileSize - camera.Position, sourceRect, Color.White, Origin.Center, tileData.Rotation, 1, mirror);
				}
			}
		}

		public TileData GetTile(int x, int y)
		{
			// For example, with a map width of 40, the tile at (3, 2) has pos 2*40+3 = 83.
			var pos = y * mapData.Width + x;
			int dynamicInd;
			if (dynamicTileIndexMap.TryGetValue(pos, out dynamicInd))
			{
				return dynamicTiles[dynamicInd];
			}
			return tiles[y * mapData.Width + x];
		}

		public void HideTile(Point p)
		{
			HideTile(p.X, p.Y);
		}

		public void HideTile(int x, int y)
		{
			// The tile is made dynamic first, so the change lands in the dynamicTiles copy.
			MakeTileDynamic(x, y);

			var tile = GetTile(x, y);
			tile.Visible = false;
			SaveTile(x, y, tile);

			mapState.HideTile(layerData.Name, x, y);
		}

		public void HideTiles(Rectangle bounds)
		{
			for (int x = bounds.Left; x < bounds.Right; x++)
			{
				for (int y = bounds.Top; y < bounds.Bottom; y++)
				{
					HideTile(x, y);
				}
			}
		}

		public void MakeTileDynamic(int x, int y)
		{
			var pos = y * mapData.Width + x;
			if (!dynamicTileIndexMap.ContainsKey(pos))
			{
				dynamicTileIndexMap.Add(pos, dynamicTiles.Count);
				dynamicTiles.Add(tiles[pos]);
			}
		}

		public void SaveTile(int x, int y, TileData tile)
		{
			var pos = y * mapData.Width + x;
			int dynamicInd;
			if (dynamicTileIndexMap.TryGetValue(pos, out dynamicInd))
			{
				dynamicTiles[dynamicInd] = tile;
			}
			else
			{
				tiles[y * mapData.Width + x] = tile;
			}
		}

		public void ShowTile(Point p)
		{
			ShowTile(p.X, p.Y);
		}

		public void ShowTile(int x, int y)
		{
			MakeTileDynamic(x, y);

			var tile = GetTile(x, y);
			// Empty cells, with TileIndex or TileSetIndex of -1, are never made visible, and the
			// map state is left untouched for them.
			if (tile.TileIndex != -1 && tile.TileSetIndex != -1)
			{
				tile.Visible = true;
				SaveTile(x, y, tile);

				mapState.ShowTile(layerData.Name, x, y);
			}
		}

		public void ShowTiles(Rectangle bounds)
		{
			for (int x = bounds.Left; x < bounds.Right; x++)
			{
				for (int y = bounds.Top; y < bounds.Bottom; y++)
				{
					ShowTile(x, y);
				}
			}
		}

		public override void Update()
		{
			animationTimer++;
			// The timer must equal the frame time exactly and is reset after each step. A frame
			// time of 0 or less never matches, so such a layer never animates.
			if (animationTimer == layerData.AnimationFrameTime)
			{
				for (int i = 0; i < dynamicTiles.Count; i++)
				{
					var tile = dynamicTiles[i];
					TileProperties prop;
					// Only visible tiles whose tileset properties mark them Animated move to
					// NextIndex. Clearing both caches makes Draw look up the new frame.
					if (tile.Visible && mapData.TileSets[tile.TileSetIndex].TileProperties.TryGetValue(tile.TileIndex, out prop) && prop.Animated)
					{
						tile.TileIndex = prop.NextIndex;
						tile.TextureCache = null;
						tile.SourceRectCache = Rectangle.Empty;
						dynamicTiles[i] = tile;
					}
				}
				animationTimer = 0;
			}
		}
	}
}
