using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Shipwreck.Layers;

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
