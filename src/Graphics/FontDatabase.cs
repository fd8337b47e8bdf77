/*
 * Loads every font from the content file "fonts" into a static name-keyed cache that GetFont
 * reads.
 */
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Utility;
using System.Collections.Generic;
using System.IO;

namespace Shipwreck.Graphics
{
    public static class FontDatabase
    {
        private static readonly Dictionary<string, SpriteFont> Fonts = new Dictionary<string, SpriteFont>();

        public static SpriteFont GetFont(string name)
        {
            // Unknown names, or any lookup before Load, throw KeyNotFoundException.
            return Fonts[name];
        }

        public static void Load(GraphicsDevice graphicsDevice)
        {
            ContentFileHelper.ReadFile(Path.GetFullPath(Path.Combine(Constants.ContentDirectory, "fonts")), delegate(BinaryReader reader)
            {
                // The file starts with an Int32 font count; each font is a length-prefixed name
                // and a FontDataReader record.
                var fonts = reader.ReadInt32();
                while (fonts-- > 0)
                {
                    var name = reader.ReadString();
                    var font = FontDataReader.Read(reader, graphicsDevice);

                    // A repeated name overwrites the earlier font.
                    Fonts[name] = font;
                }
            });
        }
    }
}
