using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Shipwreck.Entities;
using Shipwreck.Layers;
using Shipwreck.Maps;
using Xunit;

namespace Shipwreck.Tests
{
	/// <summary>
	/// The six dungeons as they are played: floors loaded through GameLayer, the player moved by
	/// keys, results read from the game state, the world and the layers.
	/// </summary>
	public class DungeonTests
	{
		private static readonly string[] Dungeons = { "seasidecave", "ancienthollow", "crystalmine", "veiledcaverns", "forgottensands", "hauntedlighthouse" };

		private static Entity Find(string id) => GameLayer.Instance.World.FindEntity(id);

		/// <summary>
		/// Deals the boss, or the part of it given, a blow through the damage message the game's
		/// weapons send, then runs frames until its defeat scene has taken it out of the world.
		/// </summary>
		private static void Defeat(string boss, object weapon = null, Entity part = null)
		{
			(part ?? Find(boss)).OnMessageReceived(TestGame.Player, Messages.Damage, new DamageData { DamageAmount = 20, Weapon = weapon });
			for (var i = 0; i < 600 && Find(boss) != null; i++)
				TestGame.Frames(1);
			TestGame.Frames(5);
		}

		private static void RunUntilMap(string map)
		{
			for (var i = 0; i < 1200 && GameLayer.Instance.Map.Name != map; i++)
				TestGame.Frames(1);
			TestGame.Settle();
		}

		/// <summary>
		/// Faces up against the wall above and pulls the lever there.
		/// </summary>
		private static void Pull()
		{
			TestGame.Press(Keys.Up);
			TestGame.Press(Keys.Z);
		}

		/// <summary>
		/// Takes out foes that wander at random, so every run is the same.
		/// </summary>
		private static void TakeOut(params string[] ids)
		{
			foreach (var id in ids)
				GameLayer.Instance.World.Remove(Find(id));
		}

		private static void GoX(int x)
		{
			var d = x - (int)TestGame.Player.Position.X;
			TestGame.Hold(System.Math.Abs(d), d < 0 ? Keys.Left : Keys.Right);
		}

		private static void GoY(int y)
		{
			var d = y - (int)TestGame.Player.Position.Y;
			TestGame.Hold(System.Math.Abs(d), d < 0 ? Keys.Up : Keys.Down);
		}

		[Fact]
		public void EveryFloorLoadsAndEveryWayOutLeadsToAMarkerThatExists()
		{
			TestGame.Start();
			foreach (var name in Dungeons.SelectMany(d => MapDatabase.GetDungeon(d).Maps))
			{
				var game = TestGame.Play(name, "", "introduction_played");
				TestGame.Frames(30);
				Assert.Equal(name, game.Map.Name);

				foreach (var obj in game.Map.Layers.OfType<ObjectLayerData>().SelectMany(l => l.Objects).Where(o => o.Properties.ContainsKey("targetMarker")))
				{
					var target = MapDatabase.GetMap(obj.Properties["targetMap"]);
					Assert.Contains(target.Markers, m => m.Id == obj.Properties["targetMarker"]);
				}
			}
		}

		[Fact]
		public void ALockedDoorOpensOnlyWithASmallKeyAndUsesItUp()
		{
			// The mine's lamp room: the stairs in the north-west, the key to the south, the door east.
			var game = TestGame.Play("crystalmine_b2", "stairs_up_arrival", "introduction_played");
			TestGame.Hold(24, Keys.Down);
			TestGame.Hold(130, Keys.Right);
			Assert.NotNull(Find("mine_door"));
			Assert.Equal(0f, game.Camera.Position.X);

			TestGame.Hold(115, Keys.Left);
			TestGame.Hold(40, Keys.Down);
			Assert.Equal(1, TestGame.State.DungeonState.SmallKeys);

			TestGame.Hold(40, Keys.Up);
			TestGame.Hold(140, Keys.Right);
			TestGame.Frames(40);
			Assert.Equal(0, TestGame.State.DungeonState.SmallKeys);
			Assert.True(TestGame.State.MapState.IsEntityRemoved("mine_door"));
			Assert.Equal(176f, game.Camera.Position.X);
		}

		[Fact]
		public void TheDungeonMapShowsEveryRoomAndTheFloorsBelowOnTheHud()
		{
			// The lighthouse's stair tower, with the map chest in its north-west corner.
			TestGame.Play("hauntedlighthouse_1", "stairs_up_arrival", "introduction_played");
			var hud = LayerManager.FindLayerByType<HudLayer>();
			// The rooms the map panel drew in the last frame.
			var shown = (List<RoomData>)typeof(HudLayer).GetField("roomsToDraw", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hud);

			// Without the map only the rooms walked through are drawn, and unvisited floors stay shut.
			TestGame.Press(Keys.Enter);
			TestGame.Frames(30);
			Assert.Equal(HUDState.Open, hud.State);
			Assert.Equal(new[] { "lh_stair_tower" }, shown.Select(r => r.Id));
			TestGame.Press(Keys.Down);
			TestGame.Frames(2);
			Assert.Equal(new[] { "lh_stair_tower" }, shown.Select(r => r.Id));
			TestGame.Press(Keys.Enter);
			TestGame.Frames(30);

			TestGame.Hold(96, Keys.Left);
			TestGame.Hold(15, Keys.Up);
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			Assert.True(TestGame.State.DungeonState.HasMap);

			TestGame.Press(Keys.Enter);
			TestGame.Frames(30);
			Assert.Equal(new[] { "lh_hall", "lh_stair_tower" }, shown.Select(r => r.Id));
			TestGame.Press(Keys.Down);
			TestGame.Frames(2);
			Assert.Equal(new[] { "lh_cellar", "lh_channel" }, shown.Select(r => r.Id));
		}

		[Fact]
		public void TheCellarLeversOpenTheWayOnlyInTheKeepersOrder()
		{
			// Levers hang on the north wall at columns 2, 4, 6 and 8; the sign asks for 2, 4, 1, 3.
			var game = TestGame.Play("hauntedlighthouse_b1", "stairs_up_arrival", "introduction_played");
			TestGame.Hold(100, Keys.Up);
			TestGame.Hold(8, Keys.Left);
			Pull();
			Assert.False(((Switch)Find("@Sw")).SwitchedDown);

			TestGame.Hold(32, Keys.Right);
			Pull();
			TestGame.Hold(64, Keys.Right);
			Pull();
			TestGame.Hold(96, Keys.Left);
			Pull();
			Assert.False(((TriggeredDoor)Find("@6f")).IsOpen);
			TestGame.Hold(64, Keys.Right);
			Pull();
			TestGame.Frames(2);
			Assert.True(((TriggeredDoor)Find("@6f")).IsOpen);
			Assert.True(TestGame.State.MapState.IsEntityRemoved("@wK"));

			// Through the door, over the raised bridge and into the closet with the key.
			TestGame.Hold(51, Keys.Down);
			TestGame.Hold(280, Keys.Right);
			Assert.Equal(176f, game.Camera.Position.X);
			TestGame.Hold(19, Keys.Left);
			TestGame.Hold(40, Keys.Up);
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			Assert.Equal(1, TestGame.State.DungeonState.SmallKeys);
		}

		[Fact]
		public void TheBirdFallsAndItsSealTakesThePlayerBackToTheHollowsDoor()
		{
			// The landing, with the key from the root chamber below in hand; the nest lies west.
			TestGame.Play("ancienthollow_2", "stairs_down_arrival", "introduction_played");
			TestGame.State.DungeonState.SmallKeys = 1;
			TestGame.Hold(8, Keys.Up);
			TestGame.Hold(110, Keys.Left);
			TestGame.Frames(40);
			Assert.Null(Find("quest_item_1"));

			Defeat("boss_bird");
			Assert.True(TestGame.State.MapState.IsEntityRemoved("boss_bird"));
			Assert.NotNull(Find("quest_item_1"));

			TestGame.Hold(80, Keys.Left);
			TestGame.Hold(16, Keys.Down);
			RunUntilMap("overworld");
			Assert.True(TestGame.State.HasItem("quest_item_1"));
			Assert.Equal("ancienthollow_exit", TestGame.State.MapEntrance);
		}

		[Fact]
		public void TheRockManWakesWhenHisHallIsEnteredAndFallsOnlyToThePickaxe()
		{
			var state = TestGame.NewGame("introduction_played");
			state.AddItem("sword", false);
			state.AddItem("pickaxe", false);
			state.EquipItemA("sword");
			state.EquipItemB("pickaxe");
			var game = TestGame.Enter("crystalmine_b3", "");
			TestGame.Hold(24, Keys.Down);
			TestGame.Hold(150, Keys.Left);
			TestGame.Frames(40);
			Assert.Equal("boss_room", game.Map.GetRoom(TestGame.Player.Position.ToPoint()).Id);

			var rockMan = Find("boss_rock_man");
			rockMan.OnMessageReceived(TestGame.Player, Messages.Damage, new DamageData { DamageAmount = 20, Weapon = TestGame.Player.ItemA });
			TestGame.Frames(5);
			Assert.Same(rockMan, Find("boss_rock_man"));

			Defeat("boss_rock_man", TestGame.Player.ItemB);
			Assert.True(TestGame.State.MapState.IsEntityRemoved("boss_rock_man"));
			Assert.NotNull(Find("quest_item_2"));
		}

		[Fact]
		public void TheGhostsDefeatEndsTheStormOutsideTheLighthouse()
		{
			TestGame.Play("hauntedlighthouse_2", "", "introduction_played", "mayor_at_lighthouse");
			TestGame.Hold(24, Keys.Down);
			TestGame.Hold(150, Keys.Left);
			TestGame.Frames(40);
			Assert.True(ScriptLayer.Instance.IsRunning);
			TestGame.ReadOn();

			// The ghost stays in the world through its defeat scene, which ends outside.
			Find("boss_ghost").OnMessageReceived(TestGame.Player, Messages.Damage, new DamageData { DamageAmount = 20 });
			TestGame.ReadOn();
			RunUntilMap("overworld");
			Assert.Equal("hauntedlighthouse_exit", TestGame.State.MapEntrance);
			Assert.True(TestGame.State.CheckMarker("defeated_ghost"));
			Assert.False(TestGame.State.IsStormy);
		}

		[Fact]
		public void TheCavesBlockOpensTheGateAndItsLeverLowersTheSpikesBeforeTheKey()
		{
			// The tide pool's block at 15,12 goes three tiles east and one north, onto the button.
			TestGame.Play("seasidecave", "", "introduction_played");
			TakeOut("cave_crab_1", "cave_crab_2", "cave_bat");
			TestGame.Hold(40, Keys.Up);
			TestGame.Hold(120, Keys.Right);
			TestGame.Frames(40);
			TestGame.Hold(40, Keys.Right);
			TestGame.Hold(16, Keys.Up);
			TestGame.Hold(100, Keys.Right);
			TestGame.Hold(16, Keys.Down);
			TestGame.Hold(12, Keys.Right);
			Assert.False(((TriggeredDoor)Find("cave_gate")).IsOpen);
			TestGame.Hold(40, Keys.Up);
			Assert.True(((TriggeredDoor)Find("cave_gate")).IsOpen);

			// North through the gate to the lever at 14,0; the spikes at 19,3 guard the key.
			TestGame.Hold(32, Keys.Left);
			TestGame.Hold(100, Keys.Up);
			TestGame.Frames(40);
			TestGame.Hold(32, Keys.Left);
			TestGame.Hold(100, Keys.Up);
			Assert.False(((Spikes)Find("cave_spikes")).Hidden);
			Pull();
			TestGame.Frames(30);
			Assert.True(((Spikes)Find("cave_spikes")).Hidden);
			TestGame.Hold(51, Keys.Down);
			TestGame.Hold(80, Keys.Right);
			TestGame.Hold(40, Keys.Up);
			TestGame.Hold(20, Keys.Right);
			TestGame.ReadOn();
			Assert.Equal(1, TestGame.State.DungeonState.SmallKeys);
			Assert.Equal(6, TestGame.State.Health);
		}

		[Fact]
		public void TheCrabsFallLeavesABigHeartWorthAnotherHeartOfHealth()
		{
			// The lair's south gate, shut until the crab falls, is left open to come straight in.
			TestGame.NewGame("introduction_played").GetMapState("seasidecave").SetEntityState("cave_lair_gate", true);
			TestGame.Enter("seasidecave", "");
			TakeOut("cave_crab_1", "cave_crab_2");
			TestGame.Hold(125, Keys.Up);
			TestGame.Frames(40);
			Assert.Null(Find("cave_heart"));

			// The heart's chest at 5,5 opens from below.
			Defeat("boss_crab");
			TestGame.Hold(40, Keys.Up);
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			Assert.Equal(8, TestGame.State.HealthMax);
			Assert.Equal(8, TestGame.State.Health);
		}

		[Fact]
		public void OnlyThePickaxeBreaksTheMinesRockAndItsSwitchClearsAndRegrowsTheCrystal()
		{
			var state = TestGame.NewGame("introduction_played");
			state.AddItem("sword", false);
			state.AddItem("pickaxe", false);
			state.EquipItemA("sword");
			state.EquipItemB("pickaxe");
			// With four apples in the bag the rock drops none, whose notice would stop the walk.
			state.Apples = 4;
			var game = TestGame.Enter("crystalmine_1", "entrance");
			TakeOut("mine_shooter_1", "mine_bat_1");
			// The cracked rock at 19,3 blocks the stairs down; the sword leaves it whole.
			GoY(72);
			TestGame.Hold(120, Keys.Right);
			TestGame.Frames(40);
			GoX(312);
			TestGame.Hold(10, Keys.Up);
			TestGame.Press(Keys.Z);
			TestGame.Frames(30);
			Assert.NotNull(Find("mine_rock"));
			TestGame.Press(Keys.X);
			TestGame.Frames(30);
			Assert.Null(Find("mine_rock"));
			TestGame.Hold(50, Keys.Up);
			RunUntilMap("crystalmine_b1");

			// The impact switch at 16,6 is struck from above; the crystal at 12,4 shuts the way west.
			TakeOut("mine_shooter_2", "mine_bat_2");
			var crystal = game.TileLayers["Crystal"];
			void Strike()
			{
				GoX(264);
				GoY(88);
				TestGame.Press(Keys.Z);
				TestGame.Frames(30);
			}

			Strike();
			Assert.False(crystal.GetTile(12, 4).Visible);
			Strike();
			Assert.True(crystal.GetTile(12, 4).Visible);
			GoY(72);
			TestGame.Hold(150, Keys.Left);
			Assert.Equal(176f, game.Camera.Position.X);
			Strike();
			GoY(72);
			TestGame.Hold(150, Keys.Left);
			TestGame.Frames(40);
			Assert.Equal(0f, game.Camera.Position.X);
		}

		[Fact]
		public void TheMinesTripWireFiresTheArrowTrapAboveIt()
		{
			// The wire runs down column 17 from under the trap at 17,1, which shoots down it.
			var game = TestGame.Play("crystalmine_b2", "shaft_top", "introduction_played");
			TakeOut("mine_shooter_3");
			TestGame.Hold(8, Keys.Left);
			Assert.NotNull(Find("mine_wire"));
			TestGame.Hold(16, Keys.Left);
			TestGame.Frames(20);
			Assert.Null(Find("mine_wire"));
			Assert.False(game.TileLayers["Wires"].GetTile(17, 4).Visible);
			Assert.Equal(5, TestGame.State.Health);
		}

		[Fact]
		public void AnArrowInTheTargetOpensTheWayToTheHiddenPathThatRisesUnderThePlayer()
		{
			var state = TestGame.NewGame("introduction_played");
			state.AddItem("bow", false);
			state.EquipItemB("bow");
			state.Arrows = 10;
			var game = TestGame.Enter("veiledcaverns_1", "entrance");
			TakeOut("veil_swamp_1", "veil_swamp_2");
			// North into the target hall, to the water's edge under the target at 5,1.
			TestGame.Hold(240, Keys.Up);
			TestGame.Frames(40);
			TestGame.Press(Keys.X);
			TestGame.Frames(60);
			Assert.True(((TriggeredDoor)Find("veil_gate")).IsOpen);

			// East through the gate to the chasm, whose path runs 13..15,4, 15,3 and 15..18,2.
			TestGame.Hold(120, Keys.Right);
			TestGame.Frames(40);
			Assert.Equal(176f, game.Camera.Position.X);
			GoX(248);
			bool Risen(int x, int y) => game.World.Entities.OfType<Pillar>().Single(p => p.bounds.Location == new Point(x * 16, y * 16)).shown;
			Assert.True(Risen(15, 4));
			Assert.False(Risen(18, 2));
			Assert.False(game.TileLayers["HiddenPath"].GetTile(15, 4).Visible);

			// A room five and a half tiles wide over the same chasm leaves out the half column 18.
			game.World.Add(new HiddenPathRoom("veil_path_part", new Rectangle(208, 16, 88, 112)));
			TestGame.Frames(1);
			Assert.Single(game.World.Entities.OfType<Pillar>(), p => p.bounds.X == 288);
			GoY(40);
			GoX(312);
			TestGame.Hold(30, Keys.Right);
			RunUntilMap("veiledcaverns_b1");
			Assert.Equal(6, TestGame.State.Health);
		}

		[Fact]
		public void TheSinkingFloorHoldsUnderThePlayerOnTheWayToTheSwampMonstersSeal()
		{
			// The pit's five strips, columns 13 to 17, lie between the stairs and the lair.
			var game = TestGame.Play("veiledcaverns_b1", "stairs_up_arrival", "introduction_played");
			TakeOut("veil_jelly_2");
			GoY(72);
			GoX(248);
			var floor = game.TileLayers["Base"];
			Assert.False(Find("veil_gap_3").IsActive);
			Assert.True(floor.GetTile(15, 4).Visible);
			Assert.True(Find("veil_gap_1").IsActive);
			Assert.False(floor.GetTile(13, 4).Visible);
			TestGame.Hold(100, Keys.Left);
			TestGame.Frames(40);
			Assert.Equal(0f, game.Camera.Position.X);
			Assert.Equal(6, TestGame.State.Health);

			Assert.Null(Find("quest_item_3"));
			Defeat("boss_swamp");
			Assert.NotNull(Find("quest_item_3"));
		}

		[Fact]
		public void TheArenasFoesComeBackUntilItIsClearedWhichOpensItsGate()
		{
			TestGame.Play("forgottensands_1", "", "introduction_played");
			void ToArena()
			{
				TakeOut("sands_devil_1", "sands_devil_2");
				TestGame.Hold(40, Keys.Up);
				TestGame.Hold(120, Keys.Right);
				TestGame.Frames(40);
			}

			void Kill(string id) => Find(id).OnMessageReceived(TestGame.Player, Messages.Damage, new DamageData { DamageAmount = 20 });

			ToArena();
			Kill("sands_snake_1");
			TestGame.Frames(5);
			Assert.Null(Find("sands_snake_1"));

			// Out to the shore and back in: the snake is there again.
			TestGame.Hold(150, Keys.Left);
			TestGame.Frames(40);
			GoX(88);
			TestGame.Hold(80, Keys.Down);
			RunUntilMap("overworld");
			TestGame.Hold(30, Keys.Up);
			RunUntilMap("forgottensands_1");
			ToArena();
			Assert.NotNull(Find("sands_snake_1"));

			Kill("sands_snake_1");
			Kill("sands_snake_2");
			TestGame.Frames(5);
			Assert.False(((TriggeredDoor)Find("sands_gate")).IsOpen);
			Kill("sands_shooter");
			TestGame.Frames(5);
			Assert.True(((TriggeredDoor)Find("sands_gate")).IsOpen);
			Assert.True(TestGame.State.MapState.IsEntityRemoved("sands_reset"));
		}

		[Fact]
		public void ABlowOnTheGreatSnakesTailFellsItAndLeavesTheFourthSeal()
		{
			var game = TestGame.Play("forgottensands_2", "", "introduction_played");
			TakeOut("sands_devil_4");
			GoY(72);
			TestGame.Hold(150, Keys.Left);
			TestGame.Frames(40);
			Assert.Null(Find("quest_item_4"));

			Defeat("boss_snake", part: game.World.Entities.Last(e => e.GetType().Name == "BodySegment"));
			Assert.True(TestGame.State.MapState.IsEntityRemoved("boss_snake"));
			Assert.DoesNotContain(game.World.Entities, e => e.GetType().Name == "BodySegment");
			Assert.NotNull(Find("quest_item_4"));
		}
	}
}
