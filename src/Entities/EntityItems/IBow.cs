/*
 * An empty interface, declaring no members, that types can implement as a tag.
 */
namespace Shipwreck.Entities.EntityItems
{
	public interface IBow
	{
	}
}
