/*
 * An invisible, inactive entity that starts a music track when a Trigger message carries its
 * trigger string.
 */
namespace Shipwreck.Entities
{
    using Audio;
    using Microsoft.Xna.Framework;
    using Utility;

    internal class MusicControl : Entity
    {
        private readonly string music;
        private readonly string trigger;

        [MapConstructor]
        public MusicControl(string id, Rectangle bounds, string trigger, string music)
        {
            this.Name = id;
            this.Position = bounds.Center.ToVector2();

            this.trigger = trigger;
            this.music = music;

            this.IsVisible = false;
            this.IsActive = false;
        }

        public override void OnMessageReceived(Entity sender, int messageId, object messageData)
        {
            if (messageId != Messages.Trigger)
            {
                return;
            }

            // messageData is cast to string; other message types returned above.
            if ((string)messageData == this.trigger)
            {
                Music.Play(this.music, true);
            }
        }
    }
}
