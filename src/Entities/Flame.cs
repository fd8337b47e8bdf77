/*
 * Animated flame sprite drawn before entities at the default draw order, built from the flame
 * texture and its animations. The map constructor centres it in its bounds and applies an optional
 * rotation. Each instance starts on a random frame.
 */
using Shipwreck.Graphics;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Entities
{
	class Flame : Entity
	{
		private readonly AnimatedSprite sprite;

		public Flame(Vector2 position)
		{
			DrawOrder = -1;
			Position = position;

			var texture = TextureDB.GetTexture("flame");
			var anims = TextureDB.GetSpriteAnimations("flame");

			sprite = new AnimatedSprite(texture.Texture) {Origin = new Point(8, 8)};
			// Animation frames are offset by the texture's source position within its sheet.
			sprite.AddAnimations(anims, new Point(texture.SourceRectangle.X, texture.SourceRectangle.Y));
			sprite.SetAnimation("default");

			Graphic = sprite;

			RandomizeFrame();
		}

		[MapConstructor]
		public Flame(string id, Rectangle bounds, [Optional(0f)] float rotation)
			: this(bounds.Center.ToVector2())
		{
			Name = id;

			sprite.Rotation = rotation;
		}

		public void RandomizeFrame()
		{
			sprite.CurrentAnimation.CurrentFrameIndex = Random.Next(0, sprite.CurrentAnimation.Frames.Length);
		}
	}
}
