/*
 * Holds a dungeon's id and the list of map names read for it.
 */
using System;
using System.Collections.Generic;

namespace Shipwreck.Maps
{
	public class DungeonData
	{
		public String DungeonId = String.Empty;
		public List<String> Maps = new List<String>();
	}
}
