/*
 * A map target that turns arrow damage into a trigger message, and can optionally remove itself
 * after one hit and record that removal in the map state. Its Mask includes BreakableObject and
 * CollidableObjectHigh, which are both in an Arrow's sweep mask, so an arrow that reaches it takes
 * Arrow's breakable branch and sends the Damage message handled here. A Trigger message that
 * carries triggerReset sets IsActive to true again.
 */
#region Using Statements
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;
#endregion

namespace Shipwreck.Entities
{
	class ArrowTarget : Entity
	{
        private readonly string hitTriggerSent;
        private readonly bool oneTime;
        private readonly bool storeState;
	    private readonly string triggerReset;

        [MapConstructor]
		public ArrowTarget(string id, Rectangle bounds,
            [Optional("")] string hitTriggerSent,
            [Optional("")] string triggerReset,
            [Optional(false)] bool oneTime,
            [Optional(true)] bool storeState)
		{
            this.Name = id;
		    this.Position = bounds.Center.ToVector2();
			this.Mask = (int)(Masks.CollidableObjectHigh | Masks.BreakableObject);
            this.hitTriggerSent = hitTriggerSent;

            var texture = TextureDB.GetTexture("arrow_target_top");
			this.Graphic = new Sprite(texture.Texture)
			{
				Origin = new Point(8, 8),
				SourceRect = texture.SourceRectangle
			};
			
			// Through its ManualFilter, the box collider responds only to the Player.
			this.Collider = new ColliderList(new SpriteCollider(this.Graphic as Sprite),
				new RectangleCollider(new Rectangle(-6, -8, 11, 14))
			    {
			        ManualFilter = c => c.Entity is Player
			    });

		    this.triggerReset = triggerReset;
		    this.oneTime = oneTime;
		    this.storeState = storeState;
		}

	    public override void OnMessageReceived(Entity sender, int messageId, object messageData)
	    {
	        if (messageId == Messages.Damage && this.IsActive)
	        {
	            // Damage from any weapon other than an Arrow, or arriving while hitTriggerSent is
	            // empty, does nothing.
	            if (((DamageData) messageData).Weapon is Arrow && !string.IsNullOrEmpty(this.hitTriggerSent))
	            {
	                this.SendMessage(Messages.Trigger, this.hitTriggerSent);

	                if (this.oneTime)
	                {
	                    this.World.SpawnPoof(Position);
	                    World.Remove(this);

	                    // With storeState false, the removal is not recorded in the map state.
	                    if (this.storeState)
                            GameStateManager.CurrentState.MapState.EntityRemoved(this.Name);
	                }
	            }
	        }
            else if (messageId == Messages.Trigger)
	        {
	            if(!string.IsNullOrEmpty(this.triggerReset) && (string)messageData == this.triggerReset)
	                this.IsActive = true;
	        }
	    }
	}
}
