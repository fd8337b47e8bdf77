using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Shipwreck
{
	/// <summary>
	/// Where the game finds its content and keeps its saves.
	/// </summary>
	public static class Constants
	{
		public static string ContentDirectory { get; } = Path.Combine(AppContext.BaseDirectory, "Content");

		public static string SaveDirectory { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Shipwreck");

		public static bool IsMac { get; } = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
	}
}
