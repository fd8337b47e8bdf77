/*
 * Command-line entry point that turns the plain text sources in one folder into the game's binary
 * content files in another. Main runs a fixed sequence: sprites packed into a coloured atlas,
 * fonts of solid box glyphs, the English text set, silent sound cues, a copied silent track for
 * each music name, and then maps and scripts through MapWriter and ScriptWriter. The art and audio
 * are generated from names, sizes and colours in the sources rather than loaded from image or
 * sound files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Shipwreck.Content;

namespace Shipwreck.ContentBuilder
{
	/// <summary>
	/// Builds the game's binary content files from the plain sources in the content folder.
	/// </summary>
	internal static class Program
	{
		private const int AtlasWidth = 1024;
		private const int TileSize = 16;
		/// <summary>
		/// These are the codes accepted inside braces as input key names; any other code that
		/// CodeType does not list is rejected.
		/// </summary>
		private static readonly string[] InputNames = { "Up", "Down", "Left", "Right", "A", "B", "Start", "Back" };

		/// <summary>
		/// One sprite or tile set. Width and Height are in pixels, Colors holds the stripes it is
		/// filled with, Part optionally limits filling to a sub-rectangle, and Rect is its place in
		/// the atlas once packed.
		/// </summary>
		private class Region
		{
			public string Name;
			public bool IsTilemap;
			public int Width, Height;
			public Color[] Colors;
			public Rectangle? Part;
			public Rectangle Rect;
		}

		private static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("Usage: ContentBuilder <content source dir> <output dir>");
				return 1;
			}

			string src = args[0], dst = args[1];
			// Creating the music folder also creates the output folder itself.
			Directory.CreateDirectory(Path.Combine(dst, "music"));

			var sprites = BuildSprites(AllLines(src, "sprites.txt"));
			Write(dst, "sprites", w => TextureDbSerializer.WriteTextureDb(sprites, w));
			Write(dst, "fonts", w => WriteFonts(w, Lines(src, "fonts.txt")));
			var text = BuildText(AllLines(src, "text.txt"));
			Write(dst, "text", w => TextDbSerializer.WriteTextDb(text, w));
			Write(dst, "sfx", w => WriteSfx(w, Lines(src, "sfx.txt")));
			// Every listed track gets a copy of the same silent file, and an existing copy is
			// overwritten.
			foreach (var track in Lines(src, "music.txt"))
				File.Copy(Path.Combine(src, "music", "silence.ogg"), Path.Combine(dst, "music", track + ".ogg"), true);

			MapWriter.Write(Path.Combine(src, "maps"), Path.Combine(dst, "maps"));
			ScriptWriter.Write(Path.Combine(src, "scripts"), Path.Combine(dst, "scripts"));

			Console.WriteLine("Content: {0} sprites, {1} tile sets, {2} animation sets, {3} texts -> {4}",
				sprites.Sprites.Count, sprites.Tilemaps.Count, sprites.Animations.Count, text.Data["en"].Count, Path.GetFullPath(dst));
			return 0;
		}

		/// <summary>
		/// The lines of every source named like the given one (e.g. world-sprites.txt beside
		/// sprites.txt).
		/// </summary>
		private static List<string> AllLines(string dir, string file)
		{
			// The matching files are concatenated in ordinal path order.
			return Directory.GetFiles(dir, "*" + file).OrderBy(f => f, StringComparer.Ordinal).SelectMany(f => Lines(dir, Path.GetFileName(f))).ToList();
		}

		/// <summary>
		/// The file's lines without blank lines and # comments.
		/// </summary>
		private static List<string> Lines(string dir, string file)
		{
			return File.ReadAllLines(Path.Combine(dir, file)).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToList();
		}

		private static void Write(string dir, string file, Action<BinaryWriter> write)
		{
			using (var stream = File.Create(Path.Combine(dir, file)))
			using (var writer = new BinaryWriter(stream))
				write(writer);
		}

		/// <summary>
		/// Lines are "sprite|tilemap NAME W H [options]" or "anim ...". Animation lines are held
		/// back until the regions are packed, because a set's default frame size comes from the
		/// region with the same name.
		/// </summary>
		private static TextureDBData BuildSprites(List<string> lines)
		{
			var regions = new List<Region>();
			var anims = new List<string[]>();
			foreach (var line in lines)
			{
				var t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (t[0] == "anim")
				{
					anims.Add(t);
					continue;
				}

				var region = new Region { Name = t[1], IsTilemap = t[0] == "tilemap" };
				if (t[0] != "sprite" && t[0] != "tilemap")
					throw new FormatException("Unknown line: " + line);
				// "tilemap grass 4 2" gives a 64 by 32 pixel region.
				region.Width = int.Parse(t[2]) * (region.IsTilemap ? TileSize : 1);
				region.Height = int.Parse(t[3]) * (region.IsTilemap ? TileSize : 1);
				// A colour option replaces this colour taken from the name; "@X,Y,W,H" sets Part.
				region.Colors = new[] { NameColor(region.Name) };
				foreach (var option in t.Skip(4))
				{
					if (option.StartsWith("@"))
					{
						var p = option.Substring(1).Split(',').Select(int.Parse).ToArray();
						region.Part = new Rectangle(p[0], p[1], p[2], p[3]);
					}
					else
						region.Colors = option.Split(',').Select(ParseColor).ToArray();
				}
				regions.Add(region);
			}

			// Shelf packing, tallest first, with a one-pixel gap between regions.
			int x = 0, y = 0, rowHeight = 0;
			// Regions wider than the remaining row space start a new row. Widths 600 and 500
			// cannot share a row, since 600 + 1 + 500 exceeds 1024.
			foreach (var region in regions.OrderByDescending(r => r.Height))
			{
				if (x + region.Width > AtlasWidth)
				{
					x = 0;
					y += rowHeight + 1;
					rowHeight = 0;
				}
				region.Rect = new Rectangle(x, y, region.Width, region.Height);
				x += region.Width + 1;
				rowHeight = Math.Max(rowHeight, region.Height);
			}

			// The atlas height is the last row's y plus that row's height.
			var db = new TextureDBData { AtlasWidth = AtlasWidth, AtlasHeight = y + rowHeight };
			db.Colors = new Color[db.AtlasWidth * db.AtlasHeight];
			db.Collision = new bool[db.AtlasWidth * db.AtlasHeight];
			foreach (var r in regions)
			{
				for (int py = 0; py < r.Height; py++)
				{
					for (int px = 0; px < r.Width; px++)
					{
						// Pixels outside Part keep the default colour, which is transparent black,
						// and no collision.
						if (r.Part.HasValue && !r.Part.Value.Contains(px, py))
							continue;
						// The colours are vertical stripes: three colours over a width of 30 fill
						// pixels 0-9, 10-19 and 20-29.
						var color = r.Colors[px * r.Colors.Length / r.Width];
						if (r.IsTilemap)
						{
							// Each tile gets its own shade so neighbouring tiles can be told apart.
							int tile = py / TileSize * (r.Width / TileSize) + px / TileSize;
							// Tile 1 gets 1 * 5 % 11 = 5, a factor of 0.775; factors range from
							// 0.55 to 1.0. Color.Multiply scales alpha as well, so alpha is reset.
							color = Color.Multiply(color, 0.55f + 0.45f * (tile * 5 % 11) / 10f);
							color.A = 255;
						}
						int i = (r.Rect.Y + py) * db.AtlasWidth + r.Rect.X + px;
						db.Colors[i] = color;
						db.Collision[i] = true;
					}
				}
				// Dictionary.Add throws when a sprite or tile set name is used twice.
				if (r.IsTilemap)
					db.Tilemaps.Add(r.Name, r.Rect);
				else
					db.Sprites.Add(r.Name, r.Rect);
			}

			foreach (var t in anims)
			{
				// anim SET NAME FRAMES TICKS loop|once [WxH] [OX,OY]
				var size = regions.Where(r => r.Name == t[1]).Select(r => new Point(r.Width, r.Height)).FirstOrDefault();
				Vector2? offset = null;
				foreach (var option in t.Skip(6))
				{
					if (option.Contains(','))
					{
						var o = option.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
						offset = new Vector2(o[0], o[1]);
					}
					else
					{
						var s = option.Split('x').Select(int.Parse).ToArray();
						size = new Point(s[0], s[1]);
					}
				}
				if (size == Point.Zero)
					throw new FormatException("No frame size for animation set " + t[1]);
				if (t[5] != "loop" && t[5] != "once")
					throw new FormatException("Expected loop or once: " + string.Join(" ", t));

				// All frames are the same rectangle at the origin, repeated FRAMES times with one
				// duration.
				var frame = new AnimationFrameData { Duration = int.Parse(t[4]), SourceRect = new Rectangle(0, 0, size.X, size.Y), Offset = offset };
				var key = t[1] + "_anim";
				if (!db.Animations.ContainsKey(key))
					db.Animations[key] = new Dictionary<string, AnimationData>();
				// Add throws if the same animation name appears twice within a set.
				db.Animations[key].Add(t[2], new AnimationData { Loop = t[5] == "loop", Frames = Enumerable.Repeat(frame, int.Parse(t[3])).ToArray() });
			}

			return db;
		}

		private static Color ParseColor(string hex)
		{
			// "FF8000" gives 255, 128, 0. Eight digits are read as RRGGBBAA.
			var v = uint.Parse(hex, NumberStyles.HexNumber);
			return hex.Length == 8
				? new Color((int)(v >> 24), (int)(v >> 16 & 255), (int)(v >> 8 & 255), (int)(v & 255))
				: new Color((int)(v >> 16), (int)(v >> 8 & 255), (int)(v & 255));
		}

		/// <summary>
		/// A stable mid-tone colour picked from the name (FNV-1a hash).
		/// </summary>
		private static Color NameColor(string name)
		{
			uint h = 2166136261;
			foreach (var c in name)
				h = (h ^ c) * 16777619;
			// Each channel falls between 64 and 191.
			return new Color(64 + (int)(h & 127), 64 + (int)(h >> 8 & 127), 64 + (int)(h >> 16 & 127));
		}

		/// <summary>
		/// Mirrors FontDatabase.Load and FontDataReader.Read: a count, then per font its name,
		/// texture size, alpha bytes, glyph and cropping rectangles, characters, line spacing and
		/// kerning. Glyphs are solid boxes in a 16-column grid.
		/// </summary>
		private static void WriteFonts(BinaryWriter w, List<string> lines)
		{
			// Covers printable ASCII from 32 to 126, laid out in 16 columns, which makes 6 rows.
			const int first = 32, count = 95, columns = 16;
			w.Write(lines.Count);
			foreach (var line in lines)
			{
				var t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				int gw = int.Parse(t[1]), gh = int.Parse(t[2]), advance = int.Parse(t[3]), lineSpacing = int.Parse(t[4]);
				// Each cell gets a one-pixel gap, so glyphs of 5 by 7 give a 96 by 48 texture.
				int width = columns * (gw + 1), height = (count + columns - 1) / columns * (gh + 1);
				var alpha = new byte[width * height];
				var glyphs = new List<Rectangle>();
				for (int i = 0; i < count; i++)
				{
					var glyph = new Rectangle(i % columns * (gw + 1), i / columns * (gh + 1), gw, gh);
					glyphs.Add(glyph);
					// The space glyph is left fully transparent.
					if (first + i == ' ')
						continue;
					for (int py = glyph.Top; py < glyph.Bottom; py++)
						for (int px = glyph.Left; px < glyph.Right; px++)
							alpha[py * width + px] = 255;
				}

				w.Write(t[0]);
				w.Write(width);
				w.Write(height);
				w.Write(alpha.Length);
				w.Write(alpha);
				WriteRectangles(w, glyphs);
				// Cropping centres the glyph vertically in the line: a line spacing of 10 with a
				// glyph height of 7 gives y 1.
				WriteRectangles(w, Enumerable.Repeat(new Rectangle(0, (lineSpacing - gh) / 2, gw, lineSpacing), count));
				w.Write(count);
				w.Write(Enumerable.Range(first, count).Select(c => (char)c).ToArray());
				w.Write(lineSpacing);
				w.Write(count);
				// Each character's kerning is 0 before the glyph, the glyph width, then advance
				// minus width after it, so an advance of 6 with a width of 5 leaves 1.
				for (int i = 0; i < count; i++)
				{
					w.Write(0f);
					w.Write((float)gw);
					w.Write((float)(advance - gw));
				}
			}
		}

		private static void WriteRectangles(BinaryWriter w, IEnumerable<Rectangle> rects)
		{
			var list = rects.ToList();
			w.Write(list.Count);
			foreach (var r in list)
			{
				w.Write(r.X);
				w.Write(r.Y);
				w.Write(r.Width);
				w.Write(r.Height);
			}
		}

		/// <summary>
		/// Mirrors Sfx.Initialize: a count, then per cue its name, byte length and a RIFF WAV
		/// (0.1 s of 16-bit mono silence).
		/// </summary>
		private static void WriteSfx(BinaryWriter w, List<string> cues)
		{
			// At 22050 Hz, 0.1 s is 2205 samples of 2 bytes each, or 4410 bytes.
			const int rate = 22050, dataLength = rate / 10 * 2;
			var wav = new MemoryStream();
			using (var ww = new BinaryWriter(wav, Encoding.ASCII, true))
			{
				ww.Write(Encoding.ASCII.GetBytes("RIFF"));
				// The RIFF size counts everything after its own field: 36 header bytes plus the
				// data, 4446 in total.
				ww.Write(36 + dataLength);
				ww.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
				ww.Write(16);
				ww.Write((short)1);
				ww.Write((short)1);
				ww.Write(rate);
				// For 16-bit mono the byte rate is twice the sample rate and the block align is 2.
				ww.Write(rate * 2);
				ww.Write((short)2);
				ww.Write((short)16);
				ww.Write(Encoding.ASCII.GetBytes("data"));
				ww.Write(dataLength);
				ww.Write(new byte[dataLength]);
			}

			// The same WAV bytes are written for every cue.
			var bytes = wav.ToArray();
			w.Write(cues.Count);
			foreach (var cue in cues)
			{
				w.Write(cue);
				w.Write(bytes.Length);
				w.Write(bytes);
			}
		}

		/// <summary>
		/// "id = text" lines into the "en" text set. \n, [special], {n}, {InputName} and the hunter
		/// time names become their own pieces.
		/// </summary>
		private static TextDBData BuildText(List<string> lines)
		{
			var texts = new Dictionary<string, TextData>();
			foreach (var line in lines)
			{
				// Only the first '=' separates the id, so the text itself may contain '='.
				int eq = line.IndexOf('=');
				if (eq < 0)
					throw new FormatException("Expected id = text: " + line);
				var text = line.Substring(eq + 1).Trim();
				// Text is limited to the printable ASCII range that WriteFonts gives glyphs.
				if (text.Any(c => c < ' ' || c > '~'))
					throw new FormatException("Only printable ASCII has glyphs: " + line);
				// Add throws when the same id appears twice.
				texts.Add(line.Substring(0, eq).Trim(), new TextData { Pieces = ParsePieces(text).ToArray() });
			}

			var db = new TextDBData();
			db.Data["en"] = texts;
			return db;
		}

		/// <summary>
		/// "Hi\nyou {n}" yields Plain "Hi", LineBreak, Plain "you " and Numeric. Plain text is
		/// flushed just before each special piece and once more at the end.
		/// </summary>
		private static IEnumerable<TextPiece> ParsePieces(string text)
		{
			var plain = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				TextPiece piece = null;
				if (text[i] == '\\' && i + 1 < text.Length && text[i + 1] == 'n')
				{
					piece = new TextPiece { Type = TextPieceType.LineBreak };
					i++;
				}
				else if (text[i] == '[' || text[i] == '{')
				{
					// The search takes the first matching closer after the opener.
					int end = text.IndexOf(text[i] == '[' ? ']' : '}', i);
					if (end < 0)
						throw new FormatException("Unclosed bracket: " + text);
					var content = text.Substring(i + 1, end - i - 1);
					piece = new TextPiece { Type = text[i] == '[' ? TextPieceType.Special : CodeType(content), Content = content };
					// Only Special and InputKey pieces keep their bracket content; "{n}" becomes a
					// Numeric piece with empty content.
					if (piece.Type != TextPieceType.Special && piece.Type != TextPieceType.InputKey)
						piece.Content = string.Empty;
					i = end;
				}

				if (piece == null)
				{
					plain.Append(text[i]);
					continue;
				}
				if (plain.Length > 0)
					yield return new TextPiece { Type = TextPieceType.Plain, Content = plain.ToString() };
				plain.Length = 0;
				yield return piece;
			}
			if (plain.Length > 0)
				yield return new TextPiece { Type = TextPieceType.Plain, Content = plain.ToString() };
		}

		private static TextPieceType CodeType(string code)
		{
			switch (code)
			{
				case "n": return TextPieceType.Numeric;
				case "bow_last": return TextPieceType.HunterGalleryLastTime;
				case "bow_best": return TextPieceType.HunterGalleryBestTime;
				case "sword_last": return TextPieceType.HunterSwordLastTime;
				case "sword_best": return TextPieceType.HunterSwordBestTime;
			}
			// Anything that is neither a named code nor in InputNames stops the build.
			if (!InputNames.Contains(code))
				throw new FormatException("Unknown {" + code + "}");
			return TextPieceType.InputKey;
		}
	}
}
