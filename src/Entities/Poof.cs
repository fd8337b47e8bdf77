/*
 * Short effect entity. Reset places it and restarts the poof animation from the start, OnStart
 * plays its sound, and Update advances the sprite and removes the entity once the animation
 * completes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Graphics;

namespace Shipwreck.Entities
{
	public class Poof : Entity
	{
		public readonly AnimatedSprite Sprite;

		public Poof()
		{
			Name = "Poof";
			// The maximum draw order draws it above other entities.
			DrawOrder = int.MaxValue;
			AtlasTexture texture = TextureDB.GetTexture("poof");
			Dictionary<string, AnimationData> animations = TextureDB.GetSpriteAnimations("poof");
			Sprite = new AnimatedSprite(texture.Texture)
			{
				Origin = new Point(8, 8)
			};
			Sprite.AddAnimations(animations, new Point(texture.SourceRectangle.X, texture.SourceRectangle.Y));
			Graphic = Sprite;
		}

		public override void OnStart()
		{
			Sfx.Play("poof");
			base.OnStart();
		}

		public void Reset(Vector2 position)
		{
			Position = position;
			Sprite.SetAnimation("poof", AnimationResetOption.ResetAlways);
		}

		public override void Update()
		{
			Sprite.Update();
			// Reset must have set an animation before the first Update, because CurrentAnimation
			// is read here.
			if (Sprite.CurrentAnimation.IsComplete)
			{
				World.Remove(this);
			}
		}
	}
}
