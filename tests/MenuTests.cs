/*
 * These tests drive the menus end to end through TestGame: each one reaches the main menu, feeds
 * key presses frame by frame, and checks which layer is on top, or what Settings and the saved
 * state hold afterwards. Settings, key bindings and save slots persist between tests, so a test
 * that changes them restores or reloads them.
 */
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Shipwreck.Audio;
using Shipwreck.Entities;
using Shipwreck.Layers;
using Shipwreck.Input;
using Shipwreck.Menus;
using Shipwreck.State;
using Xunit;

namespace Shipwreck.Tests
{
	public class MenuTests
	{
		[Fact]
		public void SplashEndsAtTheMainMenu()
		{
			Assert.NotNull(TestGame.MainMenu());
		}

		[Fact]
		public void OptionsChangeAndAreKeptAfterARestart()
		{
			TestGame.MainMenu();
			TestGame.Press(Keys.Down);
			TestGame.Press(Keys.Enter);
			Assert.NotNull(TestGame.Top<OptionsLayer>());

			// The starting values are recorded so the asserts below can check each change relative
			// to them.
			bool text = Settings.AnimatedText, screens = Settings.AnimateScreens;
			int sfx = Settings.SoundVolume, music = Settings.MusicVolume;
			// controls, full screen, animate text, animate screens, sfx, music
			TestGame.Press(Keys.Down);
			TestGame.Press(Keys.Down);
			// Two Downs land on animate text, which Z toggles. Right then toggles animate screens,
			// one Left lowers sfx by one, and two Lefts lower music by two.
			TestGame.Press(Keys.Z);
			TestGame.Press(Keys.Down);
			TestGame.Press(Keys.Right);
			TestGame.Press(Keys.Down);
			TestGame.Press(Keys.Left);
			TestGame.Press(Keys.Down);
			TestGame.Press(Keys.Left);
			TestGame.Press(Keys.Left);
			TestGame.Press(Keys.Escape);
			Assert.NotNull(TestGame.Top<MainMenuLayer>());

			// A restart loads what leaving the options saved.
			Settings.AnimatedText = text;
			Settings.AnimateScreens = screens;
			// The in-memory values are scrambled first, so the asserts pass only if Load reads the
			// saved values back.
			Settings.SoundVolume = Settings.MusicVolume = 5;
			Settings.Load();
			Assert.Equal(!text, Settings.AnimatedText);
			Assert.Equal(!screens, Settings.AnimateScreens);
			Assert.Equal(sfx - 1, Settings.SoundVolume);
			Assert.Equal(music - 2, Settings.MusicVolume);
		}

		[Fact]
		public void ARebindingTakesEffectInTheMenus()
		{
			var menu = TestGame.MainMenu();
			TestGame.Press(Keys.Down);
			TestGame.Press(Keys.Enter);
			TestGame.Press(Keys.Enter);
			Assert.NotNull(TestGame.Top<ControlsLayer>());

			// The first item is Up: activate it, then press the new key. A pad's Down in between,
			// with no key down, leaves it waiting on the same item.
			TestGame.Press(Keys.Enter);
			// The private menu field is read by reflection so that a pad input can be handed
			// straight to HandleInput without going through the keyboard.
			var controls = (Menu)typeof(ControlsLayer).GetField("menu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TestGame.Top<ControlsLayer>());
			controls.HandleInput(new InputState { DownJustPressed = true });
			Assert.Equal(0, controls.CurrentItem);
			Assert.True(controls.IsListeningForKey);
			TestGame.Press(Keys.W);
			try
			{
				Assert.Equal(Keys.W, Settings.InputBindings[InputAction.Up]);
				TestGame.Press(Keys.Escape);
				TestGame.Press(Keys.Escape);
				// Assert.Same shows that the two Escapes pop back to the same main menu instance
				// rather than building a new one.
				Assert.Same(menu, TestGame.Top<MainMenuLayer>());

				// Back on "options": the old Up key does nothing, W moves up to "start".
				TestGame.Press(Keys.Up);
				TestGame.Press(Keys.Enter);
				Assert.NotNull(TestGame.Top<OptionsLayer>());
				TestGame.Press(Keys.Escape);
				TestGame.Press(Keys.W);
				TestGame.Press(Keys.Enter);
				Assert.NotNull(TestGame.Top<PlayerSelectLayer>());
			}
			finally
			{
				// The binding is persisted, so Up is put back and saved even when an assert fails.
				Settings.InputBindings[InputAction.Up] = Keys.Up;
				Settings.Save();
			}
		}

		[Fact]
		public void AWrongKeyDoesNothing()
		{
			var menu = TestGame.MainMenu();
			TestGame.Press(Keys.Q);
			TestGame.Press(Keys.Space);
			TestGame.Press(Keys.Enter);
			// Still the first item: start.
			Assert.NotNull(TestGame.Top<PlayerSelectLayer>());
			TestGame.Press(Keys.Q);
			TestGame.Press(Keys.Escape);
			// Q in the player select is ignored too, and Escape returns to the same main menu.
			Assert.Same(menu, TestGame.Top<MainMenuLayer>());
		}

		[Fact]
		public void StartingAnEmptySlotFadesIntoTheGame()
		{
			TestGame.MainMenu();
			// Slot 2 is emptied first, so the third slot starts a new game whatever earlier runs
			// left there.
			GameStateManager.Delete(2);
			TestGame.Press(Keys.Enter);
			TestGame.Press(Keys.Down);
			TestGame.Press(Keys.Down);
			TestGame.Press(Keys.Enter);
			Assert.NotNull(TestGame.Top<AutoSaveLayer>());
			TestGame.Press(Keys.Enter);
			TestGame.Frames(60);

			Assert.NotNull(LayerManager.FindLayerByType<GameLayer>());
			Assert.NotNull(TestGame.Top<ScriptLayer>());
			Assert.Equal("beach", GameStateManager.CurrentState.Map);
			Assert.True(File.Exists(Path.Combine(Constants.SaveDirectory, "player2.save")));
		}

		[Fact]
		public void SaveAndExitAfterAGameOverLeadsToTheMainMenuWithSound()
		{
			TestGame.Play("beach", "game_start", "introduction_played");
			TestGame.Player.OnMessageReceived(TestGame.Player, Messages.Damage, new DamageData { DamageAmount = 20 });
			// Polls for up to 600 frames until the game over screen appears.
			for (var i = 0; i < 600 && TestGame.Top<GameOverLayer>() == null; i++)
				TestGame.Frames(1);
			Assert.False(Sfx.EnablePlaying);
			// Down then Z picks the second entry, save and exit, which turns sound effects back
			// on.
			TestGame.Press(Keys.Down);
			TestGame.Press(Keys.Z);
			Assert.NotNull(TestGame.Top<MainMenuLayer>());
			Assert.True(Sfx.EnablePlaying);
		}
	}
}
