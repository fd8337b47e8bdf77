/*
 * Opening scene. The player is held in the wake-up-on-beach pose while two ghost lines show at the
 * bottom of the screen. Then the storm music starts, the HUD and fade layers switch on, and the
 * wake-up animation plays. Control returns with the player facing right, and the
 * introduction_played marker is set.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Entities;
using Shipwreck.Layers;
using Shipwreck.State;
using Shipwreck.Text;

namespace Shipwreck.Script.Sequences {
  internal class Introduction : IScriptedSequence {
    public IEnumerator Step() {
      var fade = LayerManager.FindLayerByType<FadeThroughColorLayer>();
      var hud = LayerManager.FindLayerByType<HudLayer>();
      var player = Player.Instance;
      player.IsAnimatingInScript = true;
      player.AnimatedSprite.SetAnimation("wake-up-on-beach");

      var script = ScriptLayer.Instance;
      script.Display.Location = DialogDisplayLocation.Bottom;
      script.DisplayText(TextDB.GetText("ghost_intro_1"));
      while (script.IsDisplayingText) {
        yield return null;
      }

      script.DisplayText(TextDB.GetText("ghost_intro_2"));
      while (script.IsDisplayingText) {
        yield return null;
      }

      Music.Play("storm");

      hud.Active = true;
      fade.Active = true;
      while (fade.IsFading) {
        yield return null;
      }

      // The animation is set again once the fade has finished, and the loop below waits until it
      // reports complete before the player is released.
      player.AnimatedSprite.SetAnimation("wake-up-on-beach");

      while (!player.AnimatedSprite.CurrentAnimation.IsComplete) {
        yield return null;
      }

      player.IsAnimatingInScript = false;
      player.Facing = Direction.Right;
      GameStateManager.CurrentState.SetMarker("introduction_played");
    }
  }
}
