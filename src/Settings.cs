/*
 * Holds user settings as static properties with defaults, and moves them to and from a binary file
 * in the save directory. Load reads the fields in exactly the order Save writes them: three flags,
 * two volumes, then the key bindings. The bindings are stored as a count followed by pairs of
 * 32-bit action and key values. Pad buttons are fixed and never saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Input;
using Shipwreck.Input;

namespace Shipwreck
{
	/// <summary>
	/// User settings, kept in the "settings" file of the save directory; a missing file keeps the
	/// defaults.
	/// </summary>
	public static class Settings
	{
		/// <summary>
		/// Defaults; Load overwrites only the actions stored in the file, so any other action keeps
		/// its default key.
		/// </summary>
		public static Dictionary<InputAction, Keys> InputBindings { get; } = new Dictionary<InputAction, Keys>
		{
			{ InputAction.Up, Keys.Up },
			{ InputAction.Down, Keys.Down },
			{ InputAction.Left, Keys.Left },
			{ InputAction.Right, Keys.Right },
			{ InputAction.A, Keys.Z },
			{ InputAction.B, Keys.X },
			{ InputAction.Start, Keys.Enter },
			{ InputAction.Back, Keys.Escape }
		};

		public static bool FullScreen { get; set; }

		public static bool AnimatedText { get; set; } = true;

		public static bool AnimateScreens { get; set; } = true;

		/// <summary>
		/// ShipwreckGame divides SoundVolume by 10, so the default of 10 gives a volume of 1.0.
		/// </summary>
		public static int SoundVolume { get; set; } = 10;

		public static int MusicVolume { get; set; } = 10;

		/// <summary>
		/// The pad buttons InputState reads for each action.
		/// </summary>
		private static readonly Dictionary<InputAction, Buttons> PadButtons = new Dictionary<InputAction, Buttons>
		{
			{ InputAction.Up, Buttons.DPadUp },
			{ InputAction.Down, Buttons.DPadDown },
			{ InputAction.Left, Buttons.DPadLeft },
			{ InputAction.Right, Buttons.DPadRight },
			{ InputAction.A, Buttons.A },
			{ InputAction.B, Buttons.X },
			{ InputAction.Start, Buttons.Start },
			{ InputAction.Back, Buttons.B }
		};

		private static string FilePath
		{
			get { return Path.Combine(Constants.SaveDirectory, "settings"); }
		}

		/// <summary>
		/// The name of the key or pad button for the action named in an InputKey text piece.
		/// </summary>
		public static string GetInputName(string name)
		{
			// Enum.Parse is case-sensitive here and throws for a name that is not an InputAction.
			InputAction action = Enum.Parse<InputAction>(name);
			// The last device used decides the name shown, so prompts follow a switch between
			// keyboard and pad.
			if (Input.Input.LastInputType == LastInputType.Gamepad)
				return PadButtons[action].ToString();
			return InputBindings[action].ToString();
		}

		public static void Load()
		{
			// Without a saved file every property keeps its initializer value.
			if (!File.Exists(FilePath))
				return;

			using (FileStream stream = File.OpenRead(FilePath))
			using (BinaryReader reader = new BinaryReader(stream))
			{
				FullScreen = reader.ReadBoolean();
				AnimatedText = reader.ReadBoolean();
				AnimateScreens = reader.ReadBoolean();
				SoundVolume = reader.ReadInt32();
				MusicVolume = reader.ReadInt32();

				// The binding count comes from the file, and each entry replaces or adds one
				// action's key.
				int count = reader.ReadInt32();
				while (count-- > 0)
				{
					InputAction action = (InputAction)reader.ReadInt32();
					InputBindings[action] = (Keys)reader.ReadInt32();
				}
			}
		}

		public static void Save()
		{
			// The save directory may not exist yet on first save; creating an existing one is
			// harmless.
			Directory.CreateDirectory(Constants.SaveDirectory);
			using (FileStream stream = File.Create(FilePath))
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				writer.Write(FullScreen);
				writer.Write(AnimatedText);
				writer.Write(AnimateScreens);
				writer.Write(SoundVolume);
				writer.Write(MusicVolume);

				// The count goes first so Load knows how many pairs follow.
				writer.Write(InputBindings.Count);
				foreach (KeyValuePair<InputAction, Keys> kv in InputBindings)
				{
					writer.Write((int)kv.Key);
					writer.Write((int)kv.Value);
				}
			}
		}
	}
}
