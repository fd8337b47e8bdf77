using Steamworks;

namespace Shipwreck
{
	/// <summary>
	/// The game's wrapper over the Steam client: Init at start-up, Update once per frame, Shutdown
	/// on exit.
	/// </summary>
	public static class Steam
	{
		public static bool IsOverlayVisible
		{
			get { return SteamClient.IsOverlayActive; }
		}

		public static void Init()
		{
			SteamClient.Init();
		}

		public static void Update()
		{
			SteamClient.RunCallbacks();
		}

		public static void Shutdown()
		{
			SteamClient.Shutdown();
		}

		public static void GrantAchievement(string id)
		{
			SteamClient.SetAchievement(id);
		}
	}
}
