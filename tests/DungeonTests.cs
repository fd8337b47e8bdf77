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
		/// Deals the boss a blow through the damage message the game's weapons send, then runs
		/// frames until its defeat scene has taken it out of the world.
		/// </summary>
		private static void Defeat(string boss, object weapon = null)
		{
			Find(boss).OnMessageReceived(TestGame.Player, Messages.Damage, new DamageData { DamageAmount = 20, Weapon = weapon });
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
	}
}
