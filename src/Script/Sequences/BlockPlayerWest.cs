/*
 * A scripted scene, run as a coroutine, in which the west town guard stops the player. Each yield
 * hands back control until the next step, and each dialog line waits until ScriptLayer stops
 * displaying text. The guard walks up to the player and lines up with them. If the mayor's
 * permission marker is set, the guard steps aside; otherwise the player is pushed back. Player and
 * guard both stay under script control until the end.
 */
using System.Collections;
using Shipwreck.Entities;
using Shipwreck.Layers;
using Shipwreck.State;
using Shipwreck.Text;

namespace Shipwreck.Script.Sequences
{
    internal class BlockPlayerWest : IScriptedSequence
    {
        #region Methods

        public IEnumerator Step()
        {
            var player = Player.Instance;
            var npc = player.World.FindEntity("town_guard_west") as NPC;
            // The start position is kept so the return walk can end exactly there.
            var npcStart = npc.Position;

            player.IsAnimatingInScript = true;
            player.StopAnimating();
            npc.IsAnimatingInScript = true;
            ScriptLayer.Instance.DisplayText(TextDB.GetText("npc_guard_halt"));
            while (ScriptLayer.Instance.IsDisplayingText)
                yield return null;
            // The player turns down to face the guard, who comes from below.
            player.Facing = Direction.Down;
            player.StopAnimating();

            // The guard walks up one pixel per step until it is 16 pixels below the player.
            while (npc.Position.Y > player.Position.Y + 16)
            {
                npc.Facing = Direction.Up;
                npc.Position.Y -= 1;
                yield return null;
            }

            // The guard moves right while it is left of the player, then left while it is right of
            // them. Whichever side it starts on, it ends on the player's X.
            while (npc.Position.X < player.Position.X)
            {
                npc.Facing = Direction.Right;
                npc.Position.X += 1;
                yield return null;
            }

            while (npc.Position.X > player.Position.X)
            {
                npc.Facing = Direction.Left;
                npc.Position.X -= 1;
                yield return null;
            }
            npc.Facing = Direction.Up;
            npc.StopAnimating();
            if (GameStateManager.CurrentState.CheckMarker("mayor_permission_to_head_west"))
            {
                ScriptLayer.Instance.DisplayText(TextDB.GetText("npc_guard_no_leave_1_day"));
                while (ScriptLayer.Instance.IsDisplayingText)
                    yield return null;
                ScriptLayer.Instance.DisplayText(TextDB.GetText("npc_guard_leave_west"));
                while (ScriptLayer.Instance.IsDisplayingText)
                    yield return null;
                ScriptLayer.Instance.DisplayText(TextDB.GetText("npc_guard_take_care"));
                while (ScriptLayer.Instance.IsDisplayingText)
                    yield return null;

                // The guard retraces its route in reverse: first horizontally to the start X, then
                // down to the start Y, since it reached the player by moving up.
                while (npc.Position != npcStart)
                {
                    if (npc.Position.X < npcStart.X)
                    {
                        npc.Facing = Direction.Right;
                        npc.Position.X += 1;
                    }
                    else if (npc.Position.X > npcStart.X)
                    {
                        npc.Facing = Direction.Left;
                        npc.Position.X -= 1;
                    }
                    else if (npc.Position.Y < npcStart.Y)
                    {
                        npc.Facing = Direction.Down;
                        npc.Position.Y += 1;
                    }
                    yield return null;
                }
                // The exit trigger is removed from both the map state and the live world.
                GameStateManager.CurrentState.MapState.EntityRemoved("west_exit_region_trigger");
                player.World.Remove(player.World.FindEntity("west_exit_region_trigger"));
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

                // The player is pushed up one pixel per step, up to 16, while the guard retraces
                // its route. The loop ends when the guard is home, so a short guard walk also
                // shortens the push.
                int playerMove = 16;
                while (npc.Position != npcStart)
                {
                    if (playerMove > 0) {
                        player.Facing = Direction.Up;
                        player.Position.Y -= 1;
                        playerMove--;
                    } else {
                        player.StopAnimating();
                    }
                    // Each step moves the guard along only one axis, horizontal first, matching
                    // the return route above.
                    if (npc.Position.X < npcStart.X)
                    {
                        npc.Facing = Direction.Right;
                        npc.Position.X += 1;
                    }
                    else if (npc.Position.X > npcStart.X)
                    {
                        npc.Facing = Direction.Left;
                        npc.Position.X -= 1;
                    }
                    else if (npc.Position.Y < npcStart.Y)
                    {
                        npc.Facing = Direction.Down;
                        npc.Position.Y += 1;
                    }
                    yield return null;
                }
            }
            npc.Facing = Direction.Up;
            npc.StopAnimating();
            // Both entities leave script control, with the guard left facing up.
            npc.IsAnimatingInScript = false;
            player.IsAnimatingInScript = false;
        }

        #endregion
    }
}
