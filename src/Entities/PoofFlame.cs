/*
 * Flame effect that starts its animation at construction, advances it each frame and removes
 * itself when the animation completes. Unlike Poof, it has no Reset and no sound.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Content;
using Shipwreck.Graphics;

namespace Shipwreck.Entities
{
	internal class PoofFlame : Entity
	{
		public readonly AnimatedSprite Sprite;

		public PoofFlame(Vector2 position)
		{
			Name = "PoofFlame";
			Position = position;
			// The maximum draw order draws it above other entities.
			DrawOrder = int.MaxValue;
			AtlasTexture texture = TextureDB.GetTexture("flame_poof");
			Dictionary<string, AnimationData> animations = TextureDB.GetSpriteAnimations("flame_poof");
			Sprite = new AnimatedSprite(texture.Texture)
			{
				Origin = new Point(8, 8)
			};
			Sprite.AddAnimations(animations, new Point(texture.SourceRectangle.X, texture.SourceRectangle.Y));
			Sprite.SetAnimation("poof");
			Graphic = Sprite;
		}

		public override void Update()
		{
			Sprite.Update();
			if (Sprite.CurrentAnimation.IsComplete)
			{
				World.Remove(this);
			}
		}
	}
}
