/*
 * Reads and writes the texture database: the atlas size, its pixels, a per-pixel collision map,
 * named sprite and tilemap rectangles, and animation groups. Both methods walk the same layout in
 * the same order, with an Int32 count before each collection, so any change to one must be made in
 * the other as well. Pixels are stored as four bytes each in R, G, B, A order, and collision as
 * one byte each.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Shipwreck.Content
{
	public class AnimationData
	{
		public AnimationFrameData[] Frames;
		public bool Loop;
	}

	public class TextureDBData
	{
		public Dictionary<string, Dictionary<string, AnimationData>> Animations = new Dictionary<string, Dictionary<string, AnimationData>>();
		public int AtlasHeight;
		public int AtlasWidth;
		public bool[] Collision;
		public Color[] Colors;
		public Dictionary<string, Rectangle> Sprites = new Dictionary<string, Rectangle>();
		public Dictionary<string, Rectangle> Tilemaps = new Dictionary<string, Rectangle>();
	}

	public static class TextureDbSerializer
	{
		public static TextureDBData ReadTextureDb(BinaryReader reader)
		{
			var dbData = new TextureDBData();

			dbData.AtlasWidth = reader.ReadInt32();
			dbData.AtlasHeight = reader.ReadInt32();

			// This is the pixel count. For a 64 by 32 atlas it is 2048, so 8192 color bytes and
			// 2048 collision bytes follow.
			var texLength = dbData.AtlasWidth * dbData.AtlasHeight;

			var texBytes = reader.ReadBytes(texLength * 4);
			dbData.Colors = ToColors(texBytes);

			var collBytes = reader.ReadBytes(texLength);
			// Only a byte of exactly 1 marks a solid pixel; the writer emits 1 or 0.
			dbData.Collision = collBytes.Select(b => b == 1).ToArray();

			var spriteCount = reader.ReadInt32();
			while (spriteCount-- > 0)
			{
				var name = reader.ReadString();
				var x = reader.ReadInt32();
				var y = reader.ReadInt32();
				var width = reader.ReadInt32();
				var height = reader.ReadInt32();

				dbData.Sprites[name] = new Rectangle(x, y, width, height);
			}

			// Tilemaps use the same name-plus-rectangle layout as sprites but go into a separate
			// dictionary.
			spriteCount = reader.ReadInt32();
			while (spriteCount-- > 0)
			{
				var name = reader.ReadString();
				var x = reader.ReadInt32();
				var y = reader.ReadInt32();
				var width = reader.ReadInt32();
				var height = reader.ReadInt32();

				dbData.Tilemaps[name] = new Rectangle(x, y, width, height);
			}


			// Animations are grouped: an outer name, then the named animations inside it.
			var animCount = reader.ReadInt32();
			while (animCount-- > 0)
			{
				var name = reader.ReadString();
				var animDict = new Dictionary<string, AnimationData>();

				var animKeyCount = reader.ReadInt32();
				while (animKeyCount-- > 0)
				{
					var animData = new AnimationData();
					var animName = reader.ReadString();
					animData.Loop = reader.ReadBoolean();
					animData.Frames = new AnimationFrameData[reader.ReadInt32()];
					for (var i = 0; i < animData.Frames.Length; i++)
					{
						var frame = animData.Frames[i];
						frame.Duration = reader.ReadInt32();
						frame.SourceRect.X = reader.ReadInt32();
						frame.SourceRect.Y = reader.ReadInt32();
						frame.SourceRect.Width = reader.ReadInt32();
						frame.SourceRect.Height = reader.ReadInt32();
						// A true flag is followed by two floats for the offset. When the flag is
						// false, Offset is not assigned.
						if (reader.ReadBoolean())
						{
							var offsetX = reader.ReadSingle();
							var offsetY = reader.ReadSingle();
							frame.Offset = new Vector2(offsetX, offsetY);
						}
						// The filled frame is written back into the array slot it was read from.
						animData.Frames[i] = frame;
					}

					// A repeated animation name within a group keeps the last one.
					animDict[animName] = animData;
				}

				dbData.Animations[name] = animDict;
			}

			return dbData;
		}

		public static void WriteTextureDb(TextureDBData dbData, BinaryWriter writer)
		{
			writer.Write(dbData.AtlasWidth);
			writer.Write(dbData.AtlasHeight);
			// Flattens each color into R, G, B, A bytes, the same order in which ToColors reads
			// them back.
			writer.Write(dbData.Colors.SelectMany(c => new[] { c.R, c.G, c.B, c.A }).ToArray());
			writer.Write(dbData.Collision.Select(c => c ? (byte)1 : (byte)0).ToArray());

			writer.Write(dbData.Sprites.Count);
			foreach (var pair in dbData.Sprites)
			{
				writer.Write(pair.Key);
				writer.Write(pair.Value.X);
				writer.Write(pair.Value.Y);
				writer.Write(pair.Value.Width);
				writer.Write(pair.Value.Height);
			}

			writer.Write(dbData.Tilemaps.Count);
			foreach (var pair in dbData.Tilemaps)
			{
				writer.Write(pair.Key);
				writer.Write(pair.Value.X);
				writer.Write(pair.Value.Y);
				writer.Write(pair.Value.Width);
				writer.Write(pair.Value.Height);
			}

			writer.Write(dbData.Animations.Count);
			foreach (var pair in dbData.Animations)
			{
				writer.Write(pair.Key);
				writer.Write(pair.Value.Count);
				foreach (var animPair in pair.Value)
				{
					writer.Write(animPair.Key);
					writer.Write(animPair.Value.Loop);
					writer.Write(animPair.Value.Frames.Length);
					foreach (var frame in animPair.Value.Frames)
					{
						writer.Write(frame.Duration);
						writer.Write(frame.SourceRect.X);
						writer.Write(frame.SourceRect.Y);
						writer.Write(frame.SourceRect.Width);
						writer.Write(frame.SourceRect.Height);
						// The presence flag lets the reader tell a missing offset from a zero one.
						writer.Write(frame.Offset.HasValue);
						if (frame.Offset.HasValue)
						{
							writer.Write(frame.Offset.Value.X);
							writer.Write(frame.Offset.Value.Y);
						}
					}
				}
			}
		}

		private static Color[] ToColors(IList<byte> bytes)
		{
			// Every four bytes make one color, so bytes 10, 20, 30, 255 give Color(10, 20, 30,
			// 255).
			var colors = new Color[bytes.Count / 4];
			for (var i = 0; i < bytes.Count; i += 4)
				colors[i / 4] = new Color(bytes[i], bytes[i + 1], bytes[i + 2], bytes[i + 3]);
			return colors;
		}
	}
}
