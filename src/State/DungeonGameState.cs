/*
 * Per-dungeon progress, map ownership and small key count, serialized in one order; GameState is
 * not written.
 */
using System.IO;

namespace Shipwreck.State
{
	public class DungeonGameState
	{
		public GameState GameState { get; set; }

		public bool HasMap { get; set; }

		public int SmallKeys { get; set; }

		public void Write(BinaryWriter writer)
		{
			writer.Write(HasMap);
			writer.Write(SmallKeys);
		}

		public void Read(BinaryReader reader)
		{
			HasMap = reader.ReadBoolean();
			SmallKeys = reader.ReadInt32();
		}
	}
}
