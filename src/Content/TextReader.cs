/*
 * Loads and saves text tables as nested dictionaries: a set key, then a text key, then an array of
 * pieces. ReadTextDb and WriteTextDb use the same layout, with an Int32 count before each
 * collection and a type byte, a content string and an Int32 pause for each piece. A table written
 * by one therefore reads back through the other with the same keys and pieces. PlainText flattens
 * a text's pieces into one string.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Shipwreck.Content
{
	public class TextData
	{
		public TextPiece[] Pieces;
		private string _plainText = string.Empty;

		/// <summary>
		/// The plain text without control sequences.
		/// </summary>
		public string PlainText
		{
			get
			{
				// The result is cached, but an empty result is rebuilt on every access. The static
				// builder is shared by all instances and is reset to length zero first.
				if (string.IsNullOrEmpty(_plainText))
				{
					Builder.Length = 0;
					foreach (var piece in Pieces)
					{
						// Line breaks add a newline and ignore their Content, while every other
						// piece type contributes its Content as is.
						if (piece.Type == TextPieceType.LineBreak)
							Builder.AppendLine();
						else
							Builder.Append(piece.Content);
					}

					_plainText = Builder.ToString();
				}

				return _plainText;
			}
		}

		private static readonly StringBuilder Builder = new StringBuilder();
	}

	public class TextDBData
	{
		public Dictionary<string, Dictionary<string, TextData>> Data = new Dictionary<string, Dictionary<string, TextData>>();
	}

	public static class TextDbSerializer
	{
		public static TextDBData ReadTextDb(BinaryReader reader)
		{
			var dbData = new TextDBData();

			var textSetCount = reader.ReadInt32();
			while (textSetCount-- > 0)
			{
				var key = reader.ReadString();
				var textDict = new Dictionary<string, TextData>();
				// A repeated set or text key replaces the earlier entry.
				dbData.Data[key] = textDict;

				var textAmount = reader.ReadInt32();
				while (textAmount-- > 0)
				{
					var textKey = reader.ReadString();
					var textData = new TextData();
					textDict[textKey] = textData;

					textData.Pieces = new TextPiece[reader.ReadInt32()];
					for (var i = 0; i < textData.Pieces.Length; i++)
					{
						var piece = new TextPiece();
						piece.Type = (TextPieceType)reader.ReadByte();
						piece.Content = reader.ReadString();
						piece.PauseDuration = reader.ReadInt32();
						textData.Pieces[i] = piece;
					}
				}
			}

			return dbData;
		}

		public static void WriteTextDb(TextDBData data, BinaryWriter writer)
		{
			writer.Write(data.Data.Count);
			foreach (var pair in data.Data)
			{
				writer.Write(pair.Key);
				writer.Write(pair.Value.Count);

				foreach (var entry in pair.Value)
				{
					writer.Write(entry.Key);
					writer.Write(entry.Value.Pieces.Length);

					foreach (var piece in entry.Value.Pieces)
					{
						writer.Write((byte)piece.Type);
						writer.Write(piece.Content);
						writer.Write(piece.PauseDuration);
					}
				}
			}
		}
	}

	public class TextPiece
	{
		public string Content = string.Empty;
		public int PauseDuration;
		public TextPieceType Type;

		public override string ToString()
		{
			switch (Type)
			{
				case TextPieceType.Plain:
					return Content;
				case TextPieceType.LineBreak:
					// Returns the two characters backslash and n, not a newline.
					return "\\n";
				default:
					return string.Format("{0} ({1})", Content, Type);
			}
		}
	}
}
