/*
 * Records what has changed on one map so it persists across visits and saves: removed entities,
 * opened chests, triggered spawns, visited rooms, per-entity flags and positions, and tiles
 * disabled or hidden per layer. GameState stores one of these per map name and calls Write and
 * Read right after that name. Each collection is serialized as a count followed by its entries, in
 * a fixed order that Read mirrors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Shipwreck.Entities;
using Shipwreck.Maps;
using Microsoft.Xna.Framework;

namespace Shipwreck.State
{
	public class MapGameState
	{
		/// <summary>
		/// Holds tile coordinates only, with no layer, unlike HiddenTiles.
		/// </summary>
		public HashSet<Point> DisabledTiles { get; } = new HashSet<Point>();

		/// <summary>
		/// Keyed by layer name, with the hidden tile coordinates for each layer.
		/// </summary>
		public Dictionary<string, HashSet<Point>> HiddenTiles { get; } = new Dictionary<string, HashSet<Point>>();

		private readonly HashSet<string> entitiesRemoved = new HashSet<string>();
		private readonly HashSet<string> chestsOpened = new HashSet<string>();
		private readonly HashSet<string> triggeredSpawns = new HashSet<string>();
		private readonly HashSet<string> visitedRooms = new HashSet<string>();
		private readonly Dictionary<string, bool> entityStates = new Dictionary<string, bool>();
		private readonly Dictionary<string, Vector2> entityPositions = new Dictionary<string, Vector2>();

		public void Write(BinaryWriter writer)
		{
			writer.Write(entitiesRemoved.Count);
			foreach (string id in entitiesRemoved)
				writer.Write(id);

			writer.Write(chestsOpened.Count);
			foreach (string id in chestsOpened)
				writer.Write(id);

			writer.Write(triggeredSpawns.Count);
			foreach (string id in triggeredSpawns)
				writer.Write(id);

			writer.Write(visitedRooms.Count);
			foreach (string room in visitedRooms)
				writer.Write(room);

			writer.Write(entityStates.Count);
			foreach (KeyValuePair<string, bool> kv in entityStates)
			{
				writer.Write(kv.Key);
				writer.Write(kv.Value);
			}

			writer.Write(entityPositions.Count);
			foreach (KeyValuePair<string, Vector2> kv in entityPositions)
			{
				writer.Write(kv.Key);
				// A Vector2 is written as two floats, X then Y, and Read rebuilds it in the same
				// order.
				writer.Write(kv.Value.X);
				writer.Write(kv.Value.Y);
			}

			writer.Write(DisabledTiles.Count);
			foreach (Point point in DisabledTiles)
			{
				writer.Write(point.X);
				writer.Write(point.Y);
			}

			// Each layer is written as its name, a point count, then X and Y for each point.
			writer.Write(HiddenTiles.Count);
			foreach (KeyValuePair<string, HashSet<Point>> kv in HiddenTiles)
			{
				writer.Write(kv.Key);
				writer.Write(kv.Value.Count);
				foreach (Point point in kv.Value)
				{
					writer.Write(point.X);
					writer.Write(point.Y);
				}
			}
		}

		public void Read(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			// Each collection is cleared before filling, so reading into a reused object replaces
			// its contents instead of merging.
			entitiesRemoved.Clear();
			while (count-- > 0)
				entitiesRemoved.Add(reader.ReadString());

			count = reader.ReadInt32();
			chestsOpened.Clear();
			while (count-- > 0)
				chestsOpened.Add(reader.ReadString());

			count = reader.ReadInt32();
			triggeredSpawns.Clear();
			while (count-- > 0)
				triggeredSpawns.Add(reader.ReadString());

			count = reader.ReadInt32();
			visitedRooms.Clear();
			while (count-- > 0)
				visitedRooms.Add(reader.ReadString());

			count = reader.ReadInt32();
			entityStates.Clear();
			while (count-- > 0)
			{
				string id = reader.ReadString();
				bool value = reader.ReadBoolean();
				entityStates[id] = value;
			}

			count = reader.ReadInt32();
			entityPositions.Clear();
			while (count-- > 0)
			{
				string id = reader.ReadString();
				Vector2 value = new Vector2();
				value.X = reader.ReadSingle();
				value.Y = reader.ReadSingle();
				entityPositions[id] = value;
			}

			count = reader.ReadInt32();
			DisabledTiles.Clear();
			while (count-- > 0)
			{
				Point point = new Point();
				point.X = reader.ReadInt32();
				point.Y = reader.ReadInt32();
				DisabledTiles.Add(point);
			}

			count = reader.ReadInt32();
			HiddenTiles.Clear();
			while (count-- > 0)
			{
				string id = reader.ReadString();
				HashSet<Point> value = new HashSet<Point>();
				int pointCount = reader.ReadInt32();
				while (pointCount-- > 0)
				{
					Point point = new Point();
					point.X = reader.ReadInt32();
					point.Y = reader.ReadInt32();
					value.Add(point);
				}
				HiddenTiles[id] = value;
			}
		}

		public void HideTile(string layer, int x, int y)
		{
			// The layer set is created on first use.
			if (!HiddenTiles.TryGetValue(layer, out HashSet<Point> set))
			{
				set = new HashSet<Point>();
				HiddenTiles[layer] = set;
			}
			set.Add(new Point(x, y));
		}

		public void ShowTile(string layer, int x, int y)
		{
			// Also creates an empty set for an unknown layer, so that layer is written to the save
			// with zero points.
			if (!HiddenTiles.TryGetValue(layer, out HashSet<Point> set))
			{
				set = new HashSet<Point>();
				HiddenTiles[layer] = set;
			}
			set.Remove(new Point(x, y));
		}

		public bool IsTileHidden(string layer, int x, int y)
		{
			// Unlike ShowTile, an unknown layer creates nothing and reads as not hidden.
			if (!HiddenTiles.TryGetValue(layer, out HashSet<Point> set))
				return false;
			return set.Contains(new Point(x, y));
		}

		public void VisitedRoom(string room)
		{
			visitedRooms.Add(room);
		}

		public bool IsRoomVisited(string room)
		{
			return visitedRooms.Contains(room);
		}

		public bool IsAnyRoomVisited() => visitedRooms.Count > 0;

		public bool IsEntityRemoved(string id)
		{
			return entitiesRemoved.Contains(id);
		}

		public void EntityRemoved(string id)
		{
			entitiesRemoved.Add(id);
		}

		public void UndoEntityRemoved(string id)
		{
			entitiesRemoved.Remove(id);
		}

		public bool IsChestOpened(string id)
		{
			return chestsOpened.Contains(id);
		}

		public void ChestOpened(string id)
		{
			chestsOpened.Add(id);
		}

		public bool IsSpawnTriggered(string id)
		{
			return triggeredSpawns.Contains(id);
		}

		public void SpawnTriggered(string id)
		{
			triggeredSpawns.Add(id);
		}

		public bool GetEntityState(string id)
		{
			return GetEntityState(id, false);
		}

		/// <summary>
		/// A missing id stores the default as well as returning it. The first call with a default
		/// fixes the value: GetEntityState("x", true) then GetEntityState("x", false) both return
		/// true.
		/// </summary>
		public bool GetEntityState(string id, bool defaultValue)
		{
			if (!entityStates.TryGetValue(id, out bool result))
				result = entityStates[id] = defaultValue;
			return result;
		}

		public void SetEntityState(string id, bool value)
		{
			entityStates[id] = value;
		}

		public Vector2 GetEntityPosition(string id, Vector2 defaultValue)
		{
			// Works like GetEntityState: the first default passed is saved and then returned on
			// later calls whatever default they pass.
			if (!entityPositions.TryGetValue(id, out Vector2 result))
				result = entityPositions[id] = defaultValue;
			return result;
		}

		public void SetEntityPosition(string id, Vector2 value)
		{
			entityPositions[id] = value;
		}
	}
}
