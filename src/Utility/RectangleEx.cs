using Microsoft.Xna.Framework;
using Shipwreck.Maps;

namespace Shipwreck.Utility
{
	public static class RectangleEx
	{
		public static Rectangle Translate(this Rectangle rectangle, Point offset)
		{
			return new Rectangle(rectangle.X + offset.X, rectangle.Y + offset.Y, rectangle.Width, rectangle.Height);
		}

		/// <summary>
		/// Pixel bounds to tile units: each value divided by the tile size.
		/// </summary>
		public static Rectangle ToTileBounds(this Rectangle rectangle)
		{
			return new Rectangle(rectangle.X / MapConstants.TileSize, rectangle.Y / MapConstants.TileSize, rectangle.Width / MapConstants.TileSize, rectangle.Height / MapConstants.TileSize);
		}

		/// <summary>
		/// Unlike Rectangle.Inflate, returns the grown copy instead of changing the rectangle.
		/// </summary>
		public static Rectangle Inflate(this Rectangle rectangle, int amount)
		{
			rectangle.Inflate(amount, amount);
			return rectangle;
		}
	}
}
