using System.Collections.Generic;
using System.IO;
using Shipwreck.Content;
using Shipwreck.Utility;

namespace Shipwreck.Text
{
	/// <summary>
	/// Text lookup loaded once from the content "text" file; Init must run before GetText. The file
	/// holds one text set per language and the game reads the English one.
	/// </summary>
	public static class TextDB
	{
		private const string Language = "en";

		private static Dictionary<string, TextData> _texts;

		public static TextData GetText(string id)
		{
			return _texts[id];
		}

		public static void Init()
		{
			_texts = ContentFileHelper.ReadFile(Path.Combine(Constants.ContentDirectory, "text"), TextDbSerializer.ReadTextDb).Data[Language];
		}
	}
}
