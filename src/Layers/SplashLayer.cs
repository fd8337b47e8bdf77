/*
 * Shows the splash logo on a white clear colour under a full-screen overlay whose colour is
 * tweened. After 30 updates the white overlay fades to transparent over a tween of length 60, then
 * holds for 180 updates. Game state is then initialised and the overlay fades to black over 60,
 * holds for 30 more updates, and the layer is replaced by the main menu. Removing the layer
 * restores the black clear colour.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Layers
{
    class SplashLayer : Layer
    {
        readonly AtlasTexture logo;
        int pauseTimer = 180;
        int startTimer = 30;

        readonly ColorTween tween = new ColorTween();

        public SplashLayer()
        {
            ShipwreckGame.Instance.ClearColor = Color.White;
            logo = TextureDB.GetTexture("brushfirelogo");
        }

        public override void Draw(IDrawer drawer)
        {
            drawer.DrawTexture(logo.Texture, new Vector2(88, 82), logo.SourceRectangle, Color.White, Origin.Center, 0, 1,
                Mirror.None);

            drawer.FillRectangle(new Rectangle(0, 0, ShipwreckGame.ScreenWidth, ShipwreckGame.ScreenHeight), tween.CurrentValue);
        }

        public override void OnAdded()
        {
            tween.Start(Color.White, Color.White.ColorWithAlpha(0), 60, ScaleFuncs.Linear);
            base.OnAdded();
        }

        public override void OnRemoved(bool isGameQuitting)
        {
            ShipwreckGame.Instance.ClearColor = Color.Black;
            base.OnRemoved(isGameQuitting);
        }

        public override void Update(float dt)
        {
            startTimer--;

            if (startTimer > 0)
            {
                return;
            }

            tween.Update();

            if (tween.State == TweenState.Stopped)
            {
                // The pause counts down only once the current tween has stopped.
                pauseTimer--;

                if (pauseTimer <= 0)
                {
                    // An opaque overlay marks the end of the fade to black; a transparent one
                    // means the first fade has just ended.
                    if (tween.CurrentValue.A == 255)
                    {
                        LayerManager.RemoveLayer(this);
                        LayerManager.AddLayer(new MainMenuLayer());
                    }
                    else
                    {
                        GameStateManager.Init();

                        tween.Start(Color.Black.ColorWithAlpha(0), Color.Black, 60, ScaleFuncs.Linear);
                        pauseTimer = 30;
                    }
                }
            }
        }
    }
}
