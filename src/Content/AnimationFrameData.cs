/*
 * One animation frame: a duration, an optional offset and a source rectangle.
 */
using Microsoft.Xna.Framework;

namespace Shipwreck.Content
{
	public struct AnimationFrameData
	{
		public int Duration;
		public Vector2? Offset;
		public Rectangle SourceRect;
	}
}
