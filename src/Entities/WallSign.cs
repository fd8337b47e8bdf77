/*
 * A readable wall sign. It can be used when the player's sprite collider overlaps a 7x2 strip just
 * below it while the player faces up. Using it looks up the text key and shows the result through
 * the script layer, and the debug view shades the strip.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.Physics;
using Shipwreck.Text;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
	class WallSign : Entity, IInteractable
	{
		readonly Rectangle interactableBounds;
		readonly string text;

		[MapConstructor]
		public WallSign(string id, Rectangle bounds, string text)
		{
			Mask = (int)Masks.Tiles;
			this.text = text;
			Name = id;
			// Position is the top-left corner of the bounds rather than its centre, and the
			// collider offset is measured from there.
			Position = new Vector2(bounds.X, bounds.Y);
			Collider = new RectangleCollider(new Rectangle(2, 1, 13, 8));
			var texture = Graphics.TextureDB.GetTexture("wall_sign");
			Graphic = new Graphics.Sprite(texture.Texture) { SourceRect = texture.SourceRectangle };

			// The strip starts 5 pixels in from the left edge and sits directly under the sign's
			// bottom edge.
			interactableBounds = new Rectangle(bounds.X + 5, bounds.Bottom, 7, 2);
		}

		public bool CanInteract(Player player)
		{
			return interactableBounds.Intersects(player.SpriteCollider.WorldBounds) && player.Facing == Direction.Up;
		}

		public override void DebugDraw(IDrawer drawer, Camera camera)
		{
			base.DebugDraw(drawer, camera);

			// Moves the strip into screen space by subtracting the camera position.
			var bounds = interactableBounds.Translate((-camera.Position).ToPoint());
			drawer.FillRectangle(bounds, Color.Gold.ColorWithAlpha(0.2f));
		}

		public void Interact()
		{
			ScriptLayer.Instance.DisplayText(TextDB.GetText(text));
		}
	}
}
