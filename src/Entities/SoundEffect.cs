/*
 * An invisible map-placed entity that plays its sound when it receives a Trigger message whose
 * data equals its trigger name. For its first three updates it stays silent, so a trigger that
 * arrives right after creation plays nothing. A one-time instance, on its first matching trigger,
 * reports its removal to the map state and removes itself from the world, whether or not the sound
 * played.
 */
using Shipwreck.Audio;
using Shipwreck.State;
using Microsoft.Xna.Framework;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    class SoundEffect : Entity, IAlwaysUpdate
    {
        readonly string sound;
        readonly string triggerPlay;
        readonly bool oneTime;

        /// <summary>
        /// Counts down once per update and stops at zero. Sounds play only after it reaches zero.
        /// </summary>
        int delay = 3;

        [MapConstructor]
        public SoundEffect(string id, Rectangle bounds, string sound, string triggerPlay, bool oneTime = false)
            : base()
        {
            this.Name = id;
            this.Position = bounds.Center.ToVector2();

            this.sound = sound;
            this.triggerPlay = triggerPlay;
            this.oneTime = oneTime;
        }

        public override void OnMessageReceived(Entity sender, int messageId, object messageData)
        {
            if (messageId == Messages.Trigger && ((string)messageData == this.triggerPlay))
            {
                if (this.delay <= 0)
                {
                    Sfx.Play(this.sound);
                }

                // One-time removal happens even while the delay is still running, so a trigger
                // that arrives too early uses the instance up without any sound.
                if (this.oneTime)
                {
                    GameStateManager.CurrentState.MapState.EntityRemoved(this.Name);
                    this.World.Remove(this);
                }
            }
        }

        public override void Update()
        {
            if (this.delay > 0)
            {
                this.delay--;
            }
        }
    }
}
