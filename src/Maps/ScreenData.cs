/*
 * A per-screen record: a room index and a door flag for each of the four edges.
 */
namespace Shipwreck.Maps
{
	public class ScreenData
	{
		public bool DoorDown;
		public bool DoorLeft;
		public bool DoorRight;
		public bool DoorUp;
		public int RoomIndex;
	}
}
