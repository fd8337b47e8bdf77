/*
 * Watches one named entity and, once that entity's World becomes null, sends a trigger message,
 * records its own removal in the map state and removes itself.
 */
using Shipwreck.Graphics;
using Shipwreck.State;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Entities
{
	class EntityRemovedTrigger : Entity
	{
		private readonly string targetEntityName;
		private readonly string triggerSent;
		private Entity target;

		[MapConstructor]
		public EntityRemovedTrigger(string id, Rectangle bounds, string target, string triggerSent)
		{
			Name = id;
			Position = bounds.Center.ToVector2();
			targetEntityName = target;
			this.triggerSent = triggerSent;
		}

		public override void OnStart()
		{
			target = World.FindEntity(targetEntityName);
		}

		public override void Update()
		{
			// The target is looked up only in OnStart, so a name not found then leaves target null
			// and this trigger never fires.
			if( target != null && target.World == null )
			{
				SendMessage( Messages.Trigger, triggerSent );
				GameStateManager.CurrentState.MapState.EntityRemoved( Name );
				World.Remove( this );
			}
		}
	}
}
