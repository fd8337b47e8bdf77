/*
 * Byte-sized item kinds for drops; None, value 0, means nothing.
 */
namespace Shipwreck.Content
{
	public enum DropItem : byte
	{
		None,
		SmallKey,
		Apple,
		Bread,
		BigHeart,
		Coin,
		ArrowBundle,
		PieceOfHull,
		Map,
		Fossil
	}
}
