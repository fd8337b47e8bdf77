/*
 * A menu entry showing one line of text, resolved from a text key at construction, drawn in the
 * colour the menu picks for its selection state.
 */
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shipwreck.Menus
{
	abstract class TextMenuItem : MenuItem
	{
		public string Text;

		public TextMenuItem(string text, Point position)
			: base(position)
		{
			// Subclasses may overwrite Text later; Draw shows whatever it holds.
			Text = TextDB.GetText(text).PlainText;
		}

		public override void Draw(IDrawer drawer, SpriteFont font, Vector2 position,
			Color color, bool isSelected)
		{
			drawer.DrawString(font, Text, position, color);
		}
	}
}
