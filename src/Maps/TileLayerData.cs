/*
 * A tile layer: its tiles, animated tile indices, frame time (default 15) and a storm-only flag.
 */
using System.Collections.Generic;

namespace Shipwreck.Maps
{
	public class TileLayerData : LayerData
	{
		public List<int> AnimatedTiles = new List<int>();
		public int AnimationFrameTime = 15;
		public bool OnlyDuringStorm;
		public TileData[] Tiles;
	}
}
