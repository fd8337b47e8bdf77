/*
 * Keeps one player's progress: location, an eight-cell inventory, two equip slots, health and
 * counters, per-map and per-dungeon state, marker and script-node sets, and two gallery records.
 * GameStateManager holds three such states and writes the selected one to its own file. Pickups go
 * through AddItem, which updates counts, slots and markers, grants achievements, presents the item
 * and saves at once. The food count setters call back into AddItem and RemoveItem so the equip
 * slots follow the counts. Write and Read have no field tags, so both must list fields in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Shipwreck.Items;
using Shipwreck.Layers;
using Shipwreck.Maps;
using Shipwreck.Script.Sequences;
using Shipwreck.Utility;
using Steamworks;
using Microsoft.Xna.Framework;

namespace Shipwreck.State
{
	public class GameState
	{
		/// <summary>
		/// Write and Read loop exactly this many cells, so changing it changes the save layout.
		/// </summary>
		public const int InventorySize = 8;

		private string[] inventory = new string[InventorySize];
		private int health = 6;
		private int healthMax = 6;
		private readonly Dictionary<string, MapGameState> mapState = new Dictionary<string, MapGameState>();
		/// <summary>
		/// Keyed by dungeon id rather than map name (see GetDungeonState), so all floors of one
		/// dungeon share one entry.
		/// </summary>
		private readonly Dictionary<string, DungeonGameState> dungeonState = new Dictionary<string, DungeonGameState>();
		private readonly HashSet<string> markers = new HashSet<string>();
		private readonly HashSet<string> visitedScriptNodes = new HashSet<string>();
		/// <summary>
		/// Names whose first pickup was already presented; the Apples and Breads setters use it so
		/// later pickups through them are not shown again.
		/// </summary>
		private readonly HashSet<string> oneTimeItemPickupNotices = new HashSet<string>();
		/// <summary>
		/// Main quest items live here, never in inventory cells; HasItem and RemoveItem both
		/// consult it.
		/// </summary>
		private readonly HashSet<string> mainQuestItems = new HashSet<string>();

		public string Map { get; set; } = "beach";
		public string MapEntrance { get; set; } = "game_start";
		private string itemA;
		private string itemB;
		private int coins;
		private int arrows;
		private int apples;
		private int breads;

		public bool IsStormy { get; set; } = true;

		public HunterGalleryState HunterSwordGallery { get; } = new HunterGalleryState();
		public HunterGalleryState HunterBowGallery { get; } = new HunterGalleryState();

		/// <summary>
		/// Read consumes exactly this sequence, so a field added here must be added at the same
		/// point there.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			writer.Write(Time.Ticks);
			writer.Write(Map);
			writer.Write(MapEntrance);
			for (int i = 0; i < InventorySize; i++)
			{
				// A null cell is written as a false flag with no string, since BinaryWriter cannot
				// write a null string.
				writer.Write(inventory[i] != null);
				if (inventory[i] != null)
					writer.Write(inventory[i]);
			}
			writer.Write(itemA != null);
			if (itemA != null)
				writer.Write(itemA);
			writer.Write(itemB != null);
			if (itemB != null)
				writer.Write(itemB);
			writer.Write(health);
			writer.Write(healthMax);
			writer.Write(coins);
			writer.Write(arrows);
			writer.Write(apples);
			writer.Write(breads);

			writer.Write(mapState.Count);
			foreach (KeyValuePair<string, MapGameState> kv in mapState)
			{
				writer.Write(kv.Key);
				kv.Value.Write(writer);
			}

			writer.Write(dungeonState.Count);
			foreach (KeyValuePair<string, DungeonGameState> kv in dungeonState)
			{
				writer.Write(kv.Key);
				kv.Value.Write(writer);
			}

			writer.Write(markers.Count);
			foreach (string marker in markers)
				writer.Write(marker);

			writer.Write(visitedScriptNodes.Count);
			foreach (string node in visitedScriptNodes)
				writer.Write(node);

			writer.Write(oneTimeItemPickupNotices.Count);
			foreach (string item in oneTimeItemPickupNotices)
				writer.Write(item);

			writer.Write(mainQuestItems.Count);
			foreach (string item in mainQuestItems)
				writer.Write(item);

			HunterSwordGallery.Write(writer);
			HunterBowGallery.Write(writer);

			writer.Write(IsStormy);
		}

		public void Read(BinaryReader reader)
		{
			// Fields are assigned directly, bypassing the clamps in the Health, Coins and other
			// setters.
			Time = TimeSpan.FromTicks(reader.ReadInt64());
			Map = reader.ReadString();
			MapEntrance = reader.ReadString();
			for (int i = 0; i < InventorySize; i++)
			{
				inventory[i] = reader.ReadBoolean() ? reader.ReadString() : null;
			}
			itemA = reader.ReadBoolean() ? reader.ReadString() : null;
			itemB = reader.ReadBoolean() ? reader.ReadString() : null;
			health = reader.ReadInt32();
			healthMax = reader.ReadInt32();
			coins = reader.ReadInt32();
			arrows = reader.ReadInt32();
			apples = reader.ReadInt32();
			breads = reader.ReadInt32();

			int count = reader.ReadInt32();
			mapState.Clear();
			while (count-- > 0)
			{
				string map = reader.ReadString();
				MapGameState state = new MapGameState();
				state.Read(reader);
				mapState[map] = state;
			}

			count = reader.ReadInt32();
			dungeonState.Clear();
			while (count-- > 0)
			{
				string map = reader.ReadString();
				DungeonGameState state = new DungeonGameState();
				// The back-reference is set as GetDungeonState does, so a loaded dungeon state is
				// wired like one created on demand.
				state.GameState = this;
				state.Read(reader);
				dungeonState[map] = state;
			}

			count = reader.ReadInt32();
			markers.Clear();
			while (count-- > 0)
				markers.Add(reader.ReadString());

			count = reader.ReadInt32();
			visitedScriptNodes.Clear();
			while (count-- > 0)
				visitedScriptNodes.Add(reader.ReadString());

			count = reader.ReadInt32();
			oneTimeItemPickupNotices.Clear();
			while (count-- > 0)
				oneTimeItemPickupNotices.Add(reader.ReadString());

			count = reader.ReadInt32();
			mainQuestItems.Clear();
			while (count-- > 0)
				mainQuestItems.Add(reader.ReadString());

			HunterSwordGallery.Read(reader);
			HunterBowGallery.Read(reader);

			IsStormy = reader.ReadBoolean();

			if (inventory == null)
				inventory = new string[InventorySize];
			else if (inventory.Length != InventorySize)
				Array.Resize(ref inventory, InventorySize);

			if (IsInDungeon && Map != "seasidecave")
			{
				// We're in a dungeon, but it's not seaside cave.  Ideally we have no legacy save files
				// that we need to handle this notable condition, but we can't be sure, so let's make
				// sure there's no oddity loading up.
				Map = Map.Remove(Map.IndexOf("_")) + "_1";
				MapEntrance = string.Empty;
			}

			// Either entrance puts the player on the beach, whatever map was saved.
			if (MapEntrance == "game_start" || MapEntrance == "seasidecave_beach_exit")
			{
				Map = "beach";
			}

			// Runs on every load; setting states and adding removals are idempotent, so repeated
			// loads change nothing further.
			if (mapState.TryGetValue("hauntedlighthouse_b1", out MapGameState hauntedlighthouse_b1) &&
				hauntedlighthouse_b1.IsEntityRemoved("@wK"))
			{
				hauntedlighthouse_b1.SetEntityState("@Sw", true);
				hauntedlighthouse_b1.SetEntityState("@xV", true);
				hauntedlighthouse_b1.SetEntityState("@32", true);
				hauntedlighthouse_b1.SetEntityState("@Hu", true);
				hauntedlighthouse_b1.SetEntityState("@6f", true);
				hauntedlighthouse_b1.SetEntityState("@bh", true);
				hauntedlighthouse_b1.SetEntityState("@mI", true);
				hauntedlighthouse_b1.EntityRemoved("@HS");
			}
		}

		public TimeSpan Time { get; private set; }

		public string ItemA { get { return itemA; } }
		public string ItemB { get { return itemB; } }
		public int Health
		{
			get { return health; }
			// With healthMax 6, setting 9 stores 6 and setting -2 stores 0.
			set { health = MathHelper.Clamp(value, 0, healthMax); }
		}
		public int HealthMax 
		{ 
			get { return healthMax; } 
			set 
			{ 
				// Health is clamped again so it never exceeds a lowered maximum.
				healthMax = MathHelper.Clamp(value, 6, 20);
				health = MathHelper.Clamp(health, 0, healthMax);
			} 
		}
		public int Coins { get { return coins; } set { coins = MathHelper.Clamp(value, 0, 999); } }
		public int Arrows { get { return arrows; } set { arrows = Math.Max(Math.Min(value, 99), 0); } }
		public int Apples
		{
			get { return apples; }
			set
			{
				if (value == 0)
				{
					// Cleared first, or RemoveItem would only take one apple off a larger count.
					apples = 0;
					RemoveItem("apple");
				}
				else if (!HasItem("apple"))
				{
					// AddItem equips the food and bumps apples by one, but the clamped assignment
					// below overwrites that: Apples = 12 with no apple held equips one and stores
					// 9.
					AddItem("apple", !oneTimeItemPickupNotices.Contains("apple"));
					if (!oneTimeItemPickupNotices.Contains("apple"))
						oneTimeItemPickupNotices.Add("apple");
				}
				apples = MathHelper.Clamp(value, 0, 9);
			}
		}
		public int Breads
		{
			get { return breads; }
			set
			{
				if (value == 0)
				{
					breads = 0;
					RemoveItem("bread");
				}
				else if (!HasItem("bread"))
				{
					// Mirrors the Apples setter for bread.
					AddItem("bread", !oneTimeItemPickupNotices.Contains("bread"));
					if (!oneTimeItemPickupNotices.Contains("bread"))
						oneTimeItemPickupNotices.Add("bread");
				}
				breads = MathHelper.Clamp(value, 0, 9);
			}
		}

		/// <summary>
		/// Looking this up stores an empty entry for the current map if none exists.
		/// </summary>
		public MapGameState MapState { get { return GetMapState(Map); } }
		public DungeonGameState DungeonState { get { return GetDungeonState(Map); } }

		public int PercentageComplete
		{
			get
			{
				int percentage = 0;
				for (int i = 0; i < ItemDB.MainQuestItems.Count; i++)
					if (HasItem(ItemDB.MainQuestItems[i].Id))
						percentage += 20;
				if (GetDungeonState("seasidecave").HasMap)
					percentage += 4;
				if (GetDungeonState("ancienthollow_1").HasMap)
					percentage += 4;
				if (GetDungeonState("crystalmine_1").HasMap)
					percentage += 4;
				if (GetDungeonState("veiledcaverns_1").HasMap)
					percentage += 4;
				if (GetDungeonState("forgottensands_1").HasMap)
					percentage += 4;
				if (GetDungeonState("hauntedlighthouse_1").HasMap)
					percentage += 4;
				// Gives 0 at the minimum maximum health of 6 and 56 at the top of 20.
				percentage += (healthMax/2-3)*8;
				if (CheckMarker("beat_the_game"))
					percentage += 4;
				// Rounds up. Two quest items (40), one dungeon map (4) and healthMax 10 (16) sum
				// to 60, and 60/164*100 is about 36.6, reported as 37.
				return (int)Math.Ceiling(percentage / 164.0 * 100.0);
			}
		}

		public bool IsInDungeon
		{
			// True when the current map is a dungeon in MapDatabase, since GetDungeonState returns
			// null otherwise.
			get { return DungeonState != null; }
		}

		public void ElapseTime(TimeSpan time)
		{
			Time += time;
		}

		public string GetInventoryItem(int index)
		{
			return inventory[index];
		}

		public bool HasItem(string item)
		{
			// Checks run in order: the arrow count, then the equip slots, the main quest set and
			// the inventory cells.
			if (string.IsNullOrEmpty(item))
				return false;

			if (item == "arrows")
				return arrows > 0;

			if (itemA == item || itemB == item)
				return true;

			if (mainQuestItems.Contains(item))
				return true;

			for (int i = 0; i < InventorySize; i++)
				if (inventory[i] == item)
					return true;
			return false;
		}

		public void AddItem(string item)
		{
			AddItem(item, true);
		}

		public void ReportCompletionistAchievement()
		{
			// Grants only at exactly 100. It is called after quest pickups, heart pickups and
			// every SetMarker.
			if (PercentageComplete == 100)
				Steam.GrantAchievement("ACHIEVEMENT_COMPLETE");
		}

		public void AddItem(string item, bool presentItem)
		{
			// The name is matched case-insensitively. A heart raises the maximum by 2, refills
			// health and runs the increase sequence, and it is never stored as an item.
			if (item.ToLower() == "bigheart" || item.ToLower() == "big_heart")
			{
				// Keeps the health value from before the increase for the display sequence.
				HealthIncreaseDisplay = Health;
				HealthMax += 2;
				Health = HealthMax;
				// Maximum health 20, i.e. ten hearts.
				if (GameStateManager.CurrentState.HealthMax / 2 == 10)
					Steam.GrantAchievement("ACHIEVEMENT_HEARTS");
				GameStateManager.SaveCurrentState();
				HealthIncreasing = true;
				ScriptLayer.Instance.RunSequence(new HealthIncreaseSequence());
				presentItem = false;
				GameStateManager.SaveCurrentState();
				ReportCompletionistAchievement();
				return;
			}
			// Called before any category check, so every picked-up name passes through it.
			ItemDB.AwardAchievement(item);
			if (item == "arrow_bundle" || item == "arrows")
			{
				// Both names are stored as "arrow_bundle", and the count is clamped at 99 by the
				// Arrows setter.
				item = "arrow_bundle";
				Arrows += 3;
				GameStateManager.SaveCurrentState();
			}
			bool added = false;
			// Food goes straight into a free equip slot, A first and then B. When both are taken,
			// only the count rises, to at most 9, and the item falls through to the checks below.
			if (item == "apple")
			{
				apples = Math.Min(apples + 1, 9);
				if (string.IsNullOrEmpty(itemA))
				{
					itemA = item;
					added = true;
				}
				else if (string.IsNullOrEmpty(itemB))
				{
					itemB = item;
					added = true;
				}
			}
			if (item == "bread")
			{
				breads = Math.Min(breads + 1, 9);
				if (string.IsNullOrEmpty(itemA))
				{
					itemA = item;
					added = true;
				}
				else if (string.IsNullOrEmpty(itemB))
				{
					itemB = item;
					added = true;
				}
			}
			if (added)
			{
				GameStateManager.SaveCurrentState();
				if (presentItem)
					PresentItem(item);
				return;
			}

			// An item already held is saved and presented again, but no second copy is stored.
			if (HasItem(item))
			{
				GameStateManager.SaveCurrentState();
				if (presentItem)
					PresentItem(item);
				return;
			}

			if (ItemDB.IsMainQuestItem(item))
			{
				if (!mainQuestItems.Contains(item))
				{
					mainQuestItems.Add(item);
					SetMarker("player_got_" + item);
					// Because of the else, if quest_item_2 is the fourth item collected, only its
					// own markers are set.
					if (item == "quest_item_2")
					{
						IsStormy = true;
						SetMarker("ghost_taunt");
						SetMarker("ghost_taunt_1");
						SetMarker("mayor_at_lighthouse_halfway");
					}
					else if (HasAllQuestItems)
					{
						IsStormy = true;
						SetMarker("ghost_taunt");
						SetMarker("ghost_taunt_2");
					}
				}
			}
			else if (ItemDB.IsSideQuestItem(item) || ItemDB.IsUserItem(item))
			{
				SetMarker("player_got_" + item);
				// Goes into the first empty cell; with all eight full the loop ends without
				// storing it, though the marker is already set.
				for (int i = 0; i < InventorySize; i++)
				{
					if (string.IsNullOrEmpty(inventory[i]))
					{
						inventory[i] = item;
						break;
					}
				}
			}
			else
				return;
			// Items of no known category returned above without being presented or saved.
			if (presentItem)
				PresentItem(item);
			ReportCompletionistAchievement();
			GameStateManager.SaveCurrentState();
		}

		private static void PresentItem(string item)
		{
			// Does nothing when no ScriptLayer is active.
			ScriptLayer scriptLayer = LayerManager.FindLayerByType<ScriptLayer>();
			scriptLayer?.PresentItem(item);
		}

		public void RemoveItem(string item)
		{
			// With more than one food item, only the count drops, through the setter, and the slot
			// stays. At one, control falls through and clears the slot.
			if (item == "apple" && apples > 1)
			{
				Apples--;
				return;
			}
			if (item == "bread" && breads > 1)
			{
				Breads--;
				return;
			}

			// Clears slot A or slot B, not both, then also removes the item from the quest set or
			// the first matching inventory cell.
			if (itemA == item)
				itemA = null;
			else if (itemB == item)
				itemB = null;
			if (mainQuestItems.Remove(item))
				return;
			for (int i = 0; i < InventorySize; i++)
				if (inventory[i] == item)
				{
					inventory[i] = null;
					return;
				}
		}

		public void EquipItemA(string name)
		{
			// The first matching cell is swapped into the slot. A null name matches the first
			// empty cell, which moves the equipped item back into the inventory.
			for (int i = 0; i < inventory.Length; i++)
				if (inventory[i] == name)
				{
					EquipItemA(i);
					return;
				}
		}

		public void EquipItemB(string name)
		{
			for (int i = 0; i < inventory.Length; i++)
				if (inventory[i] == name)
				{
					EquipItemB(i);
					return;
				}
		}

		public void EquipItemA(int inventoryItemIndex)
		{
			// The equipped item and the inventory item trade places, so neither is dropped.
			Swap(ref itemA, ref inventory[inventoryItemIndex]);
		}

		public void EquipItemB(int inventoryItemIndex)
		{
			Swap(ref itemB, ref inventory[inventoryItemIndex]);
		}

		public MapGameState GetMapState(string map)
		{
			// Creates and stores an entry on lookup, so maps that are only queried are written to
			// the save too.
			if (!mapState.TryGetValue(map, out MapGameState result))
			{
				result = new MapGameState();
				mapState[map] = result;
			}
			return result;
		}

		private DungeonGameState GetDungeonState(string map)
		{
			MapData data = MapDatabase.GetMap(map);
			// Returns null for non-dungeon maps, which is what IsInDungeon relies on.
			if (!data.IsDungeon)
				return null;
			if (!dungeonState.TryGetValue(data.DungeonId, out DungeonGameState result))
			{
				result = new DungeonGameState();
				result.GameState = this;
				dungeonState[data.DungeonId] = result;
			}
			return result;
		}

		public bool CheckMarker(string name)
		{
			return markers.Contains(name);
		}

		public void SetMarker(string name)
		{
			// Adding an existing marker is a no-op, but completion is still checked.
			markers.Add(name);
			ReportCompletionistAchievement();
		}

		public void ClearMarker(string name)
		{
			markers.Remove(name);
		}

		public bool CheckVisitedScriptNode(string name)
		{
			return visitedScriptNodes.Contains(name);
		}

		public void SetVisitedScriptNode(string name)
		{
			visitedScriptNodes.Add(name);
		}

		public void UnsetMarker(string name)
		{
			// Same effect as ClearMarker.
			markers.Remove(name);
		}

		public bool IsItemEquipped(string item)
		{
			return ItemA == item || ItemB == item;
		}

		private void Swap(ref string a, ref string b)
		{
			string o = a;
			a = b;
			b = o;
		}

		public bool HasAllQuestItems => mainQuestItems.Count == 4;
		/// <summary>
		/// Set by the heart pickup for the increase sequence; neither field is written by Write.
		/// </summary>
		public int HealthIncreaseDisplay;
		public bool HealthIncreasing;
	}

	public static class GameStateManager
	{
		public const int SaveDataCount = 3;

		/// <summary>
		/// Three slots, each stored as "player{n}.save" in the save directory.
		/// </summary>
		private static readonly GameState[] states = new GameState[SaveDataCount];
		private static bool initialized;
		/// <summary>
		/// -1 means no slot is chosen; CurrentState throws until SetCurrentState or ResetState
		/// picks one.
		/// </summary>
		private static int currentState = -1;

		public static GameState CurrentState { get { return states[currentState]; } }

		public static void Delete(int selectedPlayer)
		{
			string path = Path.Combine(Constants.SaveDirectory, GetSaveFilePath(selectedPlayer));
			if (File.Exists(path))
			{
				try
				{
					File.Delete(path);
				}
				catch (Exception e)
				{
					ShipwreckGame.Instance.Logger.Error("Error deleting game save: {0}", e);
				}
			}
			// The slot is cleared even when deleting the file failed; the error is only logged.
			states[selectedPlayer] = null;
		}

		public static GameState GetState(int player)
		{
			return states[player];
		}

		public static void Init()
		{
			// Loads all slots only once; Reload can be called directly to read the files again.
			if (initialized)
				return;
			Reload();
			initialized = true;
		}

		public static GameState NewState()
		{
			states[currentState] = new GameState();
			return states[currentState];
		}

		public static void Reload()
		{
			// Slots without a save file become null.
			for (int i = 0; i < SaveDataCount; i++)
				states[i] = ReadState(i);
		}

		public static GameState ResetState()
		{
			// Falls back to slot 0 when none was chosen, then replaces that slot with a fresh
			// state.
			if (currentState < 0)
				currentState = 0;
			return NewState();
		}

		public static void SaveCurrentState()
		{
			// Silently does nothing before a slot is chosen or while the slot is empty.
			if (currentState < 0)
				return;
			if (states[currentState] == null)
				return;
			Directory.CreateDirectory(Constants.SaveDirectory);
			// File.Create truncates, so each save rewrites the whole file.
			using (FileStream stream = File.Create(Path.Combine(Constants.SaveDirectory, GetSaveFilePath(currentState))))
			using (BinaryWriter writer = new BinaryWriter(stream))
				states[currentState].Write(writer);
		}

		public static void SetCurrentState(int state)
		{
			currentState = state;
			// Loads lazily; the slot stays null if no file exists.
			if (states[state] == null)
				states[state] = ReadState(state);
		}

		private static string GetSaveFilePath(int i)
		{
			return string.Format("player{0}.save", i);
		}

		private static GameState ReadState(int index)
		{
			string path = Path.Combine(Constants.SaveDirectory, GetSaveFilePath(index));
			if (File.Exists(path))
				using (FileStream stream = File.OpenRead(path))
					return ReadState(stream);
			else
				return null;
		}

		private static GameState ReadState(Stream stream)
		{
			using (BinaryReader reader = new BinaryReader(stream))
			{
				GameState state = new GameState();
				state.Read(reader);
				// A save written at zero health resumes with 6, the lowest maximum health.
				if (state.Health == 0)
					state.Health = 6;
				return state;
			}
		}
	}

	/// <summary>
	/// Written and read as three fields in this order: sword gallery first, then bow gallery, near
	/// the end of a GameState save.
	/// </summary>
	public class HunterGalleryState
	{
		public bool LastComplete;
		public int LastTime;
		public int BestTime;

		public void Write(BinaryWriter writer)
		{
			writer.Write(LastComplete);
			writer.Write(LastTime);
			writer.Write(BestTime);
		}

		public void Read(BinaryReader reader)
		{
			LastComplete = reader.ReadBoolean();
			LastTime = reader.ReadInt32();
			BestTime = reader.ReadInt32();
		}
	}
}
