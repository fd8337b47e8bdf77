/*
 * Tracks playback through a sequence of frames. CurrentFrameIndex selects the frame, and
 * CurrentTime counts Update calls spent on it. A frame advances when CurrentTime reaches that
 * frame's Duration. A looping animation wraps back to frame 0, while a non-looping one stops on
 * its last frame with CurrentTime equal to that frame's duration.
 */
namespace Shipwreck.Graphics
{
    using Shipwreck.Content;

    public class Animation
    {
        public int CurrentFrameIndex;
        public int CurrentTime;
        public AnimationFrameData[] Frames;
        public bool Loop;

        public AnimationFrameData CurrentFrame
        {
            get
            {
                return this.Frames[this.CurrentFrameIndex];
            }
        }

        public int Duration
        {
            get
            {
                int duration = 0;
                foreach (var frame in this.Frames)
                {
                    duration += frame.Duration;
                }

                return duration;
            }
        }

        public bool IsComplete
        {
            get
            {
                // A looping animation is never complete, so Update never stops advancing it.
                if (this.Loop)
                {
                    return false;
                }

                return this.CurrentFrameIndex == this.Frames.Length - 1 && this.CurrentTime == this.CurrentFrame.Duration;
            }
        }

        public Animation(AnimationData data)
        {
            this.Loop = data.Loop;
            // Copying into a new array means that assigning entries in Frames never replaces the
            // entries in data.Frames.
            this.Frames = new AnimationFrameData[data.Frames.Length];
            for (int i = 0; i < data.Frames.Length; ++i)
            {
                this.Frames[i] = data.Frames[i];
            }
        }

        private Animation()
        {
        }

        public Animation Clone()
        {
            Animation anim = new Animation();
            anim.Loop = this.Loop;
            anim.Frames = new AnimationFrameData[this.Frames.Length];
            for (int i = 0; i < this.Frames.Length; i++)
            {
                anim.Frames[i] = Frames[i];
            }

            return anim;
        }

        public void Finish()
        {
            this.CurrentFrameIndex = this.Frames.Length - 1;
            this.CurrentTime = this.CurrentFrame.Duration;
        }

        public void Reset()
        {
            this.CurrentFrameIndex = 0;
            this.CurrentTime = 0;
        }

        /// <summary>
        /// Example with a non-looping animation whose frame durations are 3 and 2. Calls 1 to 3
        /// bring time to 3, which moves to frame 1 with time 0. Calls 4 and 5 bring time to 2,
        /// which completes the animation. After that, every call returns early, giving five calls
        /// in total, which equals Duration.
        /// </summary>
        public void Update()
        {
            if (this.IsComplete)
            {
                return;
            }

            this.CurrentTime++;
            if (this.CurrentTime == this.CurrentFrame.Duration)
            {
                // The index moves on unless a non-looping animation has just finished its last
                // frame. In that case the time stays equal to the duration so that IsComplete
                // holds.
                if (!this.IsComplete || this.Loop)
                {
                    if (!this.IsComplete)
                    {
                        this.CurrentTime = 0;
                    }

                    this.CurrentFrameIndex++;
                    if (this.Loop && this.CurrentFrameIndex == this.Frames.Length)
                    {
                        this.CurrentFrameIndex = 0;
                    }
                }
            }
        }
    }
}
