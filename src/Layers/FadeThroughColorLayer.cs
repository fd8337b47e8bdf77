/*
 * Covers the screen with CurrentColor while a tween moves FadeColor's alpha from opaque to clear
 * (FadeIn) or from clear to opaque (FadeOut) over FadeTime. Each fade waits WaitFrames updates
 * before the tween advances. An optional callback runs one update after the tween stops. The layer
 * blocks nothing, so the layers beneath keep drawing, updating and taking input.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Utility;
using System;

namespace Shipwreck.Layers {
  public class FadeThroughColorLayer : Layer {
    private const int WaitFrames = 5;

    private readonly ColorTween tween = new ColorTween();

    private bool callbackNextFrame;
    private Action onComplete;

    private int waitCountdown;

    public FadeThroughColorLayer() {
      BlockInput = BlockDraws = BlockUpdates = false;
    }

    /// <summary>
    /// When false, Update returns at once, freezing the wait, the tween and any pending callback.
    /// </summary>
    public bool Active = true;

    public bool IsFading => tween.State == TweenState.Running;

    public bool IsFadingOut { get; private set; }

    public Color CurrentColor = Color.Transparent;

    public Color FadeColor = Color.Black;

    /// <summary>
    /// Read only when a fade starts, so a change made mid-fade takes effect on the next fade.
    /// </summary>
    public int FadeTime = 30;

    public override void Draw(IDrawer drawer) {
      drawer.FillRectangle(new Rectangle(0, 0, ShipwreckGame.ScreenWidth, ShipwreckGame.ScreenHeight), CurrentColor);
    }

    public void FadeIn() => FadeIn(null);

    public void FadeIn(Action onComplete) {
      waitCountdown = WaitFrames;

      tween.Start(FadeColor, FadeColor.ColorWithAlpha(0), FadeTime, ScaleFuncs.Linear);
      // Set at once so the starting colour shows even before the first Update.
      CurrentColor = tween.CurrentValue;

      IsFadingOut = false;
      this.onComplete = onComplete;
      callbackNextFrame = false;
    }

    public void FadeOut() => FadeOut(null);

    public void FadeOut(Action onComplete) {
      waitCountdown = WaitFrames;

      tween.Start(FadeColor.ColorWithAlpha(0), FadeColor, FadeTime, ScaleFuncs.Linear);
      CurrentColor = tween.CurrentValue;

      IsFadingOut = true;
      this.onComplete = onComplete;
      callbackNextFrame = false;
    }

    public override void Update(float dt) {
      if (!Active) {
        return;
      }

      // Each FadeIn or FadeOut resets this countdown, so for the first five updates the tween
      // stays at its start colour.
      if (waitCountdown > 0) {
        waitCountdown--;
        return;
      }

      // The callback runs one update after the tween is seen stopped, so the final colour is drawn
      // once first. It is cleared before it runs, so it may start the next fade with its own.
      if (callbackNextFrame) {
        var callback = onComplete;
        onComplete = null;
        callbackNextFrame = false;
        callback();
      }

      if (tween.State == TweenState.Stopped) {
        if (onComplete != null && !callbackNextFrame) {
          callbackNextFrame = true;
        }
      } else {
        tween.Update();
      }

      CurrentColor = tween.CurrentValue;
    }
  }
}
