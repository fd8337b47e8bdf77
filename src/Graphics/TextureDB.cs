/*
 * Loads a single atlas texture and its index data from the "sprites" content file, then hands out
 * named regions of that atlas. Load must run first, because every other member reads DbData or
 * Atlas. GetTexture looks a name up among sprites and then among tilemaps, and caches the result.
 * Get builds on it, returning a frame rectangle for tilemaps or the whole sprite rectangle
 * otherwise.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Content;
using Shipwreck.Utility;

namespace Shipwreck.Graphics
{
    public static class TextureDB
    {
        /// <summary>
        /// Entries are made once per name and are never evicted. Each one holds the Atlas value
        /// current when it was created.
        /// </summary>
        private static readonly Dictionary<string, AtlasTexture> Cache = new Dictionary<string, AtlasTexture>();

        public static Texture2D Atlas;
		public static TextureDBData DbData;

		public static void Get(string tileset, int tile,
			out Texture2D texture, out Rectangle sourceRect)
		{
            AtlasTexture at = GetTexture(tileset);
            texture = at.Texture;

            if (at.IsTilemap)
				sourceRect = at.GetFrameRect(tile);
			else
				sourceRect = at.SourceRectangle;
        }

        public static Dictionary<string, AnimationData> GetSpriteAnimations(string name)
		{
			// Animation sets are keyed by the bare file name plus "_anim", so "player.png" looks
			// up "player_anim". A missing key throws KeyNotFoundException.
			return DbData.Animations[Path.GetFileNameWithoutExtension(name) + "_anim"];
		}

        public static AtlasTexture GetTexture(string name)
        {
            AtlasTexture texture;

            if (Cache.TryGetValue(name, out texture))
                return texture;

            texture = new AtlasTexture
            {
                Texture = Atlas
            };

            // A name found in neither table throws from the Tilemaps indexer, before anything is
            // cached.
            if (DbData.Sprites.TryGetValue(name, out var r))
            {
                texture.SourceRectangle = r;
                texture.IsTilemap = false;
            }
            else
            {
                texture.SourceRectangle = DbData.Tilemaps[name];
                texture.IsTilemap = true;
            }

            Cache[name] = texture;
            return texture;
        }

		public static void Load(GraphicsDevice graphicsDevice)
		{
			string fn = Path.GetFullPath(Path.Combine(Constants.ContentDirectory, "sprites"));
			DbData = ContentFileHelper.ReadFile(fn, TextureDbSerializer.ReadTextureDb);

			// The atlas is created without mipmaps in Color format from the stored size, then
			// filled with the stored pixels.
			Atlas = new Texture2D(graphicsDevice, DbData.AtlasWidth, DbData.AtlasHeight, false, SurfaceFormat.Color);
			Atlas.SetData(DbData.Colors);
		}
	}
}
