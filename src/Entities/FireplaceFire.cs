/*
 * Animated fire sprite drawn before entities at the default draw order, built from the
 * fireplace_fire texture and its animations. The map constructor centres it in the given bounds
 * and applies an optional rotation. Both constructors start the animation on a random frame.
 */
using Shipwreck.Graphics;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Entities
{
	class FireplaceFire : Entity
	{
		private readonly AnimatedSprite sprite;

		public FireplaceFire( Vector2 position )
		{
			DrawOrder = -1;
			Position = position;

			var texture = TextureDB.GetTexture("fireplace_fire");
			var anims = TextureDB.GetSpriteAnimations("fireplace_fire");

			sprite = new AnimatedSprite(texture.Texture) {Origin = new Point(8, 8)};
			// Animation frames are offset by the texture's source position within its sheet.
			sprite.AddAnimations(anims, new Point(texture.SourceRectangle.X, texture.SourceRectangle.Y));
			sprite.SetAnimation("default");

			Graphic = sprite;

			RandomizeFrame();
		}

		[MapConstructor]
		public FireplaceFire(string id, Rectangle bounds, [Optional(0f)] float rotation)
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
