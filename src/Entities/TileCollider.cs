/*
 * Tests a rectangle collider against the map's tile collision grid. The static constructor
 * registers RectangleToTile as the check for RectangleCollider and TileCollider pairs, which
 * accepts them in either order. The grid is the AI or normal collision array, stored row by row as
 * width times height entries. Tiles listed in the map state's DisabledTiles are skipped during the
 * test. WorldBounds returns an empty rectangle, and the actual test runs through CheckRectangle
 * over the tiles the rectangle covers.
 */
using System;
using Microsoft.Xna.Framework;
using Texture2D = Microsoft.Xna.Framework.Graphics.Texture2D;
using Shipwreck.Graphics;
using Shipwreck.Maps;
using Shipwreck.Physics;
using Shipwreck.State;

namespace Shipwreck.Entities
{
	class TileCollider : Collider
	{
		private readonly TileCollisionData[] collision;
		private readonly MapData map;
		private readonly MapGameState mapState;
		private readonly int width;
		private readonly int height;

		public override Rectangle WorldBounds
		{
			get { return new Rectangle(); }
		}

		static TileCollider()
		{
			RegisterCollisionFunction(typeof(RectangleCollider), typeof(TileCollider), RectangleToTile);
		}

		public TileCollider(MapData map, bool aiTiles)
		{
			this.map = map;
			width = map.Width;
			height = map.Height;
			collision = aiTiles ? map.CollisionForAI : map.Collision;
			mapState = GameStateManager.CurrentState.GetMapState(map.Name);
		}

		public bool CheckRectangle(Entity e, Rectangle r)
		{
			// Pixel edges are turned into an inclusive tile range, using Right-1 and Bottom-1
			// because those edges are exclusive. For example, with a tile size of 16, X 20 and
			// width 12 give columns 1 to 31/16 = 1, a single column. The range is clamped to the
			// map.
			var x1 = Math.Max(r.Left / MapConstants.TileSize, 0);
			var y1 = Math.Max(r.Top / MapConstants.TileSize, 0);
			var x2 = Math.Min((r.Right - 1) / MapConstants.TileSize, width - 1);
			var y2 = Math.Min((r.Bottom - 1) / MapConstants.TileSize, height - 1);
			var isFlying = e is ICanFly;
			var isMovable = e is MovableBlock;
			for (int x = x1; x <= x2; x++)
			{
				for (int y = y1; y <= y2; y++)
				{
					if (mapState.DisabledTiles.Contains(new Point(x, y))) continue;

					var ct = collision[y * width + x];
					if (ct.Type == TileCollisionType.None) continue;

					// Whole and half block tiles stop only MovableBlock entities; every other
					// entity passes through them. Low tiles are ignored for ICanFly entities.
					if (!isMovable && (ct.Type == TileCollisionType.WholeBlock ||
						ct.Type == TileCollisionType.HalfBlock)) continue;
					if (isFlying && (ct.Type == TileCollisionType.WholeLow ||
						ct.Type == TileCollisionType.HalfLow)) continue;

					var tileBounds = ct.Bounds;
					// The first covered tile whose bounds overlap r ends the scan with true.
					if (tileBounds.Intersects(r))
					{
						return true;
					}
				}
			}
			return false;
		}

		public override void DebugDraw(IDrawer drawer, Camera camera)
		{
			var camPos = camera.Position;
			// The debug view draws from one tile left of and above the camera, covering 14 by 13
			// tiles, clamped to the map size.
			var startX = (int)Math.Max(camPos.X / MapConstants.TileSize - 1, 0);
			var startY = (int)Math.Max(camPos.Y / MapConstants.TileSize - 1, 0);
			var endX = Math.Min(startX + 11 + 3, width);
			var endY = Math.Min(startY + 10 + 3, height);
			for (int x = startX; x < endX; x++)
			{
				for (int y = startY; y < endY; y++)
				{
					if (mapState.DisabledTiles.Contains(new Point(x, y))) continue;

					var ct = collision[y * width + x];
					if (ct.Type == TileCollisionType.None) continue;

					Texture2D texture;
					Rectangle sourceRect;
					TextureDB.Get(map.TileSets[ct.TileSetIndex].TextureName, ct.TileIndex, out texture, out sourceRect);
					var mirror = Mirror.None;
					if (ct.MirrorX)
						mirror |= Mirror.Horizontal;
					if (ct.MirrorY)
						mirror |= Mirror.Vertical;
					drawer.DrawTexture(texture, (new Vector2(x + 0.5f, y + 0.5f)) * MapConstants.TileSize - camera.Position, sourceRect, Color.White, Origin.Center, ct.Rotation, 1, mirror);
				}
			}
		}

		private static bool RectangleToTile(Collider a, Collider b)
		{
			RectangleCollider rectangle = null;
			TileCollider tilesCollider = null;

			if (a is RectangleCollider && b is TileCollider)
			{
				rectangle = a as RectangleCollider;
				tilesCollider = b as TileCollider;
			}
			else if (b is RectangleCollider && a is TileCollider)
			{
				rectangle = b as RectangleCollider;
				tilesCollider = a as TileCollider;
			}
			else
			{
				// Any pair that is not one RectangleCollider plus one TileCollider is rejected
				// with an exception.
				throw new ArgumentException("Must have one RectangleCollider and one TileCollider!");
			}

			return tilesCollider.CheckRectangle(rectangle.Entity, rectangle.WorldBounds);
		}
	}
}
