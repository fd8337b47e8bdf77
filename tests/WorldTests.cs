using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Shipwreck.Content;
using Shipwreck.Entities;
using Shipwreck.Layers;
using Xunit;

namespace Shipwreck.Tests
{
	/// <summary>
	/// The world above ground as it is played: maps loaded through GameLayer, the player moved by
	/// keys (Z is A, X is B), results read from the game state and the world. Coordinates in the
	/// comments are tiles of the map sources in content/maps.
	/// </summary>
	public class WorldTests
	{
		/// <summary>
		/// Dropped coins land at random: each is either picked up already or still lies in the world.
		/// </summary>
		private static int CoinsPickedUpOrLying()
		{
			var lying = new List<Entity>();
			GameLayer.Instance.World.FindEntities(typeof(Coin), lying);
			return TestGame.State.Coins + lying.Count;
		}

		private static void Arm(string item)
		{
			TestGame.State.AddItem(item, false);
			TestGame.State.EquipItemA(item);
		}

		[Fact]
		public void ANewGameWakesOnTheBeach()
		{
			var game = TestGame.Play("beach", "game_start");
			Assert.True(ScriptLayer.Instance.IsRunning);
			Assert.False(LayerManager.FindLayerByType<HudLayer>().Active);

			TestGame.ReadOn();
			Assert.True(TestGame.State.CheckMarker("introduction_played"));
			Assert.True(LayerManager.FindLayerByType<HudLayer>().Active);
			Assert.Equal("beach", game.Map.Name);
			Assert.True(game.StormLayer.Active);
		}

		[Fact]
		public void AScriptStartsWhereItsConditionsHoldAndItsEndMayStartAnother()
		{
			TestGame.Play("beach", "game_start", "introduction_played", "probe_ready");
			// No apples held: "not HasItems apple 1" holds, and so does the marker after it.
			var choose = new ScriptData { ScriptName = "probe" };
			choose.Nodes["none"] = new ScriptNode
			{
				ID = "none", Start = true, Markers = { "probe_no_apples" },
				Conditions =
				{
					new ScriptNodeCondition { Type = ScriptNodeConditionType.HasItems, Argument = "apple", Count = 1, Negate = true },
					new ScriptNodeCondition { Type = ScriptNodeConditionType.CheckMarker, Argument = "probe_ready" }
				}
			};
			choose.Nodes["other"] = new ScriptNode { ID = "other", Start = true, Markers = { "probe_other" } };
			var next = new ScriptData { ScriptName = "probe_next" };
			next.Nodes["first"] = new ScriptNode { ID = "first", Start = true, Goto = { "second" } };
			next.Nodes["second"] = new ScriptNode { ID = "second", Markers = { "probe_chained" } };

			ScriptLayer.Instance.RunScript(choose, () => ScriptLayer.Instance.RunScript(next));
			TestGame.Frames(10);
			Assert.True(TestGame.State.CheckMarker("probe_no_apples"));
			Assert.False(TestGame.State.CheckMarker("probe_other"));
			Assert.True(TestGame.State.CheckMarker("probe_chained"));
			Assert.False(ScriptLayer.Instance.IsRunning);
		}

		[Fact]
		public void WalkingNorthFromTheBeachMeetsTheTownAndItsSquare()
		{
			var game = TestGame.Play("beach", "game_start", "introduction_played");
			TestGame.Hold(90, Keys.Up);
			TestGame.Settle();
			Assert.Equal("overworld", game.Map.Name);
			Assert.Equal("beach_road", TestGame.State.MapEntrance);

			// A villager comes out to greet the newcomer (PlayerEnteredTown), then goes home.
			TestGame.Hold(10, Keys.Up);
			Assert.True(ScriptLayer.Instance.IsRunning);
			TestGame.ReadOn();
			Assert.Null(game.World.FindEntity("npc_01"));

			// Up the road and over the screen's edge into the square.
			var screen = game.Camera.Position;
			TestGame.Hold(150, Keys.Up);
			TestGame.Frames(40);
			Assert.Equal(screen.Y - 144, game.Camera.Position.Y);
		}

		[Fact]
		public void SignsAndThingsAreReadFacingThem()
		{
			TestGame.Play("beach", "game_start", "introduction_played");
			// The sign at 7,1 is read from below.
			TestGame.Hold(16, Keys.Up);
			TestGame.Hold(32, Keys.Right);
			TestGame.Hold(20, Keys.Up);
			TestGame.Press(Keys.Z);
			Assert.True(ScriptLayer.Instance.IsDisplayingText);
			TestGame.ReadOn();
			Assert.False(ScriptLayer.Instance.IsRunning);

			// The barrel on the wreck at 3,5 is looked at from the right.
			TestGame.Hold(40, Keys.Down);
			TestGame.Hold(60, Keys.Left);
			TestGame.Press(Keys.Z);
			Assert.True(ScriptLayer.Instance.IsDisplayingText);
			TestGame.ReadOn();
		}

		[Fact]
		public void TheFishermanGivesASwordOnlyWhenItIsTaken()
		{
			TestGame.Play("beach", "game_start", "introduction_played");
			TestGame.Hold(16, Keys.Up);
			TestGame.Hold(40, Keys.Right);
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			TestGame.Choose(1);
			Assert.False(TestGame.State.HasItem("sword"));

			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			TestGame.Choose(0);
			Assert.True(TestGame.State.HasItem("sword"));
			Assert.True(TestGame.State.CheckMarker("fisherman_gave_sword"));
		}

		[Fact]
		public void TheChestThrowsCoinsBreadLiesOnTheBeachAndBushesAreCut()
		{
			var game = TestGame.Play("beach", "game_start", "introduction_played");
			Arm("sword");
			// The crabs wander at random; they are taken out so every run is the same.
			game.World.Remove(game.World.FindEntity("beach_crab_1"));
			game.World.Remove(game.World.FindEntity("beach_crab_2"));
			// The chest at 1,2 opens from below and throws its coins.
			TestGame.Hold(16, Keys.Up);
			TestGame.Hold(80, Keys.Left);
			TestGame.Hold(4, Keys.Up);
			TestGame.Press(Keys.Z);
			TestGame.Frames(120);
			TestGame.ReadOn();
			Assert.True(TestGame.State.MapState.IsChestOpened("@1w"));
			Assert.Equal(5, CoinsPickedUpOrLying());
			var achievements = (HashSet<string>)typeof(Steamworks.SteamClient).GetField("Achievements", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Assert.Contains("ACHIEVEMENT_CHEST", achievements);

			// Over the edge to the beach's east screen, where the bread at 11,3 is picked up by
			// walking onto it.
			TestGame.Hold(56 - (int)TestGame.Player.Position.Y, Keys.Down);
			TestGame.Hold(160, Keys.Right);
			TestGame.Frames(40);
			TestGame.ReadOn();
			Assert.Equal(1, TestGame.State.Breads);

			// The bush at 13,4 stops the player until the sword cuts it.
			TestGame.Hold(72 - (int)TestGame.Player.Position.Y, Keys.Down);
			TestGame.Hold(30, Keys.Right);
			Assert.InRange(TestGame.Player.Position.X, 190, 204);
			TestGame.Press(Keys.Z);
			TestGame.Frames(20);
			Assert.Null(game.World.FindEntity("beach_bush_1"));
			// Whatever the bush dropped, its notice is read and the swing ends.
			TestGame.ReadOn();
			TestGame.Frames(20);
		}

		[Fact]
		public void TheVillagerMovesTheCrateFromTheChestAndPotsBreak()
		{
			var game = TestGame.Play("town_house_6", "entrance", "introduction_played");
			Arm("sword");
			// The villager stands at 6,3.
			TestGame.Hold(16, Keys.Right);
			TestGame.Hold(40, Keys.Up);
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			TestGame.Choose(0);
			TestGame.Frames(5);
			Assert.Null(game.World.FindEntity("house6_crate"));
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			Assert.True(TestGame.State.CheckVisitedScriptNode("villager_crate"));

			// The chest at 1,1 holds two apples.
			TestGame.Hold(80, Keys.Left);
			TestGame.Hold(40, Keys.Up);
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			Assert.Equal(2, TestGame.State.Apples);

			// The pot at 9,1 breaks under the sword and drops two coins.
			TestGame.Hold(20, Keys.Right);
			TestGame.Hold(20, Keys.Up);
			TestGame.Hold(120, Keys.Right);
			TestGame.Press(Keys.Z);
			TestGame.Frames(30);
			Assert.Null(game.World.FindEntity("house6_pot_1"));
			TestGame.Hold(20, Keys.Right);
			Assert.Equal(2, CoinsPickedUpOrLying());

			// Out of the door at 5,8, back in front of the house.
			TestGame.Hold(40, Keys.Left);
			TestGame.Hold(120, Keys.Down);
			TestGame.Hold(27, Keys.Left);
			TestGame.Hold(30, Keys.Down);
			TestGame.Settle();
			Assert.Equal("overworld", game.Map.Name);
			Assert.Equal("town_house_6_exit", TestGame.State.MapEntrance);
		}

		[Fact]
		public void TheStoreSellsForCoinsAndWhileThereIsRoom()
		{
			// The shop's door at 19,20 stays open in the storm.
			var game = TestGame.Play("overworld", "town_shop_exit", "introduction_played");
			TestGame.Hold(40, Keys.Up);
			TestGame.Settle();
			Assert.Equal("town_shop", game.Map.Name);
			TestGame.State.Coins = 10;
			// The apple (5 coins) lies on the counter at 3,3; the shopkeeper walks over.
			TestGame.Hold(32, Keys.Left);
			TestGame.Hold(60, Keys.Up);
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			TestGame.Choose(0);
			Assert.Equal(1, TestGame.State.Apples);
			Assert.Equal(5, TestGame.State.Coins);

			// The bread (12 coins) at 5,3 is too dear.
			TestGame.Hold(32, Keys.Right);
			TestGame.Hold(4, Keys.Up);
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			TestGame.Choose(0);
			Assert.Equal(0, TestGame.State.Breads);
			Assert.Equal(5, TestGame.State.Coins);

			// Nine apples fill the bag.
			TestGame.State.Apples = 9;
			TestGame.Hold(32, Keys.Left);
			TestGame.Hold(4, Keys.Up);
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			TestGame.Choose(0);
			Assert.Equal(9, TestGame.State.Apples);
			Assert.Equal(5, TestGame.State.Coins);

			// The notice on the counter at 1,3, then out of the door.
			TestGame.Hold(32, Keys.Left);
			TestGame.Press(Keys.Up);
			TestGame.Press(Keys.Z);
			Assert.True(ScriptLayer.Instance.IsDisplayingText);
			TestGame.ReadOn();
			TestGame.Hold(64, Keys.Right);
			TestGame.Hold(80, Keys.Down);
			TestGame.Settle();
			Assert.Equal("overworld", game.Map.Name);
			Assert.Equal("town_shop_exit", TestGame.State.MapEntrance);
		}

		[Fact]
		public void ACrabHurtsThePlayerAndTheSwordKillsIt()
		{
			var game = TestGame.Play("beach", "game_start", "introduction_played");
			Arm("sword");
			// Over to the east screen, where the crabs are; one is brought to the player.
			TestGame.Hold(90, Keys.Right);
			TestGame.Frames(30);
			game.World.Remove(game.World.FindEntity("beach_crab_2"));
			var crab = game.World.FindEntity("beach_crab_1");
			TestGame.Hold(1, Keys.Right);

			void Place(Vector2 offset)
			{
				var old = crab.Position;
				crab.Position = TestGame.Player.Position + offset;
				game.World.UpdateCollisionList(crab, old);
			}

			Place(new Vector2(8, 0));
			TestGame.Frames(5);
			Assert.True(TestGame.State.Health < 6);

			for (var i = 0; i < 10 && game.World.FindEntity("beach_crab_1") != null; i++)
			{
				TestGame.Frames(60);
				Place(new Vector2(16, 0));
				TestGame.Press(Keys.Z);
				TestGame.Frames(20);
			}
			Assert.Null(game.World.FindEntity("beach_crab_1"));
			// Whatever the crab dropped, its notice is read and the swing ends.
			TestGame.ReadOn();
			TestGame.Frames(20);
		}

		[Fact]
		public void TheArcheryTrialWonInTimeOpensTheHuntersPrize()
		{
			TestGame.NewGame("introduction_played").AddItem("bow", false);
			var game = TestGame.Enter("hunting_lodge_1", "entrance");
			// The hunter at 5,2 tops up the arrows and sends the player to the trial.
			TestGame.Hold(60, Keys.Up);
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			TestGame.Choose(0);
			TestGame.Settle();
			Assert.Equal("hunter_challenge_1", game.Map.Name);
			Assert.Equal(12, TestGame.State.Arrows);

			// Targets at 5,1, 2,1, 8,1 are shot from below, 1,4 and 9,4 from the side.
			TestGame.Press(Keys.X);
			TestGame.Frames(30);
			TestGame.Hold(48, Keys.Left);
			TestGame.Hold(1, Keys.Up);
			TestGame.Press(Keys.X);
			TestGame.Frames(30);
			TestGame.Hold(96, Keys.Right);
			TestGame.Hold(1, Keys.Up);
			TestGame.Press(Keys.X);
			TestGame.Frames(30);
			TestGame.Hold(32, Keys.Up);
			TestGame.Press(Keys.Left);
			TestGame.Press(Keys.X);
			TestGame.Frames(60);
			TestGame.Press(Keys.Right);
			TestGame.Press(Keys.X);
			TestGame.Frames(30);
			TestGame.Settle();

			Assert.Equal("hunting_lodge_1", game.Map.Name);
			TestGame.ReadOn();
			Assert.True(TestGame.State.CheckMarker("hunter_bow_victory"));
			Assert.True(TestGame.State.MapState.IsChestOpened("heartChest"));
			Assert.Equal(8, TestGame.State.HealthMax);
		}

		[Fact]
		public void TheSwordChallengeWonEarnsTheBow()
		{
			TestGame.NewGame("introduction_played");
			Arm("sword");
			var game = TestGame.Enter("hunting_lodge_1", "entrance");
			// The sword master waits at 16,2 in the lodge's right room.
			TestGame.Hold(100, Keys.Right);
			TestGame.Hold(80, Keys.Right);
			TestGame.Hold(60, Keys.Up);
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			TestGame.Choose(0);
			TestGame.Settle();
			Assert.Equal("hunter_challenge_2", game.Map.Name);

			// The crabs wander at random; they are taken out so every run is the same.
			game.World.Remove(game.World.FindEntity("challenge_crab_1"));
			game.World.Remove(game.World.FindEntity("challenge_crab_2"));
			// Dummies at 2,5 and 8,5, then 2,2 and 8,2.
			TestGame.Hold(16, Keys.Up);
			TestGame.Hold(40, Keys.Left);
			TestGame.Press(Keys.Z);
			TestGame.Frames(20);
			TestGame.Hold(48, Keys.Up);
			TestGame.Press(Keys.Left);
			TestGame.Press(Keys.Z);
			TestGame.Frames(20);
			TestGame.Hold(80, Keys.Right);
			TestGame.Press(Keys.Z);
			TestGame.Frames(20);
			TestGame.Hold(48, Keys.Down);
			TestGame.Press(Keys.Right);
			TestGame.Press(Keys.Z);
			TestGame.Frames(20);
			TestGame.Settle();

			Assert.Equal("hunting_lodge_1", game.Map.Name);
			TestGame.ReadOn();
			Assert.True(TestGame.State.HasItem("bow"));
		}

		[Fact]
		public void SleepingAtTheInnEndsTheStorm()
		{
			var game = TestGame.Play("town_inn_2", "stairs_down_arrival", "introduction_played");
			TestGame.State.Health = 2;
			// The innkeeper stands at 7,2.
			TestGame.Hold(80, Keys.Right);
			TestGame.Hold(60, Keys.Up);
			TestGame.Hold(10, Keys.Right);
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			TestGame.Choose(0);
			TestGame.Settle();
			Assert.Equal("bed_1", TestGame.State.MapEntrance);
			Assert.False(TestGame.State.IsStormy);
			Assert.Equal(TestGame.State.HealthMax, TestGame.State.Health);

			// The next morning the innkeeper has news (InnkeeperDayAfter), once.
			Assert.True(ScriptLayer.Instance.IsRunning);
			TestGame.ReadOn();
			Assert.True(TestGame.State.MapState.IsEntityRemoved("innkeeper_day_after"));

			// In fair weather a night costs 5 coins.
			TestGame.State.Coins = 3;
			TestGame.Hold(64, Keys.Right);
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			TestGame.Choose(0);
			Assert.Equal(3, TestGame.State.Coins);
			TestGame.State.Coins = 7;
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			TestGame.Choose(0);
			TestGame.Settle();
			TestGame.ReadOn();
			Assert.Equal(2, TestGame.State.Coins);
			Assert.Equal("bed_1", TestGame.State.MapEntrance);

			// Down the stairs at 1,7.
			TestGame.Hold(48, Keys.Down);
			TestGame.Hold(16, Keys.Left);
			TestGame.Hold(30, Keys.Down);
			TestGame.Settle();
			Assert.Equal("town_inn_1", game.Map.Name);
			Assert.False(game.StormLayer.Active);
		}

		[Fact]
		public void TheGhostTauntsOnTheOverworld()
		{
			TestGame.Play("overworld", "beach_road", "introduction_played", "ghost_taunt", "ghost_taunt_1");
			Assert.True(ScriptLayer.Instance.IsRunning);
			TestGame.ReadOn();
			Assert.False(TestGame.State.CheckMarker("ghost_taunt"));
			Assert.False(TestGame.State.CheckMarker("ghost_taunt_1"));
		}

		[Fact]
		public void TheGuardsKeepThePlayerInTownInTheStorm()
		{
			var game = TestGame.Play("overworld", "town_inn_exit", "introduction_played");
			// East: the road leaves the square at 21,13 (BlockPlayerEast).
			TestGame.Hold(8, Keys.Down);
			TestGame.Hold(120, Keys.Right);
			Assert.True(ScriptLayer.Instance.IsRunning);
			var x = TestGame.Player.Position.X;
			TestGame.ReadOn();
			Assert.Equal(x - 16, TestGame.Player.Position.X);
			Assert.NotNull(game.World.FindEntity("east_exit_region_trigger"));

			// West: the lane at 12,12 runs down to the gap (BlockPlayerWest).
			TestGame.Hold(120, Keys.Left);
			TestGame.Hold(30, Keys.Down);
			Assert.True(ScriptLayer.Instance.IsRunning);
			var y = TestGame.Player.Position.Y;
			TestGame.ReadOn();
			Assert.Equal(y - 16, TestGame.Player.Position.Y);
			Assert.Equal(0, game.Camera.Position.X - 176);
		}

		[Fact]
		public void TheMayorLetsThePlayerLeaveEastAfterTheStorm()
		{
			TestGame.NewGame("introduction_played").IsStormy = false;
			var game = TestGame.Enter("town_house_1", "entrance");
			// The mayor at 5,3 gives leave to go east and west.
			TestGame.Hold(40, Keys.Up);
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			Assert.True(TestGame.State.CheckMarker("mayor_permission_to_head_east"));

			TestGame.Hold(60, Keys.Down);
			TestGame.Settle();
			Assert.Equal("town_house_1_exit", TestGame.State.MapEntrance);
			TestGame.Hold(8, Keys.Down);
			TestGame.Hold(40, Keys.Right);
			TestGame.ReadOn();
			Assert.True(TestGame.State.MapState.IsEntityRemoved("east_exit_region_trigger"));
			TestGame.Hold(60, Keys.Right);
			TestGame.Frames(40);
			Assert.Equal(352, game.Camera.Position.X);
		}

		[Fact]
		public void TheLowerPathInTheWoodsTurnsBack()
		{
			var game = TestGame.Play("overworld", "veiledcaverns_exit", "introduction_played");
			TestGame.Hold(48, Keys.Right);
			TestGame.Hold(32, Keys.Down);
			TestGame.Hold(60, Keys.Right);
			TestGame.Frames(40);
			Assert.Equal(0, game.Camera.Position.X);
			Assert.InRange(TestGame.Player.Position.X, 0, 16);
		}

		[Fact]
		public void TheMayorTurnsBackHalfwayToTheLighthouse()
		{
			var game = TestGame.Play("overworld", "town_inn_exit", "introduction_played", "mayor_at_lighthouse_halfway");
			// The mayor stands at 16,12 between two guards; the player talks from below.
			TestGame.Hold(16, Keys.Down);
			TestGame.Hold(48, Keys.Right);
			TestGame.Hold(20, Keys.Up);
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			Assert.False(TestGame.State.CheckMarker("mayor_at_lighthouse_halfway"));
			Assert.Null(game.World.FindEntity("mayor_at_lighthouse_halfway"));
			Assert.Null(game.World.FindEntity("mayor_guard_left"));
		}

		[Fact]
		public void WithTheFourSealsTheMayorOpensTheLighthouse()
		{
			var state = TestGame.NewGame("introduction_played", "mayor_permission_to_head_east", "mayor_permission_to_head_west");
			foreach (var seal in new[] { "quest_item_1", "quest_item_2", "quest_item_3", "quest_item_4" })
				state.AddItem(seal, false);
			state.ClearMarker("mayor_at_lighthouse_halfway");
			var game = TestGame.Enter("overworld", "town_house_1_exit");
			// The ghost taunts first, then the north road calls (MayorRushToLighthouse).
			TestGame.ReadOn();
			TestGame.Settle();
			Assert.False(state.CheckMarker("ghost_taunt"));
			TestGame.Hold(32, Keys.Left);
			TestGame.Hold(20, Keys.Up);
			TestGame.ReadOn();
			TestGame.Settle();
			Assert.Equal("player_at_lighthouse", state.MapEntrance);

			// At the lighthouse the seals open its door (OpenLighthouse).
			TestGame.ReadOn();
			Assert.Null(game.World.FindEntity("lighthouse_door"));
			Assert.True(state.MapState.IsEntityRemoved("lighthouse_door"));
			TestGame.Hold(40, Keys.Up);
			TestGame.Settle();
			Assert.Equal("hauntedlighthouse_1", game.Map.Name);
		}

		[Fact]
		public void AfterTheGhostTheMayorClearsTheSkyAndTheBoatSailsToTheCredits()
		{
			var state = TestGame.NewGame("introduction_played", "mayor_at_lighthouse", "mayor_permission_to_head_north", "defeated_ghost");
			state.GetMapState("overworld").EntityRemoved("lighthouse_opening");
			state.GetMapState("overworld").EntityRemoved("lighthouse_door");
			var game = TestGame.Enter("overworld", "hauntedlighthouse_exit");
			// MayorCongratulations plays on arrival.
			TestGame.ReadOn();
			Assert.Null(game.World.FindEntity("mayor_at_lighthouse"));
			Assert.False(state.IsStormy);

			// The captain at the dock (28,6) sails (LeaveOnBoat).
			game.LoadMap("overworld", "mayor_dock_start");
			TestGame.Settle();
			TestGame.Hold(56, Keys.Down);
			TestGame.Hold(40, Keys.Left);
			TestGame.Press(Keys.Z);
			TestGame.ReadOn();
			TestGame.Choose(0);
			for (var i = 0; i < 300 && LayerManager.FindLayerByType<CreditsLayer>() == null; i++)
				TestGame.Frames(1);
			Assert.NotNull(LayerManager.FindLayerByType<CreditsLayer>());
			Assert.True(state.CheckMarker("beat_the_game"));
		}
	}
}
