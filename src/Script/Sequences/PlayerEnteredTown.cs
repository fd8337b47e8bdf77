/*
 * Greets the player on entering town. The player is snapped to whole pixels and steered toward
 * marker2 while a new NPC walks left from marker1. The NPC then steps down to marker2's row,
 * speaks two lines, walks to the house door marker and is removed.
 */
using System.Collections;
using Shipwreck.Entities;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.State;
using Shipwreck.Text;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Script.Sequences {
  class PlayerEnteredTown : IScriptedSequence {

    public IEnumerator Step() {
      var player = Player.Instance;
      // Whole-pixel coordinates let the one-pixel steps land exactly on marker2's X. At 100.5 with
      // a target of 100, the player would alternate between 99.5 and 100.5 and never stop.
      player.Position = player.Position.ToPoint().ToVector2();
      player.IsAnimatingInScript = true;
      var world = player.World;

      var marker1 = GameLayer.Instance.Map.Markers.Find(m => m.Id == "intro_npc_marker_1");
      var marker2 = GameLayer.Instance.Map.Markers.Find(m => m.Id == "intro_npc_marker_2");
      var markerDoor = GameLayer.Instance.Map.Markers.Find(m => m.Id == "town_house_6_exit");
      var npc = new NPC("npc_01");
      npc.Position = marker1.Position.ToVector2();
      npc.IsAnimatingInScript = true;
      npc.Facing = Direction.Left;
      world.Add(npc);

      // One frame passes with the NPC in the world before anything moves.
      yield return null;

      // The NPC's walk to marker2's X sets the length of this loop, and the player gets one step
      // per frame in the meantime.
      while (npc.Position.X > marker2.Position.X) {
        // X is matched first, then the player walks up until 16 pixels below marker2. If the NPC
        // reaches X first, the player stops wherever they are.
        if (player.Position.X > marker2.Position.X) {
          player.Facing = Direction.Left;
          player.Position.X--;
        }
        else if (player.Position.X < marker2.Position.X) {
          player.Facing = Direction.Right;
          player.Position.X++;
        }
        else if (player.Position.Y > marker2.Position.Y + 16) {
          player.Facing = Direction.Up;
          player.Position.Y--;
        }
        else {
          player.StopAnimating();
        }

        npc.Facing = Direction.Left;
        npc.Position.X -= 1;

        yield return null;
      }

      while (npc.Position.Y < marker2.Position.Y) {
        npc.Facing = Direction.Down;
        npc.Position.Y++;
        yield return null;
      }

      world.UpdateCollisionList(npc, marker1.Position.ToVector2());

      ScriptLayer.Instance.DisplayText(TextDB.GetText("npc_town_intro_1"));
      while (ScriptLayer.Instance.IsDisplayingText) { 
        yield return null;
      }

      ScriptLayer.Instance.DisplayText(TextDB.GetText("npc_town_intro_2"));
      while (ScriptLayer.Instance.IsDisplayingText) {
        yield return null;
      }

      while (npc.Position.X > markerDoor.Position.X) {
        npc.Facing = Direction.Left;
        npc.Position.X -= 1;
        yield return null;
      }

      // The NPC stops 2 pixels below the door marker's Y and is then removed from the world.
      while (npc.Position.Y > markerDoor.Position.Y + 2) {
        npc.Facing = Direction.Up;
        npc.Position.Y--;
        yield return null;
      }

      world.Remove(npc);

      player.IsAnimatingInScript = false;

    }
  }
}
