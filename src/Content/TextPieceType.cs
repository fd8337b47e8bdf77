/*
 * Byte-sized kinds of text piece, from plain text to recorded times.
 */
namespace Shipwreck.Content
{
	public enum TextPieceType : byte
	{
		Plain,
		LineBreak,
		Special,
		InputKey,
		Numeric,
		HunterGalleryLastTime,
		HunterGalleryBestTime,
		HunterSwordLastTime,
		HunterSwordBestTime
	}
}
