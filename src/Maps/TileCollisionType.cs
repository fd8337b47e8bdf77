/*
 * Byte-sized tile collision kinds: whole, half, low, block and AI variants.
 */
namespace Shipwreck.Maps
{
	public enum TileCollisionType : byte
	{
		None,
		Whole,
		Half,
		WholeLow,
		HalfLow,
		WholeBlock,
		HalfBlock,
		WholeAI,
		HalfAI
	}
}
