using Microsoft.Xna.Framework;

namespace Shipwreck.Utility
{
	public static class ColorEx
	{
		/// <summary>
		/// Same RGB with alpha 0..1 (not premultiplied; the drawer blends non-premultiplied).
		/// </summary>
		public static Color ColorWithAlpha(this Color color, float alpha)
		{
			return new Color(color, alpha);
		}
	}
}
