/*
 * Entity with a sprite that is notified while falling into a hole and after falling in.
 */
using Shipwreck.Graphics;

namespace Shipwreck.Entities
{
	internal interface ICanFallInHoles
	{
		Sprite Sprite { get; }

		void OnFallingDownHole();
		void OnFellInHole();
	}
}
