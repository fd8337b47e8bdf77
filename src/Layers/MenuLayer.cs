/*
 * Base for menu screens: draws one named background sprite (by default "menu_bg_default") at the
 * origin and clears BlockDraws and BlockUpdates.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Input;

namespace Shipwreck.Layers
{
	abstract class MenuLayer : Layer
	{
		private readonly AtlasTexture background;

		protected MenuLayer()
			: this("menu_bg_default")
		{}

		protected MenuLayer(string backgroundSprite)
		{
			BlockDraws = false;
			BlockUpdates = false;

			background = TextureDB.GetTexture(backgroundSprite);
		}

		public override void Draw(IDrawer drawer)
		{
			drawer.DrawTexture(background.Texture, Vector2.Zero, background.SourceRectangle, Color.White);
		}
	}
}
