/*
 * Sends the mayor home from partway to the lighthouse. The halfway marker is cleared and saved
 * first, a line is shown, and then the mayor walks, around the player if needed, down past the
 * bottom of the camera bounds. The mayor and both guards are then removed.
 */
using System.Collections;
using Shipwreck.Entities;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.State;
using Shipwreck.Text;
using Microsoft.Xna.Framework;

namespace Shipwreck.Script.Sequences {
  internal class MayorHeadHome : IScriptedSequence {

    public IEnumerator Step() {
      GameStateManager.CurrentState.ClearMarker("mayor_at_lighthouse_halfway");
      GameStateManager.SaveCurrentState();

      ScriptLayer.Instance.DisplayText(TextDB.GetText("mayor_heading_back"));
      while (ScriptLayer.Instance.IsDisplayingText) {
        yield return null;       
      }

      Player.Instance.IsAnimatingInScript = true;
      Player.Instance.StopAnimating();

      var mayor = GameLayer.Instance.World.FindEntity("mayor_at_lighthouse_halfway") as NPC;
      mayor.IsAnimatingInScript = true;

      // True whenever the player is less than 12 pixels right of the mayor. For example, with the
      // mayor at 100 and the player at 105, 105 < 112, so the mayor walks right to 121 before
      // heading down.
      if (mayor.Position.X >= Player.Instance.Position.X || Player.Instance.Position.X < mayor.Position.X + 12) {
        while (mayor.Position.X < Player.Instance.Position.X + 16) {
          mayor.Facing = Direction.Right;
          ++mayor.Position.X;
          yield return null;
        }
      }

      // Stops once the mayor is 16 pixels below the bottom edge of the camera's game bounds.
      while (mayor.Position.Y < GameLayer.Instance.Camera.GameBounds.Bottom + 16) {
        mayor.Facing = Direction.Down;
        ++mayor.Position.Y;
        yield return null;
      }

      // Both guards are looked up by id and removed together with the mayor.
      GameLayer.Instance.World.Remove(GameLayer.Instance.World.FindEntity("mayor_guard_left"));
      GameLayer.Instance.World.Remove(GameLayer.Instance.World.FindEntity("mayor_guard_right"));
      GameLayer.Instance.World.Remove(mayor);

      Player.Instance.IsAnimatingInScript = false;
    }

  }

}
