/*
 * Break effect shown when a pot is destroyed. Reset moves it and restarts the default animation,
 * and Update advances the sprite and removes the entity once the animation completes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Content;
using Shipwreck.Graphics;

namespace Shipwreck.Entities
{
	internal class PotBreak : Entity
	{
		public readonly AnimatedSprite Sprite;

		public PotBreak()
		{
			Name = "PotBreak";
			// The maximum draw order draws it above other entities.
			DrawOrder = int.MaxValue;
			AtlasTexture texture = TextureDB.GetTexture("vasebreak");
			Dictionary<string, AnimationData> animations = TextureDB.GetSpriteAnimations("vasebreak");
			Sprite = new AnimatedSprite(texture.Texture)
			{
				Origin = new Point(8, 8)
			};
			Sprite.AddAnimations(animations, new Point(texture.SourceRectangle.X, texture.SourceRectangle.Y));
			Graphic = Sprite;
		}

		public void Reset(Vector2 position)
		{
			Position = position;
			Sprite.SetAnimation("default", AnimationResetOption.ResetAlways);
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
