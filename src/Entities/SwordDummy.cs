/*
 * Acts as a target that sends hitTriggerSent when a damage message arrives whose Weapon is a
 * sword, as long as IsActive is true. With oneTime it also spawns a poof and removes itself. With
 * storeState it records the removal in the map state so it stays gone on reload. A triggerReset
 * message sets IsActive back to true.
 */
using Shipwreck.Maps;
using Shipwreck.Physics;
using Shipwreck.Graphics;
using Shipwreck.State;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Entities
{
	internal class SwordDummy : Entity
	{
		private readonly string hitTriggerSent;
		private readonly bool oneTime;
		private readonly bool storeState;
		
		private readonly string triggerReset;

		[MapConstructor]
		public SwordDummy(string id, Rectangle bounds, [Optional("")] string hitTriggerSent, [Optional("")] string triggerReset, [Optional(false)] bool oneTime, [Optional(true)] bool storeState)
		{
			Name = id;
			Position = bounds.Center.ToVector2();
			// BreakableObject lets attacks hit it, and CollidableObjectLow makes it block movement.
			Mask = (int)(Masks.BreakableObject | Masks.CollidableObjectLow);
			this.hitTriggerSent = hitTriggerSent;

			var atlasTexture = TextureDB.GetTexture("sword_dummy");
			Graphic = new Sprite(atlasTexture.Texture) 
			{ 
				Origin = new Point(8, 8), 
				SourceRect = atlasTexture.SourceRectangle 
			};

			// The inner 8x12 box collides only with the Player through ManualFilter; other
			// entities meet only the sprite-shaped collider.
			Collider = new ColliderList(
					new SpriteCollider((Graphic) as Sprite), 
					new RectangleCollider(new Rectangle(-4, -8, 8, 12))
					{
						ManualFilter = c => c.Entity is Player
					});
			this.triggerReset = triggerReset;
			this.oneTime = oneTime;
			this.storeState = storeState;
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			if (messageId == Messages.Damage && IsActive)
			{
				// With an empty hitTriggerSent, sword hits do nothing at all, not even the
				// one-time removal; non-sword damage is also ignored.
				if (((DamageData) messageData).Weapon is EntityItems.ISword && !string.IsNullOrEmpty(hitTriggerSent))
				{
					SendMessage(Messages.Trigger, hitTriggerSent);
					if (oneTime)
					{
						World.SpawnPoof(Position);
						World.Remove(this);
						if (storeState)
							GameStateManager.CurrentState.MapState.EntityRemoved(Name);
					}
				}
			}
			else if (messageId == Messages.Trigger)
			{
				if (!string.IsNullOrEmpty(triggerReset) && (string) messageData == triggerReset)
				{
					IsActive = true;
				}
			}
		}
	}
}
