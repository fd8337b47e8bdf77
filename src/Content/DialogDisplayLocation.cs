/*
 * Two dialog placements, Top or Bottom, with Top as the default.
 */
namespace Shipwreck.Content
{
	public enum DialogDisplayLocation
	{
		Top,
		Bottom
	}
}
