/*
 * Loads every map and dungeon from the binary "maps" content file into one static store and
 * answers lookups from it. Init must run before any getter, since all of them read that store.
 * Reading is strictly sequential, so the field order in ReadMap and its helpers must match the
 * file exactly; one misplaced read shifts every later value. Optional sections are preceded by a
 * boolean presence flag, and repeated sections by an Int32 count.
 */
using System.IO;
using Shipwreck.Utility;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Shipwreck.Maps
{
	/// <summary>
	/// Maps and dungeons keyed by the name read just before each record.
	/// </summary>
	public class MapDatabaseData
	{
		public Dictionary<string, DungeonData> Dungeons = new Dictionary<string, DungeonData>();
		public Dictionary<string, MapData> Maps = new Dictionary<string, MapData>();
	}

	public static class MapDatabase
	{
		private static MapDatabaseData _data = null;

		/// <summary>
		/// An unknown dungeon gives null, whereas GetMap throws KeyNotFoundException for an unknown
		/// map.
		/// </summary>
		public static DungeonData GetDungeon(string dungeon)
		{
			if (!_data.Dungeons.TryGetValue(dungeon, out var data))
				return null;

			return data;
		}

		public static MapData GetMap(string map)
		{
			return _data.Maps[map];
		}

		/// <summary>
		/// Returns the stored dictionary itself, so changes made by callers show up in later
		/// lookups.
		/// </summary>
		public static Dictionary<string, MapData> GetMaps()
		{
			return _data.Maps;
		}

		public static void Init()
		{
			string file = Path.GetFullPath(Path.Combine(Constants.ContentDirectory, "maps"));
			_data = ContentFileHelper.ReadFile(file, ReadMapDatabase);
		}

		private static MapDatabaseData ReadMapDatabase(BinaryReader reader)
		{
			var db = new MapDatabaseData();

			// Maps
			var count = reader.ReadInt32();
			// The test count-- > 0 runs exactly count times (3 loops on 3, 2, 1), and a zero or
			// negative count reads nothing.
			while (count-- > 0)
			{
				var name = reader.ReadString();
				// A repeated name replaces the earlier entry.
				db.Maps[name] = ReadMap(reader);
			}

			// Dungeons
			count = reader.ReadInt32();
			while (count-- > 0)
			{
				var name = reader.ReadString();
				db.Dungeons[name] = ReadDungeon(reader);
			}

			return db;
		}

		private static DungeonData ReadDungeon(BinaryReader input)
		{
			var data = new DungeonData();
			data.DungeonId = input.ReadString();
			var count = input.ReadInt32();
			while (count-- > 0)
				data.Maps.Add(input.ReadString());

			return data;
		}

		private static MapData ReadMap(BinaryReader input)
		{
			var data = new MapData();
			data.Name = input.ReadString();
			data.Width = input.ReadInt32();
			data.Height = input.ReadInt32();
			data.WidthInScreens = input.ReadInt32();
			data.HeightInScreens = input.ReadInt32();
			data.DungeonId = input.ReadString();
			// Colour is stored as one byte each, in R, G, B, A order.
			data.ClearColor.R = input.ReadByte();
			data.ClearColor.G = input.ReadByte();
			data.ClearColor.B = input.ReadByte();
			data.ClearColor.A = input.ReadByte();
			data.BaseName = input.ReadString();
			data.Floor = input.ReadInt32();
			data.IsBasement = input.ReadBoolean();
			data.MapNameTextID = input.ReadString();
			data.PopupNameTextID = input.ReadString();
			data.DefaultMarker = input.ReadString();
			data.Music = input.ReadString();
			data.PopupName = input.ReadBoolean();
			data.RespawnMap = input.ReadString();
			data.RespawnMarker = input.ReadString();

			// Screen data is optional. When it is present, each slot has its own presence flag, so
			// absent screens stay null in the array.
			if (input.ReadBoolean())
			{
				data.ScreenData = new ScreenData[input.ReadInt32()];
				for (int i = 0; i < data.ScreenData.Length; i++)
				{
					if (input.ReadBoolean())
					{
						ScreenData sd = new ScreenData();
						sd.RoomIndex = input.ReadInt32();
						sd.DoorUp = input.ReadBoolean();
						sd.DoorDown = input.ReadBoolean();
						sd.DoorLeft = input.ReadBoolean();
						sd.DoorRight = input.ReadBoolean();
						data.ScreenData[i] = sd;
					}
				}
			}

			// Both collision grids use the same optional layout, and either may end up null.
			data.Collision = ReadTileCollisionData(input);
			data.CollisionForAI = ReadTileCollisionData(input);

			var roomCount = input.ReadInt32();
			while (roomCount-- > 0)
			{
				RoomData rd = new RoomData();
				rd.Id = input.ReadString();
				// Rectangles are read as x, y, width, height. C# evaluates arguments left to
				// right, which keeps these reads in file order.
				rd.WorldBounds = new Rectangle(input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
				rd.MapBounds = new Rectangle(input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
				rd.Dark = input.ReadBoolean();
				rd.Boss = input.ReadBoolean();
				rd.BigHeart = input.ReadBoolean();
				rd.Stairs = input.ReadBoolean();
				data.Rooms.Add(rd);
			}

			var markerCount = input.ReadInt32();
			while (markerCount-- > 0)
			{
				MarkerData md = new MarkerData();
				md.Id = input.ReadString();
				md.Position = new Point(input.ReadInt32(), input.ReadInt32());
				// Direction is stored as a single byte and cast directly to the enum.
				md.Direction = (Direction)input.ReadByte();
				md.DontPush = input.ReadBoolean();
				md.Music = input.ReadString();
				md.RespawnMap = input.ReadString();
				md.RespawnMarker = input.ReadString();
				data.Markers.Add(md);
			}

			var tileSetCount = input.ReadInt32();
			while (tileSetCount-- > 0)
			{
				TileSetData ts = new TileSetData();
				ts.FirstId = input.ReadInt32();
				ts.TextureName = input.ReadString();
				ts.TileCount = input.ReadInt32();

				int tilePropCount = input.ReadInt32();
				while (tilePropCount-- > 0)
				{
					int index = input.ReadInt32();
					TileProperties prop = new TileProperties();
					prop.Animated = input.ReadBoolean();
					prop.NextIndex = input.ReadInt32();
					// Properties are keyed by tile index within the set; a repeated index keeps
					// the last record.
					ts.TileProperties[index] = prop;
				}

				data.TileSets.Add(ts);
			}

			var layerCount = input.ReadInt32();
			while (layerCount-- > 0)
			{
				// Each layer starts with a flag: true for a tile layer, false for an object layer.
				// Both kinds go into Layers in file order.
				if (input.ReadBoolean())
				{
					TileLayerData layer = new TileLayerData();
					layer.Name = input.ReadString();
					layer.AnimationFrameTime = input.ReadInt32();
					var tileCount = input.ReadInt32();
					layer.Tiles = new TileData[tileCount];
					for (var i = 0; i < tileCount; i++)
					{
						var td = new TileData();
						td.Visible = input.ReadBoolean();
						td.TileSetIndex = input.ReadInt32();
						td.TileIndex = input.ReadInt32();
						td.Rotation = input.ReadSingle();
						td.MirrorX = input.ReadBoolean();
						td.MirrorY = input.ReadBoolean();

						layer.Tiles[i] = td;
					}

					var animatedCount = input.ReadInt32();
					while (animatedCount-- > 0)
						layer.AnimatedTiles.Add(input.ReadInt32());

					layer.OnlyDuringStorm = input.ReadBoolean();
					data.Layers.Add(layer);
				}
				else
				{
					var layer = new ObjectLayerData();
					layer.Name = input.ReadString();
					var objCount = input.ReadInt32();
					while (objCount-- > 0)
					{
						var obj = new ObjectData();
						obj.Type = input.ReadInt32();
						obj.Bounds = new Rectangle(input.ReadInt32(), input.ReadInt32(),
							input.ReadInt32(), input.ReadInt32());
						obj.Rotation = input.ReadSingle();
						var propCount = input.ReadInt32();
						while (propCount-- > 0)
						{
							var key = input.ReadString();
							var val = input.ReadString();
							// A repeated property key keeps the last value read.
							obj.Properties[key] = val;
						}

						layer.Objects.Add(obj);
					}

					data.Layers.Add(layer);
				}
			}

			return data;
		}

		/// <summary>
		/// Returns null when the presence flag is false. Otherwise it reads a count and that many
		/// records of a type byte and four bounds integers, leaving the tileset, rotation and
		/// mirror fields at their defaults.
		/// </summary>
		private static TileCollisionData[] ReadTileCollisionData(BinaryReader input)
		{
			if (input.ReadBoolean())
			{
				TileCollisionData[] data = new TileCollisionData[input.ReadInt32()];
				for (int i = 0; i < data.Length; i++)
				{
					TileCollisionData tcd = new TileCollisionData();
					tcd.Type = (TileCollisionType)input.ReadByte();
					tcd.Bounds = new Rectangle(input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
					data[i] = tcd;
				}
				return data;
			}

			return null;
		}
	}
}
