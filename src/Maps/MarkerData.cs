/*
 * A named point on a map with a facing, plus optional music and respawn overrides.
 */
using Microsoft.Xna.Framework;

namespace Shipwreck.Maps
{
	public class MarkerData
	{
		public string Id = null;
		public Point Position;
		public Direction Direction;
		public bool DontPush = false;
		public string Music = string.Empty;
		public string RespawnMap = string.Empty;
		public string RespawnMarker = string.Empty;
	}
}
