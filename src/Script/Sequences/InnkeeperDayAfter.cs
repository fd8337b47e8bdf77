/*
 * Plays a talk with the innkeeper only when the weather is not stormy. Both entities are put under
 * script control, the innkeeper walks left one pixel per frame until he is 16 pixels right of the
 * player, five text boxes play in turn, and he walks back to his start X. The trigger entity is
 * then recorded as removed in map state and taken out of the world.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Shipwreck.Entities;
using Shipwreck.Layers;
using Shipwreck.State;
using Shipwreck.Text;

namespace Shipwreck.Script.Sequences {

  internal class InnkeeperDayAfter : IScriptedSequence {

    public IEnumerator Step() {
      var state = GameStateManager.CurrentState;
      if (!state.IsStormy) {
        var player = Player.Instance;
        var innkeeper = player.World.FindEntity("innkeeper") as NPC;
        // Vector2 is a struct, so this holds a copy of the start point that the return walk can
        // aim for.
        var innkeeperStart = innkeeper.Position;

        player.IsAnimatingInScript = true;
        innkeeper.IsAnimatingInScript = true;
        player.StopAnimating();

        while (innkeeper.Position.X > player.Position.X + 16) {
          innkeeper.Facing = Direction.Left;          
          innkeeper.Position.X--;
          yield return null;          
        }
        innkeeper.StopAnimating();

        ScriptLayer.Instance.DisplayText(TextDB.GetText("innkeeper_slept_well"));
        while (ScriptLayer.Instance.IsDisplayingText) {
          yield return null;
        }

        // Shows innkeeper_day_after_1 through innkeeper_day_after_4, waiting for each box to close
        // before the next.
        for (var i = 1; i <= 4; ++i) {
          ScriptLayer.Instance.DisplayText(TextDB.GetText("innkeeper_day_after_" + i));
          while (ScriptLayer.Instance.IsDisplayingText) {
            yield return null;
          }
        }

        while (innkeeper.Position.X < innkeeperStart.X) {
          innkeeper.Facing = Direction.Right;
          innkeeper.Position.X++;
          yield return null;
        }

        player.IsAnimatingInScript = false;
        innkeeper.IsAnimatingInScript = false;

        state.MapState.EntityRemoved("innkeeper_day_after");
        player.World.Remove(player.World.FindEntity("innkeeper_day_after"));
      }
    }
  }
}
