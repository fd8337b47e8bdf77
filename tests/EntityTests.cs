using System.Linq;
using Microsoft.Xna.Framework;
using Shipwreck.Content;
using Shipwreck.Entities;
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Physics;
using Shipwreck.State;
using Xunit;

namespace Shipwreck.Tests
{
	public class EntityTests
	{
		/// <summary>
		/// An enemy whose only collider is a rectangle; it counts the blows it takes.
		/// </summary>
		private class Dummy : Entity
		{
			public int Hits;

			public Dummy(Vector2 position)
			{
				Mask = (int)Masks.Enemy;
				Position = position;
				Collider = new RectangleCollider(new Rectangle(-6, -6, 12, 12));
			}

			public override void OnMessageReceived(Entity sender, int messageId, object messageData)
			{
				if (messageId == Messages.Damage)
					Hits++;
			}
		}

		private class First : Collider
		{
			public override Rectangle WorldBounds => Rectangle.Empty;
		}

		private class Second : Collider
		{
			public override Rectangle WorldBounds => Rectangle.Empty;
		}

		/// <summary>
		/// A one-screen world with the player in its middle, built as GameLayer.DoLoadMap builds one.
		/// Entities that reach the running game (its camera, a sword challenge) need the game's layers.
		/// </summary>
		private static World NewWorld(bool inGame, out Player player)
		{
			TestGame.Start();
			GameStateManager.ResetState();
			if (inGame)
				ShipwreckGame.PushGameLayers();
			player = new Player { Position = new Vector2(88, 72) };
			var world = new World(1, 1);
			world.Camera = new Camera { Position = new Vector2(0, -20), Player = player };
			world.Add(player);
			return world;
		}

		private static void Swing(World world, Player player, Direction facing)
		{
			player.Facing = facing;
			player.HandleInput(new InputState { A = true, AJustPressed = true });
			// A swing lasts 12 frames.
			for (var i = 0; i < 15; i++)
				world.Update();
		}

		[Fact]
		public void TheSwordHurtsAMobAndBreaksAPotButNotARockWall()
		{
			var world = NewWorld(true, out var player);
			GameStateManager.CurrentState.AddItem("sword", false);
			GameStateManager.CurrentState.EquipItemA("sword");
			var crab = new Crab("crab", new Rectangle(104, 56, 16, 16), DropItem.None);
			var pot = new Pot("pot", new Rectangle(80, 80, 16, 16), DropItem.Coin, 2, DropItem.ArrowBundle, 1);
			var rock = new BreakableTile("rock", new Rectangle(80, 40, 16, 16), "tiles", 0, "", "", false);
			world.Add(crab);
			world.Add(pot);
			world.Add(rock);

			Swing(world, player, Direction.Right);
			Assert.Equal(1, crab.health);

			// A pot's first break drops its first item.
			Swing(world, player, Direction.Down);
			Assert.DoesNotContain(pot, world.Entities);
			Assert.Equal(2, world.Entities.OfType<Coin>().Count());

			// Only the pickaxe breaks rock.
			Swing(world, player, Direction.Up);
			Assert.Contains(rock, world.Entities);

			// An enemy whose collider is a rectangle is hit by the sword and by the pickaxe. The crab
			// leaves first, since its walk needs a screen edge that this world has not got.
			world.Remove(crab);
			var dummy = new Dummy(new Vector2(70, 72));
			world.Add(dummy);
			Swing(world, player, Direction.Left);
			Assert.Equal(1, dummy.Hits);
			GameStateManager.CurrentState.AddItem("pickaxe", false);
			GameStateManager.CurrentState.EquipItemA("pickaxe");
			Swing(world, player, Direction.Left);
			Assert.Equal(2, dummy.Hits);
		}

		[Fact]
		public void ASwitchOpensTheDoorItsTriggerNames()
		{
			var world = NewWorld(false, out var player);
			// On the wall above the player; the player stands below it, facing up.
			world.Add(new Switch("lever", new Rectangle(80, 56, 16, 16), Direction.Down, 0f, "tiles", 0, false, false, true, "", "gate", "", "", 16, false));
			var gate = new TriggeredDoor("gate", new Rectangle(128, 64, 16, 16), "tiles", 0, false, false, true, "gate", "");
			var other = new TriggeredDoor("other", new Rectangle(144, 64, 16, 16), "tiles", 0, false, false, true, "other", "");
			world.Add(gate);
			world.Add(other);

			player.Facing = Direction.Up;
			player.HandleInput(new InputState { A = true, AJustPressed = true });
			world.Update();

			Assert.True(gate.IsOpen);
			Assert.False(gate.Collider.IsEnabled);
			Assert.False(other.IsOpen);

			// A one-time wall button in the same place stays pressed once its ten updates are over.
			world = NewWorld(false, out player);
			var button = new WallButton("button", new Rectangle(80, 56, 16, 16), Direction.Down, 0f, "tiles", 0, true, "gate", false, "");
			world.Add(button);
			player.Facing = Direction.Up;
			player.HandleInput(new InputState { A = true, AJustPressed = true });
			for (var i = 0; i < 12; i++)
				world.Update();
			Assert.True(button.SwitchedDown);
			Assert.False(button.CanInteract(player));
		}

		[Fact]
		public void CollisionTestsKeepToTheirContracts()
		{
			TestGame.Start();
			// A pair's function gets its colliders in the order it was registered with, whichever
			// way round they are tested.
			Collider.RegisterCollisionFunction(typeof(First), typeof(Second), (a, b) => a is First && b is Second);
			Assert.True(Collider.Collide(new First(), new Second()));
			Assert.True(Collider.Collide(new Second(), new First()));

			// Testing a move leaves an entity with no collider where it is.
			var probe = new Entity { Position = new Vector2(10, 10) };
			Assert.True(probe.CanSweep(new Vector2(5, 0), (int)Masks.All));
			Assert.Equal(new Vector2(10, 10), probe.Position);
		}

		[Fact]
		public void ABoatCarriesItsChildrenAlong()
		{
			var world = NewWorld(false, out _);
			var boat = new Boat("boat", new Rectangle(40, 40, 64, 32));
			world.Add(boat);
			var passenger = new Entity { Position = new Vector2(90, 30) };
			boat.AddChild(passenger);
			world.Update();
			Assert.Equal(new Vector2(90, 30), passenger.Position);

			boat.Position += new Vector2(5, 0);
			world.Update();
			Assert.Equal(new Vector2(95, 30), passenger.Position);
		}

		[Fact]
		public void APitTakesThePlayerOnceTheMiddleOfTheirFeetIsOverIt()
		{
			var world = NewWorld(true, out var player);
			// Its inner edge is at x 98: the feet box, x 93..101, overlaps it, but its middle does not.
			world.Add(new DeadlyHole("pit", new Rectangle(96, 64, 16, 16), ""));
			player.Position = new Vector2(97, 72);
			world.Update();
			Assert.Equal(Vector2.One, player.AnimatedSprite.Scale);

			// Pulled in a pixel an update, the player falls once the middle is over the pit.
			for (var i = 0; i < 5; i++)
				world.Update();
			Assert.True(player.AnimatedSprite.Scale.X < 1);
		}

		[Fact]
		public void TheShieldStopsARockThatHurtsWithoutIt()
		{
			var world = NewWorld(true, out var player);
			var state = GameStateManager.CurrentState;
			state.AddItem("shield", false);
			state.EquipItemA("shield");
			// Its rocks are fired by hand, as its Shoot state fires them, so it stays out of the world.
			var shooter = new RockShooter("shooter", new Rectangle(128, 64, 16, 16), DropItem.None);

			player.Facing = Direction.Right;
			player.HandleInput(new InputState { A = true, AJustPressed = true });
			var rock = new RockProjectile(shooter, shooter.Position, new Vector2(-2.5f, 0), (int)Masks.Player);
			world.Add(rock);
			for (var i = 0; i < 30; i++)
				world.Update();
			Assert.DoesNotContain(rock, world.Entities);
			Assert.Equal(6, state.Health);

			// Letting go lowers the shield.
			player.HandleInput(new InputState());
			world.Add(new RockProjectile(shooter, shooter.Position, new Vector2(-2.5f, 0), (int)Masks.Player));
			for (var i = 0; i < 30; i++)
				world.Update();
			Assert.Equal(5, state.Health);
		}

		[Fact]
		public void WalkingOverACoinCollectsIt()
		{
			var world = NewWorld(false, out var player);
			world.SpawnCoin(new Vector2(112, 72), 0, Vector2.Zero);

			for (var i = 0; i < 20; i++)
			{
				player.HandleInput(new InputState { Right = true, Movement = Vector2.UnitX });
				world.Update();
			}

			Assert.Empty(world.Entities.OfType<Coin>());
			Assert.Equal(1, GameStateManager.CurrentState.Coins);
		}
	}
}
