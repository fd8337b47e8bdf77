/*
 * Reads the map source text files in one folder (skipping README.txt) in ordinal name order,
 * parses each into a Map, and writes them all into one binary file, followed by a table that
 * groups maps by their dungeon header. Parse walks a file's lines keyed by the current [section],
 * filling the legend, tile and object layers, markers, rooms and doors, then checks the required
 * headers. WriteMap then writes each Map in a fixed order: header values, per-screen room data,
 * collision derived from the legend, rooms, markers, tile sets and layers. Every map is parsed
 * before any output is written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Shipwreck.ContentBuilder
{
	/// <summary>
	/// Writes the "maps" content file from the map sources (content/maps/NAME.txt, format in
	/// content/maps/README.txt) in the layout MapDatabase.ReadMapDatabase reads. The dungeon table
	/// is built from the maps' "dungeon" headers.
	/// </summary>
	internal static class MapWriter
	{
		/// <summary>
		/// A screen is 11 tiles wide and 9 tiles high, and a tile is 16 pixels square. Map sizes,
		/// room rectangles and 't' coordinates are all derived from these values.
		/// </summary>
		private const int ScreenWidth = 11;
		private const int ScreenHeight = 9;
		private const int TileSize = 16;

		/// <summary>
		/// Entity class name to the object type number EntityFactory.Create switches on.
		/// </summary>
		private static readonly Dictionary<string, int> ObjectTypes = new Dictionary<string, int>
		{
			{ "ArrowTarget", 22905949 }, { "ArrowTrap", 20193741 }, { "Bat", 68174239 }, { "BigJelly", 22938078 },
			{ "Boat", 15612108 }, { "BossBird", 13684206 }, { "BossCrab", 59742231 }, { "BossGhost", 23189766 },
			{ "BossRockMan", 27037247 }, { "BossSnake", 1514404 }, { "BossSwampMonster", 46198992 },
			{ "BreakableTile", 33363055 }, { "Butterfly", 10288095 }, { "Chest", 33237266 },
			{ "ChestScripted", 53757435 }, { "Crab", 15584072 }, { "Crow", 23554901 }, { "CutableTile", 63418217 },
			{ "DeadlyHole", 40155360 }, { "DisableCollisions", 46526561 }, { "DustDevil", 52041474 },
			{ "EntityRemovedTrigger", 28967803 }, { "FireplaceFire", 41971570 }, { "Flame", 81538291 },
			{ "FloorButton", 12946318 }, { "FloorHole", 49614865 }, { "ForcedRoomEntrance", 59057370 },
			{ "Ghost", 17731860 }, { "GhostBounds", 37344072 }, { "HiddenPathRoom", 57208692 },
			{ "HunterSwordChallengeLogic", 77041364 }, { "HuntersTrialLogic", 21182772 },
			{ "ImpactSwitch", 13239986 }, { "InteractableItem", 22976007 }, { "ItemPickup", 8495514 },
			{ "LockedDoor", 94411460 }, { "MapRegion", 90726288 }, { "MapStartTrigger", 3414504 },
			{ "MovableBlock", 94439675 }, { "MovingPathRoom", 31025957 }, { "MusicControl", 48070275 },
			{ "MusicRegion", 83746593 }, { "NPC", 28280226 }, { "OrderedTriggerSequencer", 52496679 },
			{ "Pedestal", 79547719 }, { "Pillar", 45582589 }, { "Portal", 45362160 }, { "Pot", 63856253 },
			{ "QuestItemPickup", 65949259 }, { "RegionTrigger", 65625465 }, { "RemoveEntity", 19859012 },
			{ "RockShooter", 86725475 }, { "RoomReset", 89755033 }, { "ScreenClearTrigger", 1741611 },
			{ "ScreenWarp", 25922360 }, { "ScriptStart", 7916593 }, { "Sign", 96143445 }, { "SimpleDoor", 8687134 },
			{ "SmallJelly", 34739209 }, { "SmallKey", 53519411 }, { "Snake", 57888243 }, { "SoundEffect", 39614398 },
			{ "Spikes", 14230532 }, { "StaticObject", 95162652 }, { "StoreItem", 48384995 },
			{ "SwampMonster", 53466785 }, { "Switch", 14185178 }, { "SwordDummy", 47551292 },
			{ "TileObject", 24619415 }, { "TileToggle", 11090248 }, { "TimeTrigger", 91979143 },
			{ "ToggleCollisions", 50450241 }, { "Torch", 59977260 }, { "TriggerBoolean", 92948841 },
			{ "TriggerChainer", 86976893 }, { "TriggerCycler", 11202721 }, { "TriggeredDoor", 78073128 },
			{ "TripWire", 95488968 }, { "WallButton", 19885738 }, { "WallSign", 12605290 },
		};

		/// <summary>
		/// TileCollisionType values (byte): None 0, Whole 1, Half 2, WholeLow 3, HalfLow 4,
		/// WholeBlock 5, HalfBlock 6, WholeAI 7, HalfAI 8. Only whole-tile types are offered, since
		/// every collision rectangle written is the full tile.
		/// </summary>
		private static readonly Dictionary<string, byte> CollisionTypes = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
		{
			{ "None", 0 }, { "Whole", 1 }, { "WholeLow", 3 }, { "WholeBlock", 5 }, { "WholeAI", 7 },
		};

		/// <summary>
		/// Cells of this type go into a separate, second collision set in WriteMap and are written
		/// as 0 in the first set.
		/// </summary>
		private const byte CollisionWholeAI = 7;

		/// <summary>
		/// Direction values (byte): Down 0, Up 1, Right 2, Left 3.
		/// </summary>
		private static readonly string[] Directions = { "down", "up", "right", "left" };

		/// <summary>
		/// What one legend character stands for: a tile set name and index (TileSet is null for an
		/// empty cell), plus the collision type its cells contribute.
		/// </summary>
		private class LegendEntry
		{
			public string TileSet;
			public int Index;
			public byte Collision;
		}

		/// <summary>
		/// Rows holds one string per tile row, and each character is a legend key; Parse checks the
		/// width and the keys. FrameTime stays 15 unless a frametime= flag overrides it.
		/// </summary>
		private class TileLayer
		{
			public string Name;
			public bool OnlyDuringStorm;
			public int FrameTime = 15;
			public string[] Rows;
		}

		/// <summary>
		/// Position and size are in pixels once Coord has run, and Rotation is in radians.
		/// Properties keeps insertion order and starts with the id pair.
		/// </summary>
		private class MapObject
		{
			public int Type;
			public int X, Y, W, H;
			public float Rotation;
			public List<KeyValuePair<string, string>> Properties = new List<KeyValuePair<string, string>>();
		}

		private class ObjectLayer
		{
			public string Name;
			public List<MapObject> Objects = new List<MapObject>();
		}

		/// <summary>
		/// The string fields default to empty rather than null because BinaryWriter.Write(string)
		/// rejects null.
		/// </summary>
		private class Marker
		{
			public string Id;
			public int X, Y;
			public byte Direction;
			public bool DontPush;
			public string Music = "", RespawnMap = "", RespawnMarker = "";
		}

		/// <summary>
		/// X, Y, W and H count screens, not tiles or pixels; WriteMap scales them.
		/// </summary>
		private class Room
		{
			public string Id;
			public int X, Y, W, H;
			public bool Dark, Boss, BigHeart, Stairs;
		}

		/// <summary>
		/// Layers holds TileLayer and ObjectLayer instances in source order, which is also their
		/// output order. Doors is keyed by the screen index sy * ScreensX + sx.
		/// </summary>
		private class Map
		{
			public string Name, File;
			public int ScreensX, ScreensY;
			/// <summary>
			/// BaseName stays null until Parse falls back to the map name; the other strings start
			/// empty so they can be written directly.
			/// </summary>
			public string DungeonId = "", BaseName, MapNameTextID = "", PopupNameTextID = "", DefaultMarker = "";
			public string Music = "", RespawnMap = "", RespawnMarker = "";
			public int Floor;
			public bool IsBasement, PopupName = true;
			/// <summary>
			/// RGBA, opaque black unless a clear header sets it.
			/// </summary>
			public byte[] ClearColor = { 0, 0, 0, 255 };
			public Dictionary<char, LegendEntry> Legend = new Dictionary<char, LegendEntry>();
			public List<object> Layers = new List<object>();
			public List<Marker> Markers = new List<Marker>();
			public List<Room> Rooms = new List<Room>();
			public Dictionary<int, bool[]> Doors = new Dictionary<int, bool[]>();

			/// <summary>
			/// With screens: 3 2, Width is 33 tiles and Height is 18.
			/// </summary>
			public int Width { get { return ScreensX * ScreenWidth; } }
			public int Height { get { return ScreensY * ScreenHeight; } }
		}

		/// <summary>
		/// Sorting the paths ordinally fixes the map order, so the same sources give the same
		/// output whatever order the directory listing returns.
		/// </summary>
		public static void Write(string mapsSourceDir, string outputFile)
		{
			var maps = Directory.GetFiles(mapsSourceDir, "*.txt")
				.Where(f => !string.Equals(Path.GetFileName(f), "README.txt", StringComparison.OrdinalIgnoreCase))
				.OrderBy(f => f, StringComparer.Ordinal)
				.Select(Parse)
				.ToList();

			// Dungeon floors are listed bottom to top: deepest basement first, then floors upwards.
			var dungeons = maps.Where(m => m.DungeonId.Length > 0)
				.GroupBy(m => m.DungeonId)
				.OrderBy(g => g.Key, StringComparer.Ordinal)
				.ToList();

			// File.Create truncates any existing output file.
			using (var stream = File.Create(outputFile))
			using (var w = new BinaryWriter(stream))
			{
				w.Write(maps.Count);
				foreach (var map in maps)
				{
					// The name is written here as the record's key and again as the first field
					// inside WriteMap.
					w.Write(map.Name);
					WriteMap(w, map);
				}

				w.Write(dungeons.Count);
				foreach (var dungeon in dungeons)
				{
					w.Write(dungeon.Key);
					w.Write(dungeon.Key);
					// A basement's floor is negated, so basement 2, basement 1, floor 1 and floor
					// 2 sort as -2, -1, 1, 2. Maps on the same floor are ordered by name.
					var floors = dungeon.OrderBy(m => m.IsBasement ? -m.Floor : m.Floor).ThenBy(m => m.Name, StringComparer.Ordinal).ToList();
					w.Write(floors.Count);
					foreach (var m in floors)
						w.Write(m.Name);
				}
			}
		}

		/// <summary>
		/// The field order must stay in step with the reader named in the class summary, so any
		/// change here needs the same change there.
		/// </summary>
		private static void WriteMap(BinaryWriter w, Map map)
		{
			w.Write(map.Name);
			w.Write(map.Width);
			w.Write(map.Height);
			w.Write(map.ScreensX);
			w.Write(map.ScreensY);
			w.Write(map.DungeonId);
			// The byte array is written as four raw bytes with no length prefix.
			w.Write(map.ClearColor);
			w.Write(map.BaseName);
			w.Write(map.Floor);
			w.Write(map.IsBasement);
			w.Write(map.MapNameTextID);
			w.Write(map.PopupNameTextID);
			w.Write(map.DefaultMarker);
			w.Write(map.Music);
			w.Write(map.PopupName);
			w.Write(map.RespawnMap);
			w.Write(map.RespawnMarker);

			// Screen data: only maps with rooms have it; each screen names the room covering it.
			w.Write(map.Rooms.Count > 0);
			if (map.Rooms.Count > 0)
			{
				// One entry per screen, row by row, so 3 by 2 screens give 6 entries.
				w.Write(map.ScreensX * map.ScreensY);
				for (int sy = 0; sy < map.ScreensY; sy++)
				{
					for (int sx = 0; sx < map.ScreensX; sx++)
					{
						// Where rooms overlap, the first room in source order that covers the
						// screen wins. Its index in Rooms is what gets written.
						int room = map.Rooms.FindIndex(r => sx >= r.X && sx < r.X + r.W && sy >= r.Y && sy < r.Y + r.H);
						w.Write(room >= 0);
						if (room < 0)
							continue;
						bool[] doors;
						// A screen with no doors line gets four false flags.
						if (!map.Doors.TryGetValue(sy * map.ScreensX + sx, out doors))
							doors = new bool[4];
						w.Write(room);
						// The flags come out in the order Parse fills them: up, down, left, right.
						foreach (var d in doors)
							w.Write(d);
					}
				}
			}

			// Collision from the tile layers: the last layer whose tile in a cell collides decides.
			var collision = new byte[map.Width * map.Height];
			// An entry with Collision 0 leaves the earlier value in place, so a None tile on an
			// upper layer does not clear collision from a lower one.
			foreach (var layer in map.Layers.OfType<TileLayer>())
			{
				for (int y = 0; y < map.Height; y++)
				{
					for (int x = 0; x < map.Width; x++)
					{
						// When the layer was read, Parse checked that each row has Width
						// characters and that each character is a legend key.
						var entry = map.Legend[layer.Rows[y][x]];
						if (entry.Collision != 0)
							collision[y * map.Width + x] = entry.Collision;
					}
				}
			}
			// If any cell is WholeAI, a second set with only those cells follows. Otherwise a
			// single false flag stands in for that second set.
			bool hasAI = collision.Any(c => c == CollisionWholeAI);
			WriteCollision(w, map, collision.Select(c => c == CollisionWholeAI ? (byte)0 : c).ToArray());
			if (hasAI)
				WriteCollision(w, map, collision.Select(c => c == CollisionWholeAI ? c : (byte)0).ToArray());
			else
				w.Write(false);

			w.Write(map.Rooms.Count);
			foreach (var r in map.Rooms)
			{
				w.Write(r.Id);
				// The first rectangle is in pixels. A room at screen 1,0 that is 2 by 1 screens
				// gives 176, 0, 352, 144 here and 11, 0, 22, 9 in tiles below.
				WriteRect(w, r.X * ScreenWidth * TileSize, r.Y * ScreenHeight * TileSize, r.W * ScreenWidth * TileSize, r.H * ScreenHeight * TileSize);
				// Map bounds are in tiles: the HUD map draws one pixel per tile.
				WriteRect(w, r.X * ScreenWidth, r.Y * ScreenHeight, r.W * ScreenWidth, r.H * ScreenHeight);
				w.Write(r.Dark);
				w.Write(r.Boss);
				w.Write(r.BigHeart);
				w.Write(r.Stairs);
			}

			w.Write(map.Markers.Count);
			foreach (var m in map.Markers)
			{
				w.Write(m.Id);
				w.Write(m.X);
				w.Write(m.Y);
				w.Write(m.Direction);
				w.Write(m.DontPush);
				w.Write(m.Music);
				w.Write(m.RespawnMap);
				w.Write(m.RespawnMarker);
			}

			// Tile sets in order of first use; global ids start at 1 as in the map editor format.
			var tileSets = new List<string>();
			var tileCounts = new Dictionary<string, int>();
			foreach (var entry in map.Legend.Values.Where(e => e.TileSet != null))
			{
				if (!tileCounts.ContainsKey(entry.TileSet))
				{
					tileSets.Add(entry.TileSet);
					tileCounts[entry.TileSet] = 0;
				}
				// A set's tile count is one past the highest index any legend entry uses, so
				// entries using indexes 0 and 5 of one set give it 6 tiles.
				tileCounts[entry.TileSet] = Math.Max(tileCounts[entry.TileSet], entry.Index + 1);
			}
			w.Write(tileSets.Count);
			// First ids accumulate: sets of 6 and 4 tiles get first ids 1 and 7.
			int firstId = 1;
			foreach (var name in tileSets)
			{
				w.Write(firstId);
				w.Write(name);
				w.Write(tileCounts[name]);
				w.Write(0);
				firstId += tileCounts[name];
			}

			w.Write(map.Layers.Count);
			foreach (var layer in map.Layers)
			{
				var tiles = layer as TileLayer;
				w.Write(tiles != null);
				if (tiles != null)
				{
					w.Write(tiles.Name);
					w.Write(tiles.FrameTime);
					w.Write(map.Width * map.Height);
					for (int y = 0; y < map.Height; y++)
					{
						for (int x = 0; x < map.Width; x++)
						{
							var entry = map.Legend[tiles.Rows[y][x]];
							w.Write(entry.TileSet != null);
							// The tile set is written as its position in tileSets, not its first
							// id. An empty cell writes false and -1 for both the set and the
							// index.
							w.Write(entry.TileSet != null ? tileSets.IndexOf(entry.TileSet) : -1);
							w.Write(entry.TileSet != null ? entry.Index : -1);
							w.Write(0f);
							w.Write(false);
							w.Write(false);
						}
					}
					w.Write(0);
					w.Write(tiles.OnlyDuringStorm);
				}
				else
				{
					// The cast holds because Parse adds only TileLayer and ObjectLayer instances
					// to Layers.
					var objects = (ObjectLayer)layer;
					w.Write(objects.Name);
					w.Write(objects.Objects.Count);
					foreach (var o in objects.Objects)
					{
						w.Write(o.Type);
						WriteRect(w, o.X, o.Y, o.W, o.H);
						w.Write(o.Rotation);
						w.Write(o.Properties.Count);
						foreach (var p in o.Properties)
						{
							w.Write(p.Key);
							w.Write(p.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes one collision set: a present flag, the cell count, then for each cell its type
		/// and a full-tile rectangle in pixels. In a 33-wide map, cell 35 sits at x 32, y 16.
		/// </summary>
		private static void WriteCollision(BinaryWriter w, Map map, byte[] types)
		{
			w.Write(true);
			w.Write(types.Length);
			for (int i = 0; i < types.Length; i++)
			{
				w.Write(types[i]);
				WriteRect(w, i % map.Width * TileSize, i / map.Width * TileSize, TileSize, TileSize);
			}
		}

		private static void WriteRect(BinaryWriter w, int x, int y, int width, int height)
		{
			w.Write(x);
			w.Write(y);
			w.Write(width);
			w.Write(height);
		}

		/// <summary>
		/// The lines before any [section] are headers. An exception on any line is rethrown as a
		/// FormatException prefixed with the file name and 1-based line number.
		/// </summary>
		private static Map Parse(string file)
		{
			var map = new Map { Name = Path.GetFileNameWithoutExtension(file), File = file };
			var lines = File.ReadAllLines(file);
			string section = null;
			ObjectLayer objects = null;
			// Object ids must be unique across all object layers of the map, not just within one
			// layer.
			var ids = new HashSet<string>();

			for (int n = 0; n < lines.Length; n++)
			{
				string line = lines[n].Trim();
				// Comment and blank lines are skipped here only; tile rows are read separately
				// inside the [tiles] branch.
				if (line.Length == 0 || line.StartsWith("#"))
					continue;

				try
				{
					if (line.StartsWith("["))
					{
						// "[tiles ground storm]" splits into tiles, ground and storm after the
						// brackets are trimmed off.
						var head = line.Trim('[', ']').Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
						section = head[0];
						if (section == "tiles")
						{
							// Rows is sized from the current Height, so the screens header needs
							// to come before any [tiles] section.
							var layer = new TileLayer { Name = head[1], Rows = new string[map.Height] };
							foreach (var flag in head.Skip(2))
							{
								if (flag == "storm")
									layer.OnlyDuringStorm = true;
								else if (flag.StartsWith("frametime="))
									layer.FrameTime = int.Parse(flag.Substring(10), CultureInfo.InvariantCulture);
								else
									throw new FormatException("unknown tile layer flag " + flag);
							}
							// The rows follow directly; '#' starts a row here, not a comment.
							for (int y = 0; y < map.Height; y++)
							{
								// Advancing n consumes the row lines, so the outer loop resumes
								// after them. Reading past the end of the file gives an empty row,
								// which fails the width check.
								n++;
								string row = n < lines.Length ? lines[n].Trim() : "";
								if (row.Length != map.Width)
									throw new FormatException(string.Format("row {0} of layer {1} is {2} tiles wide, not {3}", y, layer.Name, row.Length, map.Width));
								foreach (char c in row)
								{
									if (!map.Legend.ContainsKey(c))
										throw new FormatException(string.Format("'{0}' is not in the legend", c));
								}
								layer.Rows[y] = row;
							}
							map.Layers.Add(layer);
						}
						else if (section == "objects")
						{
							// Without a name, the layer is called "objects". Object lines that
							// follow go into this layer until another [objects] header starts a
							// new one.
							objects = new ObjectLayer { Name = head.Length > 1 ? head[1] : "objects" };
							map.Layers.Add(objects);
						}
						else if (section != "legend" && section != "markers" && section != "rooms" && section != "doors")
							throw new FormatException("unknown section " + section);
						// Section header lines never fall through to entry parsing.
						continue;
					}

					// Splitting on null separators splits on any whitespace and drops empty
					// tokens.
					var t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
					switch (section)
					{
						case null:
							ParseHeader(map, line);
							break;

						case "legend":
							// CHAR TILESET [INDEX] [COLLISION], or CHAR none for an empty cell.
							if (t[0].Length != 1)
								throw new FormatException("a legend key is one character");
							var entry = new LegendEntry();
							// With "none", TileSet stays null, so the cell is written as empty and
							// adds no tile set.
							if (t[1] != "none")
							{
								entry.TileSet = t[1];
								entry.Index = t.Length > 2 ? int.Parse(t[2], CultureInfo.InvariantCulture) : 0;
							}
							// Without a fourth token, Collision stays 0 (None).
							if (t.Length > 3 && !CollisionTypes.TryGetValue(t[3], out entry.Collision))
								throw new FormatException("unknown collision " + t[3]);
							// A later line for the same character replaces the earlier entry.
							map.Legend[t[0][0]] = entry;
							break;

						case "objects":
							// CLASS ID X Y W H [key=value ...]; rotation=DEGREES sets the object's rotation.
							int type;
							if (!ObjectTypes.TryGetValue(t[0], out type))
								throw new FormatException("unknown object class " + t[0]);
							if (!ids.Add(t[1]))
								throw new FormatException("duplicate object id " + t[1]);
							// For example, "Chest c1 5t 3t 1t 1t" gives a rectangle of 80, 48, 16,
							// 16 pixels.
							var obj = new MapObject { Type = type, X = Coord(t[2]), Y = Coord(t[3]), W = Coord(t[4]), H = Coord(t[5]) };
							obj.Properties.Add(new KeyValuePair<string, string>("id", t[1]));
							foreach (var kv in t.Skip(6))
							{
								int eq = kv.IndexOf('=');
								if (eq <= 0)
									throw new FormatException("expected key=value, got " + kv);
								string key = kv.Substring(0, eq), value = kv.Substring(eq + 1);
								if (key == "rotation")
									obj.Rotation = (float)(double.Parse(value, CultureInfo.InvariantCulture) * Math.PI / 180);
								else
									obj.Properties.Add(new KeyValuePair<string, string>(key, value));
							}
							objects.Objects.Add(obj);
							break;

						case "markers":
							// ID X Y DIRECTION [dontpush] [music=TRACK] [respawn=MAP:MARKER]
							var marker = new Marker { Id = t[0], X = Coord(t[1]), Y = Coord(t[2]) };
							// The direction is matched case-insensitively, and its index is the
							// byte value, so "Left" gives 3.
							int dir = Array.IndexOf(Directions, t[3].ToLowerInvariant());
							if (dir < 0)
								throw new FormatException("unknown direction " + t[3]);
							marker.Direction = (byte)dir;
							foreach (var option in t.Skip(4))
							{
								if (option == "dontpush")
									marker.DontPush = true;
								else if (option.StartsWith("music="))
									marker.Music = option.Substring(6);
								else if (option.StartsWith("respawn="))
								{
									// "respawn=cave:entry" sets the respawn map to cave and the
									// marker to entry.
									var r = option.Substring(8).Split(':');
									marker.RespawnMap = r[0];
									marker.RespawnMarker = r[1];
								}
								else
									throw new FormatException("unknown marker option " + option);
							}
							map.Markers.Add(marker);
							break;

						case "rooms":
							// ID SCREEN_X SCREEN_Y SCREENS_WIDE SCREENS_HIGH [dark] [boss] [bigheart] [stairs]
							var room = new Room { Id = t[0], X = Int(t[1]), Y = Int(t[2]), W = Int(t[3]), H = Int(t[4]) };
							foreach (var flag in t.Skip(5))
							{
								if (flag == "dark") room.Dark = true;
								else if (flag == "boss") room.Boss = true;
								else if (flag == "bigheart") room.BigHeart = true;
								else if (flag == "stairs") room.Stairs = true;
								else throw new FormatException("unknown room flag " + flag);
							}
							map.Rooms.Add(room);
							break;

						case "doors":
							// SCREEN_X SCREEN_Y and any of up down left right (marks on the HUD map).
							var doors = new bool[4];
							foreach (var side in t.Skip(2))
							{
								// This side order (up, down, left, right) is the order of the
								// flags WriteMap writes, not the order of Directions.
								int i = Array.IndexOf(new[] { "up", "down", "left", "right" }, side);
								if (i < 0)
									throw new FormatException("unknown door side " + side);
								doors[i] = true;
							}
							// On a map 3 screens wide, "doors 2 1 up left" keys screen 1 * 3 + 2 =
							// 5. Because the key uses ScreensX as it stands, the screens header
							// must come first. A repeated screen replaces the earlier entry.
							map.Doors[Int(t[1]) * map.ScreensX + Int(t[0])] = doors;
							break;
					}
				}
				catch (Exception e)
				{
					throw new FormatException(string.Format("{0}:{1}: {2}", file, n + 1, e.Message), e);
				}
			}

			// These checks run after the whole file is read: screens must be set, at least one
			// [objects] section must exist, and the default marker must be among the markers.
			if (map.ScreensX <= 0 || map.ScreensY <= 0)
				throw new FormatException(file + ": missing 'screens: W H'");
			if (!map.Layers.OfType<ObjectLayer>().Any())
				throw new FormatException(file + ": a map needs an [objects] section");
			if (!map.Markers.Any(m => m.Id == map.DefaultMarker))
				throw new FormatException(file + ": default marker '" + map.DefaultMarker + "' is not in [markers]");
			// BaseName falls back to the file name without its extension.
			if (map.BaseName == null)
				map.BaseName = map.Name;
			return map;
		}

		/// <summary>
		/// Splits at the first colon. String headers keep the whole trimmed value, inner spaces
		/// included, while numeric ones use the whitespace-split tokens.
		/// </summary>
		private static void ParseHeader(Map map, string line)
		{
			int colon = line.IndexOf(':');
			if (colon <= 0)
				throw new FormatException("expected 'key: value'");
			string key = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
			var v = value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			switch (key)
			{
				case "screens": map.ScreensX = Int(v[0]); map.ScreensY = Int(v[1]); break;
				case "dungeon": map.DungeonId = value; break;
				case "basename": map.BaseName = value; break;
				case "floor": map.Floor = Int(value); break;
				case "basement": map.IsBasement = bool.Parse(value); break;
				case "mapname": map.MapNameTextID = value; break;
				case "popupname": map.PopupNameTextID = value; break;
				case "popup": map.PopupName = bool.Parse(value); break;
				// "clear: 32 48 64" gives an alpha of 255.
				case "clear": map.ClearColor = new[] { Byte(v[0]), Byte(v[1]), Byte(v[2]), v.Length > 3 ? Byte(v[3]) : (byte)255 }; break;
				case "music": map.Music = value; break;
				case "default": map.DefaultMarker = value; break;
				// Unlike the marker option, the map and marker here are separated by whitespace,
				// not by a colon.
				case "respawn": map.RespawnMap = v[0]; map.RespawnMarker = v[1]; break;
				default: throw new FormatException("unknown header " + key);
			}
		}

		/// <summary>
		/// A coordinate in pixels, or in tiles when it ends in 't' (5t = 80, 5.5t = 88).
		/// </summary>
		private static int Coord(string s)
		{
			// Tile values are scaled and then rounded to the nearest pixel, so 1.03t gives 16.48
			// and becomes 16.
			if (s.EndsWith("t"))
				return (int)Math.Round(double.Parse(s.Substring(0, s.Length - 1), CultureInfo.InvariantCulture) * TileSize);
			return Int(s);
		}

		private static int Int(string s)
		{
			return int.Parse(s, CultureInfo.InvariantCulture);
		}

		private static byte Byte(string s)
		{
			return byte.Parse(s, CultureInfo.InvariantCulture);
		}
	}
}
