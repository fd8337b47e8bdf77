/*
 * Portal kinds: a plain portal, or stairs up or down.
 */
namespace Shipwreck.Entities
{
	public enum PortalType
	{
		Normal,
		StairsUp,
		StairsDown
	}
}
