/*
 * Presents the big heart item, then fills the health display in steps of 2, with a sound for each
 * step. It stops once the display reaches HealthMax - 1 or more, then clears HealthIncreasing and
 * releases the player.
 */
using System.Collections;
using Shipwreck.Audio;
using Shipwreck.Entities;
using Shipwreck.Layers;
using Shipwreck.State;

namespace Shipwreck.Script.Sequences
{
    internal class HealthIncreaseSequence : IScriptedSequence
    {
        #region Methods

        public IEnumerator Step()
        {
            Player.Instance.IsAnimatingInScript = true;
            ScriptLayer.Instance.PresentItem("big_heart");
            while (ScriptLayer.Instance.IsDisplayingText)
                yield return null;

            int healthUpTime = 0;
            while (GameStateManager.CurrentState.HealthIncreaseDisplay < GameStateManager.CurrentState.HealthMax - 1)
            {
                // healthUpTime starts at 0, so the first step adds at once, and after that one
                // step is added every 10 updates. For example, with display 6 and max 8: 6 < 7, so
                // 2 is added to reach 8; then 8 < 7 is false and the loop ends.
                if (--healthUpTime <= 0)
                {
                    Sfx.Play("heart_up");
                    GameStateManager.CurrentState.HealthIncreaseDisplay += 2;
                    healthUpTime = 10;
                }
                yield return null;
            }

            GameStateManager.CurrentState.HealthIncreasing = false;
            Sfx.Play("health_increased");
            Player.Instance.IsAnimatingInScript = false;
        }

        #endregion
    }
}
