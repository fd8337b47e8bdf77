/*
 * Stencil usage: off, writing, or reading in negative or positive mode.
 */
namespace Shipwreck.Graphics
{
	public enum StencilMode
	{
		Off,
		Write,
		ReadNegative,
		ReadPositive
	}
}
