/*
 * Pairs a drop item kind with how many of it there are.
 */
using Shipwreck.Content;

namespace Shipwreck.Entities
{
	internal struct DropInfo
	{
		public int Count;
		public DropItem Item;
	}
}
