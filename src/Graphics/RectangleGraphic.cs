/*
 * Draws a rectangle held relative to its entity, filled, outlined or both, each part in its own
 * colour.
 */
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Graphics
{
	public class RectangleGraphic : Graphic
	{
		public Rectangle LocalRectangle;
		public Color FillColor = Color.White;
		public bool Fill = true;
		public Color StrokeColor = Color.White;
		public bool Stroke;
		public bool StrokeInside = true;
		public int StrokeThickness = 1;

		public RectangleGraphic(Rectangle localRectangle)
		{
			LocalRectangle = localRectangle;
		}

		public override void Draw(IDrawer drawer, Camera camera)
		{
			// Screen position is entity position minus camera position, truncated to whole pixels
			// by ToPoint. For example, entity (100,40) and camera (96,32) shift the local
			// rectangle by (4,8).
			Rectangle destRect = LocalRectangle.Translate((Entity.Position - camera.Position).ToPoint());

			if (Fill)
				drawer.FillRectangle(destRect, FillColor);

			if (Stroke)
				drawer.StrokeRectangle(destRect, StrokeColor, StrokeThickness, StrokeInside);
		}
	}
}
