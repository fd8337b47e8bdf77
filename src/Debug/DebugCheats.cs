namespace Shipwreck.Debug
{
	/// <summary>
	/// 	Cheat flags for easier debugging.
	/// </summary>
	public static class DebugCheats
	{
		/// <summary>
		/// Plain static flags with no default other than false; setting them has effect only where
		/// other code reads them.
		/// </summary>
		public static bool GodMode;
		public static bool NoCollision;
		public static bool NoDarkness;
		public static bool OneHitBosses;
		public static bool NoHolesForThePlayer;
		public static bool InfiniteAmmo;
	}
}
