// Stand-in for the Steam client API (namespace Steamworks) that src/Steam.cs calls. It talks to no
// Steam client: achievements granted in this run are kept in memory and the overlay is always
// closed.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamClient
	{
		private static readonly HashSet<string> Achievements = new HashSet<string>();

		public static bool IsOverlayActive
		{
			get { return false; }
		}

		public static void Init()
		{
		}

		public static void RunCallbacks()
		{
		}

		public static void Shutdown()
		{
		}

		public static void SetAchievement(string name)
		{
			Achievements.Add(name);
		}
	}
}
