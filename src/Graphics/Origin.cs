/*
 * Nine anchor points, listed row by row from top-left to bottom-right.
 */
namespace Shipwreck.Graphics
{
	public enum Origin
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight
	}
}
