/*
 * Tween over Color values, blending each channel with Color.Lerp.
 */
using Microsoft.Xna.Framework;

namespace Shipwreck.Utility
{
	public class ColorTween : Tween<Color>
	{
		public ColorTween()
			: base(Color.Lerp)
		{
		}
	}
}
