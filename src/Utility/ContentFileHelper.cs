using System;
using System.IO;

namespace Shipwreck.Utility
{
	/// <summary>
	/// Opens a content file and hands a reader over it to the loader.
	/// </summary>
	public static class ContentFileHelper
	{
		public static T ReadFile<T>(string path, Func<BinaryReader, T> read)
		{
			using (var stream = File.OpenRead(path))
			using (var reader = new BinaryReader(stream))
				return read(reader);
		}

		public static void ReadFile(string path, Action<BinaryReader> read)
		{
			ReadFile(path, reader => { read(reader); return true; });
		}
	}
}
