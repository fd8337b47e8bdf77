/*
 * Final departure scene. The captain steps down and is removed while the player steps left. A
 * mayor spawned at a dock marker walks down to the player's row and then left to stand beside them
 * for two lines. The player walks down into the boat, the boat drifts off under a fade, and the
 * game is marked beaten, saved, and handed over to the credits.
 */
using System.Collections;
using Shipwreck.Audio;
using Shipwreck.Entities;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.State;
using Shipwreck.Text;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Script.Sequences {
  internal class LeaveOnBoat : IScriptedSequence {

    public IEnumerator Step() {
      
      var player = Player.Instance;
      player.IsAnimatingInScript = true;
      player.StopAnimating();

      var captain = GameLayer.Instance.World.FindEntity("boat_captain") as NPC;
      captain.IsAnimatingInScript = true;
      captain.StopAnimating();

      var mayor = new NPC("mayor");
      mayor.IsAnimatingInScript = true;
      mayor.Position = GameLayer.Instance.Map.Markers.Find(m => m.Id == "mayor_dock_start").Position.ToVector2();
      GameLayer.Instance.World.Add(mayor);

      // Both entities move one pixel per frame for 16 frames, so the captain ends 16 pixels lower
      // and the player 16 pixels further left.
      for (var move = 16; move > 0; --move) {
        captain.Facing = Direction.Down;
        ++captain.Position.Y;
        player.Facing = Direction.Left;
        --player.Position.X;
        yield return null;
      }

      GameLayer.Instance.World.Remove(captain);

      ScriptLayer.Instance.DisplayText(TextDB.GetText("mayor_head_home_wait"));
      while (ScriptLayer.Instance.IsDisplayingText) {
        yield return null;
      }

      player.Facing = Direction.Up;
      player.StopAnimating();

      // Vertical first, then horizontal: the mayor reaches the player's row, then closes in from
      // the right to 16 pixels away.
      while (mayor.Position.Y < player.Position.Y) {
        mayor.Facing = Direction.Down;
        ++mayor.Position.Y;
        yield return null;
      }

      player.Facing = Direction.Right;
      player.StopAnimating();

      while (mayor.Position.X > player.Position.X + 16) {
        mayor.Facing = Direction.Left;
        --mayor.Position.X;
        yield return null;
      }

      mayor.Facing = Direction.Left;
      mayor.StopAnimating();

      player.Facing = Direction.Right;
      player.StopAnimating();

      for (int i = 1; i <= 2; ++i) {
        ScriptLayer.Instance.DisplayText(TextDB.GetText("mayor_head_home_" + i));
        while (ScriptLayer.Instance.IsDisplayingText) {
          yield return null;
        }
      }

      mayor.Facing = Direction.Down;
      mayor.StopAnimating();

      for (var move = 16; move > 0; --move) {
        player.Facing = Direction.Down;
        ++player.Position.Y;
        yield return null;
      }

      // The player entity leaves the world here, and only the boat is moved from now on.
      GameLayer.Instance.World.Remove(player);

      var boat = GameLayer.Instance.World.FindEntity("boat") as Boat;
      boat.SailingAway = true;
      // Sixty frames at 0.5 left and 0.1 down move the boat 30 pixels left and 6 pixels down
      // before the fade begins.
      var sailingTime = 60;
      while (sailingTime-- > 0) {
        boat.Position.X -= 0.5f;
        boat.Position.Y += 0.1f;
        yield return null;
      }

      Music.FadeOut();

      var fadeOut = new FadeThroughColorLayer();
      fadeOut.FadeTime = 60;
      LayerManager.AddLayer(fadeOut);
      fadeOut.FadeOut();

      // The boat keeps drifting at the same rate for as long as the new fade layer reports that it
      // is fading.
      while (fadeOut.IsFading) {
        boat.Position.X -= 0.5f;
        boat.Position.Y += 0.1f;
        yield return null;
      }

      Steam.GrantAchievement("ACHIEVEMENT_ON_A_BOAT");
      GameStateManager.CurrentState.SetMarker("beat_the_game");
      GameStateManager.SaveCurrentState();
      // The marker is set and saved before every layer is dropped, and the credits layer then
      // becomes the only layer.
      LayerManager.RemoveAllLayers();    
      LayerManager.AddLayer(new CreditsLayer());

    }

  }

}
