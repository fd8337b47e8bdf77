/*
 * Interaction contract: a check against the player, then the interaction itself.
 */
namespace Shipwreck.Entities
{
	internal interface IInteractable
	{
		bool CanInteract( Player player );

		void Interact();
	}
}
