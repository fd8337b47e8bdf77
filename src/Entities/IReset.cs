/*
 * Single Reset method for objects that can be reset.
 */
namespace Shipwreck.Entities
{
	internal interface IReset
	{
		void Reset();
	}
}
