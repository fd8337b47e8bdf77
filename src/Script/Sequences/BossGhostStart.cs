/*
 * Opens the ghost boss fight. The player is frozen while two dialog lines play, the boss music
 * starts after the first line finishes, and the player is released after the second.
 */
using System.Collections;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Entities;
using Shipwreck.Layers;
using Shipwreck.Text;

namespace Shipwreck.Script.Sequences
{
    internal class BossGhostStart : IScriptedSequence
    {
        #region Methods

        public IEnumerator Step()
        {
            Player.Instance.IsAnimatingInScript = true;
            ScriptLayer.Instance.DisplayText(TextDB.GetText("ghost_boss_1"));
            // The box is placed at the bottom after each DisplayText call.
            ScriptLayer.Instance.Display.Location = DialogDisplayLocation.Bottom;
            while (ScriptLayer.Instance.IsDisplayingText)
                yield return null;

            Music.Play("hauntedlighthouse_boss");
            ScriptLayer.Instance.DisplayText(TextDB.GetText("ghost_boss_2"));
            ScriptLayer.Instance.Display.Location = DialogDisplayLocation.Bottom;
            while (ScriptLayer.Instance.IsDisplayingText)
                yield return null;
            Player.Instance.IsAnimatingInScript = false;
        }

        #endregion
    }
}
