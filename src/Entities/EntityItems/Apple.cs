/*
 * Eating an apple: when current health differs from the maximum, it plays a sound, adds 2 health
 * and spends one apple; otherwise nothing changes, and it still returns the base result, false.
 */
using Shipwreck.Audio;
using Shipwreck.State;

namespace Shipwreck.Entities.EntityItems
{
    class Apple : EntityItem<Player>
    {
        /// <summary>
        /// Returns null in place of the base class's per-direction attack animation names.
        /// </summary>
        public override string GetAnimation(Direction direction)
        {
            return null;
        }

        public override bool Use()
        {
            if (GameStateManager.CurrentState.Health != GameStateManager.CurrentState.HealthMax)
            {
                Sfx.Play("eat_apple");

                GameStateManager.CurrentState.Health += 2;
                GameStateManager.CurrentState.Apples--;
            }
            return base.Use();
        }
    }
}
