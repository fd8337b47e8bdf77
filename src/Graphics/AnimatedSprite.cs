/*
 * Holds a sprite's named animations and makes one of them current, so that the sprite's SourceRect
 * and Offset follow that animation's current frame. AddAnimations builds a fresh Animation for
 * each AnimationData entry and passes every frame's source rectangle through Translate with a
 * shift. SetAnimation chooses the current animation, may reset it, and applies its frame at once.
 * Update then advances the current animation on each call and copies the new frame onto the
 * sprite.
 */
namespace Shipwreck.Graphics
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Shipwreck.Content;
    using Shipwreck.Utility;

    public class AnimatedSprite : Sprite
    {
        public bool EnableAnimation = true;

        public Animation CurrentAnimation { get; private set; }
        public string CurrentAnimationName { get; private set; }

        private readonly Dictionary<string, Animation> animations = new Dictionary<string, Animation>();

        public AnimatedSprite(Texture2D texture) : base(texture)
        {
        }

        /// <summary>
        /// Names must be unique across every call, because Dictionary.Add throws ArgumentException
        /// when a name is already present. Each call creates new Animation objects, so sprites
        /// given the same data never share playback position.
        /// </summary>
        public void AddAnimations(Dictionary<string, AnimationData> animations, Point sourceRectShift)
        {
            foreach (var pair in animations)
            {
                var animation = new Animation(pair.Value);

                for (int i = 0; i < animation.Frames.Length; ++i)
                {
                    // The change lands in the new animation's own Frames array, not in the array
                    // held by the AnimationData.
                    animation.Frames[i].SourceRect = animation.Frames[i].SourceRect.Translate(sourceRectShift);
                }

                this.animations.Add(pair.Key, animation);
            }
        }

        public void RemoveAnimation(string name)
        {
            this.animations.Remove(name);
        }

        /// <summary>
        /// Sets the sprite animation to a named animation.
        /// </summary>
        /// <param name="name">The name of the animation to play.</param>
        public void SetAnimation(string name)
        {
            this.SetAnimation(name, AnimationResetOption.ResetIfNew);
        }

        /// <summary>
        /// CurrentAnimationName is stored before the lookup. An unknown name throws
        /// KeyNotFoundException, and by then the name has already changed.
        /// </summary>
        public void SetAnimation(string name, AnimationResetOption resetOption)
        {
            this.CurrentAnimationName = name;
            if (string.IsNullOrEmpty(name))
            {
                // Clearing the animation leaves SourceRect and Offset as they were, so the sprite
                // keeps showing its last frame.
                this.CurrentAnimation = null;
                return;
            }

            var animation = this.animations[name];
            switch(resetOption)
            {
                case AnimationResetOption.ResetIfNew:
                    // This is a reference comparison. Selecting the animation that is already
                    // playing keeps its progress, while switching to another one restarts it from
                    // frame 0.
                    if(animation != this.CurrentAnimation)
                    {
                        animation.Reset();
                    }

                    break;

                case AnimationResetOption.ResetAlways:
                    animation.Reset();
                    break;

                // Looping animations never report IsComplete, so this option never restarts them.
                case AnimationResetOption.ResetIfComplete:
                    if (animation.IsComplete)
                    {
                        animation.Reset();
                    }

                    break;
            }

            this.CurrentAnimation = animation;
            // The frame is applied right away, so the sprite shows the chosen animation even
            // before the next Update.
            this.SourceRect = this.CurrentAnimation.CurrentFrame.SourceRect;
            // Frames that have no Offset keep whatever Offset the sprite already had.
            if(this.CurrentAnimation.CurrentFrame.Offset.HasValue)
            {
                this.Offset = this.CurrentAnimation.CurrentFrame.Offset.Value;
            }
        }

        public override void Update()
        {
            // Setting EnableAnimation to false freezes the sprite on its current frame without
            // clearing the animation.
            if (EnableAnimation && this.CurrentAnimation != null)
            {
                this.CurrentAnimation.Update();
                this.UpdateToCurrentAnimationFrame();
            }
        }

        /// <summary>
        /// Assumes CurrentAnimation is not null. Call this after moving an animation's position
        /// directly, for example with Finish or Reset, so the sprite matches that position.
        /// </summary>
        public void UpdateToCurrentAnimationFrame()
        {
            this.SourceRect = this.CurrentAnimation.CurrentFrame.SourceRect;
            if (this.CurrentAnimation.CurrentFrame.Offset.HasValue)
            {
                this.Offset = this.CurrentAnimation.CurrentFrame.Offset.Value;
            }
        }
    }
}
