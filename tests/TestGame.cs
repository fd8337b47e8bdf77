using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Shipwreck.Entities;
using Shipwreck.Layers;
using Shipwreck.Script;
using Shipwreck.State;

namespace Shipwreck.Tests
{
	/// <summary>
	/// One headless game for the whole test run, started as Program starts it (content loaded,
	/// splash pushed). Keys are fed to MonoGame's keyboard as the window would feed them, so
	/// input reaches the layers through Input, InputState.Poll and LayerManager.
	/// </summary>
	internal static class TestGame
	{
		private static ShipwreckGame game;

		private static readonly MethodInfo SetKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static);

		public static ShipwreckGame Start()
		{
			if (game == null)
			{
				game = new ShipwreckGame();
				// Frames run back to back instead of waiting for the 60 Hz clock.
				game.IsFixedTimeStep = false;
				game.RunOneFrame();
			}

			return game;
		}

		public static void Frames(int count)
		{
			for (var i = 0; i < count; i++)
				game.RunOneFrame();
		}

		/// <summary>
		/// Holds the keys down for one frame, then lets go for one frame.
		/// </summary>
		public static void Press(params Keys[] keys)
		{
			Hold(1, keys);
			Frames(1);
		}

		public static void Hold(int frames, params Keys[] keys)
		{
			SetKeys.Invoke(null, new object[] { new List<Keys>(keys) });
			Frames(frames);
			SetKeys.Invoke(null, new object[] { new List<Keys>() });
		}

		public static T Top<T>() where T : Layer => LayerManager.FindLayerByType<Layer>() as T;

		public static Player Player => GameLayer.Instance.Player;

		public static GameState State => GameStateManager.CurrentState;

		/// <summary>
		/// A new game in slot 0 with the story markers set; Enter then starts playing it.
		/// </summary>
		public static GameState NewGame(params string[] markers)
		{
			Start();
			// Screen scrolls take their 30 frames, as by default: the walks in the tests count on it.
			Settings.AnimateScreens = true;
			GameStateManager.Delete(0);
			GameStateManager.SetCurrentState(0);
			var state = GameStateManager.NewState();
			foreach (var m in markers)
				state.SetMarker(m);
			return state;
		}

		/// <summary>
		/// Pushes the game's layers at the map and marker, as the game does for a saved game, and
		/// returns once the map has faded in.
		/// </summary>
		public static GameLayer Enter(string map, string marker)
		{
			State.Map = map;
			State.MapEntrance = marker;
			ShipwreckGame.PushGameLayers();
			Settle();
			return GameLayer.Instance;
		}

		public static GameLayer Play(string map, string marker, params string[] markers)
		{
			NewGame(markers);
			return Enter(map, marker);
		}

		/// <summary>
		/// Runs frames until a map load and its fade are over, or a script starts.
		/// </summary>
		public static void Settle()
		{
			Frames(1);
			for (var i = 0; i < 300 && GameLayer.Instance?.FadeLayer != null && !ScriptLayer.Instance.IsRunning; i++)
				Frames(1);
			Frames(1);
		}

		/// <summary>
		/// Presses A through the dialog pages, and waits out the scenes between them, until the
		/// dialog asks for a choice or the script and its scenes are over.
		/// </summary>
		public static void ReadOn()
		{
			var script = ScriptLayer.Instance;
			for (var i = 0; i < 3000 && LayerManager.FindLayerByType<ScriptLayer>() != null && script.IsRunning && script.Display.State != DialogDisplayState.WaitingForChoice; i++)
			{
				if (script.IsDisplayingText)
					Press(Keys.Z);
				else
					Frames(1);
			}
		}

		/// <summary>
		/// Picks the first (0) or second (1) answer of the choice on screen, then reads on.
		/// </summary>
		public static void Choose(int answer)
		{
			if (answer == 1)
				Press(Keys.Down);
			Press(Keys.Z);
			ReadOn();
		}

		/// <summary>
		/// Back at the main menu with its intro skipped, the way a player gets there.
		/// </summary>
		public static MainMenuLayer MainMenu()
		{
			Start();
			LayerManager.RemoveAllLayers();
			LayerManager.AddLayer(new SplashLayer());
			for (var i = 0; i < 1000 && LayerManager.FindLayerByType<MainMenuLayer>() == null; i++)
				Frames(1);
			Press(Keys.Enter);
			Frames(5);
			return Top<MainMenuLayer>();
		}
	}
}
