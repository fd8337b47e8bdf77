/*
 * A pickup whose only effect, in OnPickedUp, is to add three to the current game state's arrow
 * count.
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
	class ArrowBundle : PickupItem
	{
		public ArrowBundle()
		{
			this.Name = "Arrow Bundle";

			var texture = TextureDB.GetTexture("arrow_bundle");
			this.Graphic = new Sprite(texture.Texture)
			{
				SourceRect = texture.SourceRectangle,
				Origin = new Point(8, 8)
			};

			// QueryCollider is a 12x12 box centred on the origin, alongside the sprite-shaped
			// collider.
			this.Collider = new ColliderList(this.spriteCollider = new SpriteCollider(this.Graphic as Sprite),
			     this.QueryCollider = new RectangleCollider(new Rectangle(-6, -6, 12, 12)));
		}

		protected override void OnPickedUp()
		{
			GameStateManager.CurrentState.Arrows += 3;
		}
	}
}
