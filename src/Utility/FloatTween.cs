/*
 * Tween over float values, interpolated linearly by MathHelper.Lerp.
 */
using Microsoft.Xna.Framework;

namespace Shipwreck.Utility
{
	public class FloatTween : Tween<float>
	{
		public FloatTween()
			: base(MathHelper.Lerp)
		{
		}
	}
}
