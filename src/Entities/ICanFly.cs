/*
 * Exposes whether an entity is currently flying.
 */
namespace Shipwreck.Entities
{
	internal interface ICanFly
	{
		bool IsFlying { get; }
	}
}
