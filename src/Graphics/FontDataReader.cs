/*
 * Rebuilds a SpriteFont from a binary record, reading texture size and alpha bytes, glyph and
 * cropping rectangles, the character list, line spacing and kerning triples strictly in that
 * order. Records can sit back to back in one stream, as FontDatabase reads them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Shipwreck.Graphics
{
    internal class FontDataReader
    {
        /// <summary>
        /// Expects the stream at the start of a font record and leaves it just past the kerning
        /// data.
        /// </summary>
        public static SpriteFont Read(BinaryReader input, GraphicsDevice graphicsDevice)
        {
            var width = input.ReadInt32();
            var height = input.ReadInt32();
            var textureDataSize = input.ReadInt32();

            // Each byte becomes one pixel with white RGB and that byte as alpha, so the draw
            // colour tints the glyphs.
            var textureData = input.ReadBytes(textureDataSize).Select(a => new Color(255, 255, 255, (int) a)).ToArray();
            var texture = new Texture2D(graphicsDevice, width, height, false, SurfaceFormat.Color);
            texture.SetData(textureData);

            var glyphs = ReadRectangles(input);
            var cropping = ReadRectangles(input);

            var numChars = input.ReadInt32();
            // ReadChars decodes with the reader's encoding, so numChars counts characters, not
            // bytes.
            var charMap = input.ReadChars(numChars).ToList();

            var lineSpacing = input.ReadInt32();
            var numKerningValues = input.ReadInt32();
            var kerning = new List<Vector3>();

            // Three floats per entry; a count of 0 leaves the list empty.
            while (numKerningValues-- > 0)
            {
                var x = input.ReadSingle();
                var y = input.ReadSingle();
                var z = input.ReadSingle();
                kerning.Add(new Vector3(x, y, z));
            }
            // SpriteFont is created through its constructor (public in MonoGame); the 0 is spacing
            // and null means no default character, so unknown characters throw when drawn.
            return (SpriteFont) typeof (SpriteFont).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, CallingConventions.Any, new[]
            {
                typeof (Texture2D),
                typeof (List<Rectangle>),
                typeof (List<Rectangle>),
                typeof (List<char>),
                typeof (int),
                typeof (float),
                typeof (List<Vector3>),
                typeof (char?)
            }, null).Invoke(new object[]
            {
                texture,
                glyphs,
                cropping,
                charMap,
                lineSpacing,
                0f,
                kerning,
                null
            });
        }

        public static List<Rectangle> ReadRectangles(BinaryReader reader)
        {
            var list = new List<Rectangle>();
            // A count of 0 or less yields an empty list; each rectangle is four Int32s in X, Y,
            // Width, Height order.
            var count = reader.ReadInt32();
            while (count-- > 0)
            {
                var x = reader.ReadInt32();
                var y = reader.ReadInt32();
                var w = reader.ReadInt32();
                var h = reader.ReadInt32();

                list.Add(new Rectangle(x, y, w, h));
            }
            return list;
        }
    }
}
