/*
 * A scripted scene, run as a coroutine, in which the east town guard stops the player. Each yield
 * hands back control until the next step, and each dialog line waits until ScriptLayer stops
 * displaying text. The guard walks down to the player. If the mayor's permission marker is set,
 * the guard lets the player pass; otherwise the player is pushed back. Player and guard both stay
 * under script control until the end.
 */
using System.Collections;
using Shipwreck.Entities;
using Shipwreck.Layers;
using Shipwreck.State;
using Shipwreck.Text;

namespace Shipwreck.Script.Sequences
{
    internal class BlockPlayerEast : IScriptedSequence
    {
        #region Methods

        public IEnumerator Step()
        {
            var player = Player.Instance;
            var npc = player.World.FindEntity("town_guard_east") as NPC;
            // The start position is kept so the guard can walk back to exactly where it stood.
            var npcStart = npc.Position;

            player.IsAnimatingInScript = true;
            player.StopAnimating();
            npc.IsAnimatingInScript = true;
            ScriptLayer.Instance.DisplayText(TextDB.GetText("npc_guard_halt"));
            while (ScriptLayer.Instance.IsDisplayingText)
                yield return null;
            player.Facing = Direction.Up;
            player.StopAnimating();

            // The guard walks down one pixel per step until it is 16 pixels above the player. If
            // it is already that close, it does not move.
            while (npc.Position.Y < player.Position.Y - 16)
            {
                npc.Facing = Direction.Down;
                npc.Position.Y += 1;
                yield return null;
            }
            npc.StopAnimating();
            if (GameStateManager.CurrentState.CheckMarker("mayor_permission_to_head_east"))
            {
                ScriptLayer.Instance.DisplayText(TextDB.GetText("npc_guard_no_leave_1_day"));
                while (ScriptLayer.Instance.IsDisplayingText)
                    yield return null;
                ScriptLayer.Instance.DisplayText(TextDB.GetText("npc_guard_leave_east"));
                while (ScriptLayer.Instance.IsDisplayingText)
                    yield return null;
                ScriptLayer.Instance.DisplayText(TextDB.GetText("npc_guard_take_care"));
                while (ScriptLayer.Instance.IsDisplayingText)
                    yield return null;

                // Only Y changed on the way down, so returning to the start Y restores the guard's
                // full position.
                while (npc.Position.Y > npcStart.Y)
                {
                    npc.Facing = Direction.Up;
                    npc.Position.Y -= 1;
                    yield return null;
                }
                // The exit trigger is removed from both the map state and the live world.
                GameStateManager.CurrentState.MapState.EntityRemoved("east_exit_region_trigger");
                player.World.Remove(player.World.FindEntity("east_exit_region_trigger"));
            }
            else
            {
                if (GameStateManager.CurrentState.IsStormy) {
                    ScriptLayer.Instance.DisplayText(TextDB.GetText("npc_guard_no_leave_1_storm"));
                    while (ScriptLayer.Instance.IsDisplayingText)
                        yield return null;
                    ScriptLayer.Instance.DisplayText(TextDB.GetText("npc_guard_no_leave_2_storm"));
                    while (ScriptLayer.Instance.IsDisplayingText)
                        yield return null;
                } else {
                    ScriptLayer.Instance.DisplayText(TextDB.GetText("npc_guard_no_leave_1_day"));
                    while (ScriptLayer.Instance.IsDisplayingText)
                        yield return null;
                    ScriptLayer.Instance.DisplayText(TextDB.GetText("npc_guard_no_leave_2_day"));
                    while (ScriptLayer.Instance.IsDisplayingText)
                        yield return null;
                    ScriptLayer.Instance.DisplayText(TextDB.GetText("npc_guard_no_leave_3_day"));
                    while (ScriptLayer.Instance.IsDisplayingText)
                        yield return null;
                }

                // The player is pushed left one pixel per step, up to 16, while the guard walks
                // back. The loop ends when the guard is home, so if the guard walked only 10
                // pixels, the player moves only 10.
                int playerMove = 16;
                while (npc.Position != npcStart)
                {
                    if (playerMove > 0) {
                        player.Facing = Direction.Left;
                        player.Position.X -= 1;
                        playerMove--;
                    } else {
                        player.StopAnimating();
                    }
                    if (npc.Position.Y > npcStart.Y)
                    {
                        npc.Facing = Direction.Up;
                        npc.Position.Y -= 1;
                    }
                    yield return null;
                }
            }
            npc.Facing = Direction.Down;
            npc.StopAnimating();
            // Both entities leave script control, with the guard left facing down.
            npc.IsAnimatingInScript = false;
            player.IsAnimatingInScript = false;
        }

        #endregion
    }
}
