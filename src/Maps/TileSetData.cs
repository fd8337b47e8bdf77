/*
 * A tileset: first global tile id, texture name, tile count and per-tile properties.
 */
using System;
using System.Collections.Generic;

namespace Shipwreck.Maps
{
	public class TileSetData
	{
		public int FirstId;
		public string TextureName;
		public int TileCount;
		public Dictionary<int, TileProperties> TileProperties = new Dictionary<Int32, TileProperties>();
	}
}
