/*
 * Contract for a usable entity item: Use, HoldDown, Release and ForceStop drive it, while flags
 * limit walking, turning and input.
 */
using Shipwreck.Entities;

namespace Shipwreck.Entities.EntityItems
{
	public interface IEntityItem : IAlwaysUpdate
	{
		bool CanChangeDirectionWhileUsing { get; }
		bool CanWalkWhileUsing            { get; }
		bool IsInUse                      { get; }
		bool NeedsJustPressed             { get; }

		void   ForceStop();
		string GetAnimation( Direction direction );
		bool   HoldDown();
		void   Release();
		bool   Use();
	}
}
