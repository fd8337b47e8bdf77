/*
 * Checks that the content loaders and the logger read what they are given. Each loader test writes
 * a small binary content file by hand, in the field order its reader expects, loads it through the
 * database's Init and inspects the result. WithContentFile sets the built file aside, then
 * restores and reloads it, so tests running later still see the real maps and scripts. The logger
 * test writes one formatted error and matches it against the last line of the log file.
 */
using System;
using System.IO;
using Shipwreck.Content;
using Shipwreck.Logging;
using Shipwreck.Maps;
using Shipwreck.Script;
using Xunit;

namespace Shipwreck.Tests
{
	public class LoaderTests
	{
		/// <summary>
		/// Writes a content file for the duration of a test, then puts the built one back and loads
		/// it again for the tests that follow.
		/// </summary>
		private static void WithContentFile(string name, Action<BinaryWriter> write, Action load, Action test)
		{
			var path = Path.Combine(Constants.ContentDirectory, name);
			Directory.CreateDirectory(Constants.ContentDirectory);
			// Null when no built file exists; the finally block then deletes the hand-written file
			// instead of restoring one.
			var saved = File.Exists(path) ? File.ReadAllBytes(path) : null;
			try
			{
				// The writer is disposed before load runs, so the whole file is flushed and closed
				// by the time the loader opens it.
				using (var writer = new BinaryWriter(File.Create(path)))
					write(writer);
				load();
				test();
			}
			finally
			{
				if (saved != null)
				{
					File.WriteAllBytes(path, saved);
					// Reloading is needed because Init keeps its data in memory; without it, later
					// tests would see the hand-written content.
					load();
				}
				else
					File.Delete(path);
			}
		}

		/// <summary>
		/// Fields must follow the reader's order exactly, since one value out of place shifts every
		/// later read. The map gets one tile set, a tile layer and an object layer holding one sign
		/// whose properties are id and text.
		/// </summary>
		private static void WriteMap(BinaryWriter w, string name, int floor, bool screenData)
		{
			w.Write(name); w.Write(11); w.Write(9); w.Write(1); w.Write(1); w.Write("cave");
			w.Write(new byte[] { 1, 2, 3, 255 });
			w.Write("cave"); w.Write(floor); w.Write(false);
			w.Write("map_name"); w.Write("popup_name"); w.Write("start"); w.Write("overworld"); w.Write(true);
			w.Write(""); w.Write("");
			w.Write(screenData);
			// When present, two screen entries follow: the first with its fields, the second as a
			// lone false that reads back as null.
			if (screenData)
			{
				w.Write(2);
				w.Write(true); w.Write(0); w.Write(true); w.Write(false); w.Write(false); w.Write(true);
				w.Write(false);
			}
			w.Write(true); w.Write(1); w.Write((byte)1); w.Write(0); w.Write(0); w.Write(16); w.Write(16);
			w.Write(false);
			w.Write(1); w.Write("room"); foreach (var v in new[] { 0, 0, 176, 144, 0, 0, 1, 1 }) w.Write(v);
			w.Write(true); w.Write(false); w.Write(false); w.Write(false);
			w.Write(1); w.Write("start"); w.Write(32); w.Write(48); w.Write((byte)Direction.Up); w.Write(false); w.Write(""); w.Write(""); w.Write("");
			w.Write(1); w.Write(1); w.Write("tiles"); w.Write(4); w.Write(1); w.Write(2); w.Write(true); w.Write(3);
			w.Write(2);
			w.Write(true); w.Write("ground"); w.Write(10); w.Write(1);
			w.Write(true); w.Write(0); w.Write(2); w.Write(0f); w.Write(false); w.Write(true);
			w.Write(1); w.Write(0); w.Write(true);
			w.Write(false); w.Write("objects"); w.Write(1);
			w.Write(96143445); foreach (var v in new[] { 48, 48, 16, 16 }) w.Write(v); w.Write(0f);
			w.Write(2); w.Write("id"); w.Write("s1"); w.Write("text"); w.Write("sign_text");
		}

		[Fact]
		public void MapDatabaseReadsMapsAndDungeons()
		{
			WithContentFile("maps", w =>
			{
				// Three map entries share two names. The second cave_2 replaces the first, so the
				// count is 2 and the floor read back is 7.
				w.Write(3);
				w.Write("cave_1"); WriteMap(w, "cave_1", 1, false);
				w.Write("cave_2"); WriteMap(w, "cave_2", 2, true);
				w.Write("cave_2"); WriteMap(w, "cave_2", 7, true);
				// One dungeon, cave, listing its two floors in order.
				w.Write(1);
				w.Write("cave"); w.Write("cave"); w.Write(2); w.Write("cave_1"); w.Write("cave_2");
			}, MapDatabase.Init, () =>
			{

				Assert.Equal(2, MapDatabase.GetMaps().Count);
				var first = MapDatabase.GetMap("cave_1");
				Assert.Null(first.ScreenData);
				var map = MapDatabase.GetMap("cave_2");
				Assert.Equal(7, map.Floor);
				Assert.Equal(2, map.ScreenData.Length);
				Assert.True(map.ScreenData[0].DoorUp && map.ScreenData[0].DoorRight);
				Assert.Null(map.ScreenData[1]);
				Assert.Equal(255, map.ClearColor.A);
				Assert.Single(map.Collision);
				Assert.Null(map.CollisionForAI);
				Assert.True(map.Rooms[0].Dark);
				Assert.Equal(Direction.Up, map.Markers[0].Direction);
				Assert.Equal(3, map.TileSets[0].TileProperties[2].NextIndex);
				var tiles = Assert.IsType<TileLayerData>(map.Layers[0]);
				Assert.True(tiles.Tiles[0].MirrorY);
				Assert.True(tiles.OnlyDuringStorm);
				var objects = Assert.IsType<ObjectLayerData>(map.Layers[1]);
				Assert.Equal("sign_text", objects.Objects[0].Properties["text"]);
				Assert.Equal(new[] { "cave_1", "cave_2" }, MapDatabase.GetDungeon("cave").Maps);
				Assert.Null(MapDatabase.GetDungeon("nowhere"));
				Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => MapDatabase.GetMap("nowhere"));
			});
		}

		[Fact]
		public void ScriptDBReadsNodesOptionsAndConditions()
		{
			WithContentFile("scripts", w =>
			{
				w.Write(1);
				w.Write("talk");
				// Two nodes. Only first is a start node and only it carries a location byte, so
				// second reads back with a null Location.
				w.Write("talk"); w.Write(2);
				foreach (var key in new[] { "first", "second" })
				{
					w.Write(key);
					w.Write("node_" + key); w.Write("hello_text"); w.Write(key == "first");
					w.Write(key == "first"); if (key == "first") w.Write((byte)DialogDisplayLocation.Top);
					w.Write(false); w.Write("");
					// One HasMoney condition with a count of 5 and its negate flag set.
					w.Write(1); w.Write((byte)ScriptNodeConditionType.HasMoney); w.Write("coin"); w.Write((byte)5); w.Write(true);
					w.Write(1); w.Write("second");
					w.Write(1); w.Write("yes_text"); w.Write("second");
					w.Write(0);
					w.Write(1); w.Write("met");
					w.Write(0); w.Write(0); w.Write(0);
					w.Write(1); w.Write("open_gate");
					w.Write(1); w.Write("rock");
					w.Write(-10); w.Write("town"); w.Write("gate"); w.Write("chime");
				}
			}, ScriptDB.Init, () =>
			{

				var script = ScriptDB.GetScript("talk");
				Assert.Equal(2, script.Nodes.Count);
				var node = script.Nodes["first"];
				Assert.Equal("node_first", node.ID);
				Assert.True(node.Start);
				Assert.Equal(DialogDisplayLocation.Top, node.Location);
				Assert.Null(script.Nodes["second"].Location);
				Assert.Equal(5, node.Conditions[0].Count);
				Assert.True(node.Conditions[0].Negate);
				Assert.Equal("second", node.Options[0].Goto);
				Assert.Equal(new[] { "open_gate" }, node.Triggers);
				Assert.Equal(new[] { "rock" }, node.DestroyObjects);
				Assert.Equal(-10, node.MoneyChange);
				Assert.Equal("chime", node.SoundEffect);
				Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => ScriptDB.GetScript("missing"));
			});
		}

		[Fact]
		public void LoggerWritesTimestampedLinesToItsFile()
		{
			// The console writers are put back in finally, so whatever the logger does to them
			// does not outlast the test.
			var stdout = Console.Out;
			var stderr = Console.Error;
			try
			{
				var logger = LoggerFactory.Create();
				Console.WriteLine((string)null);
				logger.Error("lost {0} coins", 3);

				Assert.StartsWith(Path.Combine(Constants.SaveDirectory, "logs"), LoggerFactory.LogFile);
				var lines = File.ReadAllLines(LoggerFactory.LogFile);
				// Only the last line is checked, so the formatted error must be the latest line
				// written; its {0} becomes 3.
				Assert.Matches(@"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\] .*lost 3 coins$", lines[lines.Length - 1]);
			}
			finally
			{
				Console.SetOut(stdout);
				Console.SetError(stderr);
			}
		}
	}
}
