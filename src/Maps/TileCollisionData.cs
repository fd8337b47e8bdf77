/*
 * A value-type collision entry for one tile; ToString shows only its type and bounds, for example
 * when debugging.
 */
using System;
using Microsoft.Xna.Framework;

namespace Shipwreck.Maps
{
	public struct TileCollisionData
	{
		public TileCollisionType Type;
		public Rectangle Bounds;
		public int TileSetIndex;
		public int TileIndex;
		public float Rotation;
		public bool MirrorX;
		public bool MirrorY;

		public override string ToString()
		{
			return String.Format("{0} {1}", Type, Bounds);
		}
	}
}
