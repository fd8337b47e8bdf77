/*
 * A scripted coroutine in which each yield of null waits one step. It fades out the music, plays
 * the collection cue, and lifts the presented item 16 pixels while a white overlay fades in over
 * 180 steps. It then shows the item's pickup text, refills health, waits for the cue to end, and
 * loads the target map at the given marker.
 */
namespace Shipwreck.Script.Sequences
{
    using System.Collections;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Shipwreck.Audio;
    using Shipwreck.Entities;
    using Shipwreck.Graphics;
    using Shipwreck.Layers;
    using Shipwreck.State;
    using Shipwreck.Text;
    using Shipwreck.Utility;

    class QuestItemCollectedSequence : IScriptedSequence
    {
        private readonly string itemName;
        private readonly string targetMap;
        private readonly string targetMarker;

        public QuestItemCollectedSequence(string itemName, string targetMap, string targetMarker)
        {
            this.itemName = itemName;
            this.targetMap = targetMap;
            this.targetMarker = targetMarker;
        }

        public IEnumerator Step()
        {
            Music.FadeOut();

            // start the "item collected" sfx
            var sfx = Sfx.GetCue("seal_collected");
            sfx.Play();

            // display the flash
            var whiteout = new Entity();
            var whiteoutRect = new RectangleGraphic(new Rectangle(0, 0, ShipwreckGame.ScreenWidth, ShipwreckGame.ScreenHeight));
            whiteout.Graphic = whiteoutRect;
            // The overlay is screen-sized and placed at the camera position, so it covers the
            // view.
            whiteout.Position = new Vector2(GameLayer.Instance.Camera.Position.X, GameLayer.Instance.Camera.Position.Y);
            // The overlay sits one draw order below the player, who is set to int.MaxValue next,
            // so the presented item stays above the white.
            whiteout.DrawOrder = int.MaxValue - 1;
            GameLayer.Instance.World.Add(whiteout);

            // show the item
            Player.Instance.DrawOrder = int.MaxValue;
            Player.Instance.StartPresentingItem(this.itemName);
            GameLayer.Instance.PresentingItemOffset = new Vector2(0, 0);

            // move it up
            var offsetTween = new Vector2Tween();
            // The loop below advances this tween and the colour tween once per step. The colour
            // tween runs for the same length, so it ends alongside the offset tween.
            offsetTween.Start(Vector2.Zero, new Vector2(0, 16), 180, ScaleFuncs.Linear);
            GameLayer.Instance.PresentingItemOffset = offsetTween.CurrentValue;

            // fade in whiteness
            var whiteoutTween = new ColorTween();
            whiteoutTween.Start(new Color(1, 1, 1, 0), new Color(1, 1, 1, 0.8f), 180, ScaleFuncs.Linear);
            whiteoutRect.FillColor = whiteoutTween.CurrentValue;

            // wait for that to finish
            while(offsetTween.State == TweenState.Running)
            {
                offsetTween.Update();
                GameLayer.Instance.PresentingItemOffset = offsetTween.CurrentValue;

                whiteoutTween.Update();
                whiteoutRect.FillColor = whiteoutTween.CurrentValue;
                yield return null;
            }

            // Sets the end value exactly once the tween stops running.
            GameLayer.Instance.PresentingItemOffset = new Vector2(0, 16);

            // display name
            ScriptLayer.Instance.Display.SuppressInputIndicator = true;
            ScriptLayer.Instance.DisplayText(TextDB.GetText(itemName + "_pickup"));

            int healthUpTime = 0;
            int waitTime = 180;
            // Runs at least 180 steps and keeps going while health is below maximum. healthUpTime
            // starts at 0, so 2 health is added on the first step and then every 10 steps.
            // Example: health 4 with max 10 rises at steps 1, 11 and 21, and the loop still waits
            // out all 180.
            while(waitTime-- > 0 || GameStateManager.CurrentState.Health < GameStateManager.CurrentState.HealthMax)
            {
                if(GameStateManager.CurrentState.Health < GameStateManager.CurrentState.HealthMax)
                {
                    if(--healthUpTime <= 0)
                    {
                        Sfx.Play("heart_up");
                        GameStateManager.CurrentState.Health += 2;
                        healthUpTime = 10;
                    }
                }

                yield return null;
            }

            // wait for cue
            while(sfx.State == SoundState.Playing)
            {
                yield return null;
            }

            ScriptLayer.Instance.Display.SuppressInputIndicator = false;
            // Restores the input indicator and resets the text display before the map change.
            ScriptLayer.Instance.Display.Reset();

            GameLayer.Instance.LoadMap(this.targetMap, this.targetMarker, Color.White);
        }
    }
}
