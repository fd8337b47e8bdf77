/*
 * Base for menu entries, positioned relative to their menu. Menu navigation skips disabled
 * entries.
 */
using Shipwreck.Graphics;
using Shipwreck.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shipwreck.Menus
{
	abstract class MenuItem
	{
		public bool IsEnabled = true;
		public Point Position;

		public MenuItem(Point position)
		{
			Position = position;
		}

		/// <summary>
		/// Returns true when the item used the input, which stops the menu from moving its
		/// selection.
		/// </summary>
		public abstract bool HandleInput(InputState input);

		public virtual void Draw(IDrawer drawer, SpriteFont menuFont, Vector2 position,
			Color color, bool isSelected)
		{
		}
	}
}
