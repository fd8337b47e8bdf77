/*
 * Triggered when the player arrives holding all four seals. It records the trigger entities as
 * removed, sets the markers that place the mayor at the lighthouse and allow going north, walks a
 * new mayor left to the player's X, shows a line, and loads the overworld at the lighthouse
 * entrance.
 */
using System.Collections;
using Shipwreck.Entities;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.State;
using Shipwreck.Text;
using Microsoft.Xna.Framework;

namespace Shipwreck.Script.Sequences {
  internal class MayorRushToLighthouse : IScriptedSequence {

    public IEnumerator Step() {
      // Both one-shot triggers are recorded as removed before anything else, so they are stored as
      // gone however the scene ends.
      GameStateManager.CurrentState.MapState.EntityRemoved("player_entering_with_four_seals");
      GameStateManager.CurrentState.MapState.EntityRemoved("north_exit_region_trigger");

      GameStateManager.CurrentState.SetMarker("mayor_at_lighthouse");
      GameStateManager.CurrentState.SetMarker("mayor_permission_to_head_north");

      var player = Player.Instance;
      player.IsAnimatingInScript = true;
      player.Facing = Direction.Up;
      player.StopAnimating();

      var mayor = new NPC("mayor");
      mayor.Position = GameLayer.Instance.Map.Markers.Find(m => m.Id == "mayor_rush_start").Position.ToVector2();
      mayor.IsAnimatingInScript = true;
      mayor.Facing = Direction.Left;
      player.World.Add(mayor);

      // The mayor moves one pixel per frame and stops at the first X not greater than the
      // player's, then turns down to face them.
      while (mayor.Position.X > player.Position.X) {
        mayor.Facing = Direction.Left;
        --mayor.Position.X;
        yield return null;
      }

      mayor.Facing = Direction.Down;
      mayor.StopAnimating();

      ScriptLayer.Instance.DisplayText(TextDB.GetText("mayor_all_seals"));
      while (ScriptLayer.Instance.IsDisplayingText) {
        yield return null;
      }

      // Loading the map is the last step, and the player is never released here.
      GameLayer.Instance.LoadMap("overworld", "player_at_lighthouse");
    }

  }

}
