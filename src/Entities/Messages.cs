/*
 * Integer message ids from 1 to 8, one for each event kind, each distinct.
 */
namespace Shipwreck.Entities
{
	public static class Messages
	{
		public const int Collided     = 7;
		public const int Damage       = 2;
		public const int DoRoomReset  = 8;
		public const int PlayerDied   = 3;
		public const int PlayerPushed = 4;
		public const int SpikeDamage  = 6;
		public const int Stun         = 5;
		public const int Trigger      = 1;
	}
}
