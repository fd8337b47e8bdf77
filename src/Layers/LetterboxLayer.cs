using Microsoft.Xna.Framework;
using Shipwreck.Graphics;

namespace Shipwreck.Layers
{
	/// <summary>
	/// A layer that draws a letterbox bar across the top of the screen.
	/// </summary>
	internal class LetterboxLayer : Layer
	{
		public LetterboxLayer()
		{
			// The bar is an overlay, so layers beneath it keep receiving input, updating and
			// drawing.
			BlockInput = BlockUpdates = BlockDraws = false;
		}

		public override void Draw(IDrawer drawer)
		{
			drawer.FillRectangle(new Rectangle(0, 0, ShipwreckGame.ScreenWidth, 20), Color.Black);
		}
	}
}
