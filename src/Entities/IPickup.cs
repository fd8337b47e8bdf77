/*
 * Single method that an entity runs when it is picked up.
 */
namespace Shipwreck.Entities
{
	internal interface IPickup
	{
		void Pickup();
	}
}
