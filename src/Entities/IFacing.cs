/*
 * Exposes the direction an entity is facing.
 */
namespace Shipwreck.Entities
{
	internal interface IFacing
	{
		Direction Facing { get; }
	}
}
