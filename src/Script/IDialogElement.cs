/*
 * Dialog piece that updates, draws with a font at a given position, carries a settable Offset, and
 * can finish at once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Content;
using Shipwreck.Graphics;

namespace Shipwreck.Script
{
	public interface IDialogElement
	{
		bool IsDone { get; }

		Point Offset { get; set; }

		void Draw( IDrawer drawer, SpriteFont font, Point position );
		void FinishNow();
		void Update();
	}
}
