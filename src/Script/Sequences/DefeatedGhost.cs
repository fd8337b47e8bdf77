/*
 * The ending scene after the ghost boss is beaten. It grants the quest-complete achievement
 * through Steam and lets the player's current action finish. It then shakes the camera, shows the
 * defeat line and fades the boss out. Finally it loads the overworld at the lighthouse exit and
 * sets up a storm scene there with the mayor. The player is left hidden and under script control
 * when it ends.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Entities;
using Shipwreck.Layers;
using Shipwreck.Text;
using Shipwreck.Graphics;
using Shipwreck.Content;
using Shipwreck.State;

namespace Shipwreck.Script.Sequences
{
    internal class DefeatedGhost : IScriptedSequence
    {
        #region Methods

        public IEnumerator Step()
        {
            Steam.GrantAchievement("ACHIEVEMENT_QUEST_COMPLETE");
            Music.FadeOut();
            // Until the current animation and any item in use are complete, this loop updates them
            // itself each step. An action already under way plays out before the player is locked
            // and stopped.
            while ((Player.Instance.AnimatedSprite.CurrentAnimation != null && !Player.Instance.AnimatedSprite.CurrentAnimation.IsComplete) ||
                (Player.Instance.ItemA != null && Player.Instance.ItemA.IsInUse) ||
                (Player.Instance.ItemB != null && Player.Instance.ItemB.IsInUse))
            {
                if (Player.Instance.AnimatedSprite.CurrentAnimation != null)
                    Player.Instance.AnimatedSprite.Update();

                if (Player.Instance.ItemA != null && Player.Instance.ItemA.IsInUse)
                    (Player.Instance.ItemA as Entities.EntityItems.EntityItem<Player>).Update();
                if (Player.Instance.ItemB != null && Player.Instance.ItemB.IsInUse)
                    (Player.Instance.ItemB as Entities.EntityItems.EntityItem<Player>).Update();
                yield return null;
            }
            Player.Instance.IsAnimatingInScript = true;
            Player.Instance.StopAnimating();

            var ghost = GameLayer.Instance.World.FindEntity("boss_ghost");
            var bossSprite = ghost.Graphic as Sprite;
            GameLayer.Instance.Camera.Shake(int.MaxValue);

            yield return null;
            ScriptLayer.Instance.DisplayText(TextDB.GetText("ghost_defeat"));
            while (ScriptLayer.Instance.IsDisplayingText)
                yield return null;

            while (bossSprite.Color.A > 0)
            {
                // Alpha drops by 2 per step, clamped at 0. From 255 this takes 128 steps: 255,
                // 253, ... 1, then 0.
                bossSprite.Color.A = (byte)Math.Max(bossSprite.Color.A - 2, 0);
                yield return null;
            }
            // The new map's scene is set up in the callback passed to LoadMap, which is also where
            // the mayor is looked up.
            GameLayer.Instance.LoadMap("overworld", "hauntedlighthouse_exit", Color.White, () =>
            {
                GameLayer.Instance.UpdateStormLayer(true);
                // Tile layers marked as storm-only are switched on and made visible.
                foreach (var layer in GameLayer.Instance.TileLayers)
                {
                    if (layer.Value.layerData.OnlyDuringStorm)
                        layer.Value.IsActive = layer.Value.IsVisible = true;
                }
                GameLayer.Instance.Camera.Shake(int.MaxValue);
                Music.Stop();
                var player = Player.Instance;
                player.IsVisible = false;
                player.IsAnimatingInScript = true;
                // The player is hidden and moved 8 pixels up while under script control.
                player.Position.Y -= 8;
                player.StopAnimating();
                var mayor = GameLayer.Instance.World.FindEntity("mayor_at_lighthouse") as NPC;
                mayor.Facing = Direction.Up;
                mayor.IsAnimatingInScript = true;
                mayor.StopAnimating();
            });
        }

        #endregion
    }
}
