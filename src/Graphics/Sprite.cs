/*
 * Draws a region of a texture at the entity position plus Offset, minus the camera, passing tint,
 * origin, rotation, scale and mirroring to the drawer.
 */
using Shipwreck.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shipwreck.Graphics
{
	public class Sprite : Graphic
	{
		public Color Color = Color.White;
		public Mirror Mirror;
		public Point Origin;
		public float Rotation;
		public Vector2 Scale = Vector2.One;
		public Rectangle SourceRect;
		public Texture2D Texture;

		public Sprite(Texture2D texture)
		{
			Texture = texture;
			// SourceRect defaults to the whole texture, so a null texture throws here.
			SourceRect = new Rectangle(0, 0, Texture.Width, Texture.Height);
		}

        public override void Draw(IDrawer drawer, Camera camera)
		{
			drawer.DrawTexture(Texture, Entity.Position + Offset - camera.Position,
				SourceRect, Color, Origin.ToVector2(), Rotation, Scale, Mirror);
		}
	}
}
