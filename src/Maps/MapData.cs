/*
 * Holds one map as read from the map database, with lookup helpers over its flat grids. Collision
 * grids are row-major with Width entries per row, and ScreenData is row-major with WidthInScreens
 * entries per row, so tile (3,2) on a 20-wide map is entry 2*20+3 = 43. The accessors do no bounds
 * checks. Only IsAITile allows for a missing AI collision grid, and it reports false in that case.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Shipwreck.Maps
{
	public class MapData
	{
		public string BaseName;
		public Color ClearColor;
		public TileCollisionData[] Collision;
		public TileCollisionData[] CollisionForAI;
		public string DefaultMarker = String.Empty;
		public string DungeonId = String.Empty;
		public int Floor;
		public int Height;
		public int HeightInScreens;
		public bool IsBasement;
		public List<LayerData> Layers = new List<LayerData>();
		public string MapNameTextID = String.Empty;
		public List<MarkerData> Markers = new List<MarkerData>();
		public string Music = String.Empty;
		public string Name;
		public bool PopupName = true;
		public string PopupNameTextID = String.Empty;
		public string RespawnMap = String.Empty;
		public string RespawnMarker = String.Empty;
		public List<RoomData> Rooms = new List<RoomData>();
		public ScreenData[] ScreenData;
		public List<TileSetData> TileSets = new List<TileSetData>();
		public int Width;
		public int WidthInScreens;

		public bool HasMap
		{
			get { return Rooms.Count > 0; }
		}

		public bool IsDungeon
		{
			get { return !String.IsNullOrEmpty(DungeonId); }
		}

		/// <summary>
		/// Finds the tileset whose range [FirstId, FirstId + TileCount) contains a global index and
		/// converts the index to a local one. With FirstId 101 and TileCount 50, index 120 gives
		/// local 19. The first match in list order wins, and when none matches both outputs are -1.
		/// </summary>
		public bool FindTile(int index, out int tileSetIndex, out int localIndex)
		{
			for (tileSetIndex = 0; tileSetIndex < TileSets.Count; tileSetIndex++)
			{
				TileSetData ts = TileSets[tileSetIndex];
				if (index >= ts.FirstId && index - ts.FirstId < ts.TileCount)
				{
					localIndex = index - ts.FirstId;
					return true;
				}
			}

			tileSetIndex = -1;
			localIndex = -1;
			return false;
		}

		public TileCollisionData GetCollision(int x, int y)
		{
			return Collision[y * Width + x];
		}

		public TileCollisionData GetCollisionForAI(int x, int y)
		{
			return CollisionForAI[y * Width + x];
		}

		/// <summary>
		/// A marker's music replaces the map's only when the id matches and the marker's music is
		/// non-empty; otherwise the map default is returned.
		/// </summary>
		public string GetMusic(string marker)
		{
			foreach (MarkerData data in Markers)
			{
				if (data.Id == marker && !String.IsNullOrEmpty(data.Music))
					return data.Music;
			}

			return Music;
		}

		/// <summary>
		/// Returns the first room, in list order, whose world bounds contain the point, or null
		/// when none does.
		/// </summary>
		public RoomData GetRoom(Point position)
		{
			foreach (RoomData r in Rooms)
			{
				if (r.WorldBounds.Contains(position))
					return r;
			}

			return null;
		}

		public ScreenData GetScreenData(int x, int y)
		{
			return ScreenData[y * WidthInScreens + x];
		}

		public bool IsAITile(int x, int y)
		{
			if (CollisionForAI == null)
				return false;

			TileCollisionData tcd = CollisionForAI[y * Width + x];
			return tcd.Type == TileCollisionType.HalfAI || tcd.Type == TileCollisionType.WholeAI;
		}

		/// <summary>
		/// Converts pixels to tiles by integer division by 16, so (40,70) becomes tile (2,4).
		/// </summary>
		public bool IsAITile(Point position)
		{
			return IsAITile(position.X / MapConstants.TileSize,
				position.Y / MapConstants.TileSize);
		}

		public void SetCollision(int x, int y, TileCollisionData data)
		{
			Collision[y * Width + x] = data;
		}

		public void SetCollisionForAI(int x, int y, TileCollisionData data)
		{
			CollisionForAI[y * Width + x] = data;
		}

		public void SetScreenData(int x, int y, ScreenData data)
		{
			ScreenData[y * WidthInScreens + x] = data;
		}
	}
}
