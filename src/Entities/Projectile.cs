/*
 * Base for always-flying entities that remove themselves once their collider leaves the camera's
 * game bounds. Shield hits do nothing unless overridden.
 */
using Shipwreck.Entities.EntityItems;
using Shipwreck.Layers;

namespace Shipwreck.Entities
{
	internal abstract class Projectile : Entity, ICanFly
	{
		public bool IsFlying
		{
			get { return true; }
		}

		public virtual void HitShield(Shield shield)
		{
		}

		public override void Update()
		{
			if (!Collider.WorldBounds.Intersects(GameLayer.Instance.Camera.GameBounds))
			{
				World.Remove(this);
			}
			base.Update();
		}
	}
}
