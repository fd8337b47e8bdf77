/*
 * An empty interface with no members, which types can implement as a tag.
 */
namespace Shipwreck.Entities.EntityItems
{
	public interface ISword
	{
	}
}
