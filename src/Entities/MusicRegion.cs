/*
 * Changes the music when the player enters or leaves a region, using RegionTriggerBase set up for
 * the player mask. While the game state is stormy, both handlers return before changing music and
 * before the base handling runs.
 */
namespace Shipwreck.Entities
{
    using Audio;
    using Microsoft.Xna.Framework;
    using State;

    internal class MusicRegion : RegionTriggerBase, IAlwaysUpdate
    {
        private readonly string musicOnEnter;
        private readonly string musicOnExit;

        [MapConstructor]
        public MusicRegion(
            string id,
            Rectangle bounds,
            string musicOnEnter,
            [Optional("")]
            string musicOnExit)
            : base(id, bounds, Masks.Player, false)
        {
            this.musicOnEnter = musicOnEnter;
            this.musicOnExit = musicOnExit;
        }

        protected override void OnEntityEnteredRegion(Entity e)
        {
            if (GameStateManager.CurrentState.IsStormy)
            {
                return;
            }

            // Entering always plays musicOnEnter, while leaving plays music only when musicOnExit
            // is set.
            Music.Play(this.musicOnEnter, true);
            
            base.OnEntityEnteredRegion(e);
        }

        protected override void OnEntityExitedRegion(Entity e)
        {
            if (GameStateManager.CurrentState.IsStormy)
            {
                return;
            }

            if (!string.IsNullOrEmpty(this.musicOnExit))
            {
                Music.Play(this.musicOnExit, true);
            }
            
            base.OnEntityExitedRegion(e);
        }
    }
}
