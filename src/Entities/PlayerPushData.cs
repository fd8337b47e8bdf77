/*
 * Push direction stored as separate X and Y sign values.
 */
namespace Shipwreck.Entities
{
	public struct PlayerPushData
	{
		public int SignX;
		public int SignY;
	}
}
