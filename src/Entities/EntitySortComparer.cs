/*
 * Orders entities by DrawOrder, then by vertical position, then by RuntimeId, so entities with
 * equal draw order sort top to bottom and ties still get a fixed order.
 */
using System.Collections.Generic;

namespace Shipwreck.Entities
{
	class EntitySortComparer : IComparer<Entity>
	{
		public int Compare(Entity e1, Entity e2)
		{
			if (ReferenceEquals(e1, e2))
				return 0;

			var compareResult = e1.DrawOrder.CompareTo(e2.DrawOrder);

			if (compareResult != 0)
				return compareResult;

			compareResult = e1.Position.Y.CompareTo(e2.Position.Y);

			if (compareResult != 0)
				return compareResult;

			return e1.RuntimeId.CompareTo(e2.RuntimeId);
		}
	}
}
