/*
 * Storm-ending scene at the lighthouse. With the player hidden, a white rectangle fades in over 60
 * frames. While it is opaque, the storm layer, camera shake and storm-only tile layers are
 * switched off, and then it fades out again over 60 frames. The player reappears, walks down to
 * the mayor for four lines, and the mayor walks down out of the camera bounds and is removed.
 */
using System.Collections;
using Shipwreck.Audio;
using Shipwreck.Entities;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.State;
using Shipwreck.Text;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;

namespace Shipwreck.Script.Sequences {
  internal class MayorCongratulations : IScriptedSequence {

    public IEnumerator Step() {
      // The mayor's removal is recorded in map state before the scene plays, while the entity
      // itself stays in the world until the end.
      GameStateManager.CurrentState.MapState.EntityRemoved("mayor_at_lighthouse");

      var player = Player.Instance;
      player.IsVisible = false;
      player.IsAnimatingInScript = true;
      player.StopAnimating();
      
      var mayor = GameLayer.Instance.World.FindEntity("mayor_at_lighthouse") as NPC;
      mayor.Facing = Direction.Up;
      mayor.IsAnimatingInScript = true;
      mayor.StopAnimating();

      var timer = 45;
      while (timer-- > 0) {
        yield return null;
      }

      var whiteout = new Entity();
      // The rectangle is 276 by 264 and is placed 50 pixels up and left of the camera position, so
      // it overhangs the view on those sides.
      var whiteoutRect = new RectangleGraphic(new Rectangle(0, 0, 276, 264));
      whiteout.Graphic = whiteoutRect;
      whiteout.Position = new Vector2(
        GameLayer.Instance.Camera.Position.X - 50,
        GameLayer.Instance.Camera.Position.Y - 50
      );
      // This draw order puts the overlay above every entity with a lower draw order.
      whiteout.DrawOrder = int.MaxValue - 1;
      GameLayer.Instance.World.Add(whiteout);

      var whiteoutTween = new ColorTween();
      whiteoutTween.Start(new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 1f), 60, ScaleFuncs.Linear);
      // Each pass yields before Update, so the first frame shows the starting colour and the final
      // colour is shown for one extra frame after the tween stops.
      whiteoutRect.FillColor = whiteoutTween.CurrentValue;
      while (whiteoutTween.State == TweenState.Running) {
        yield return null;
        whiteoutTween.Update();
        whiteoutRect.FillColor = whiteoutTween.CurrentValue;
      }
      yield return null;

      // These switches happen while the screen is fully white, so the storm layers disappear
      // behind the overlay.
      GameLayer.Instance.UpdateStormLayer(false);
      GameLayer.Instance.Camera.StopShake();
      foreach (var layer in GameLayer.Instance.TileLayers) {
        if (layer.Value.layerData.OnlyDuringStorm) {
          layer.Value.IsActive = layer.Value.IsVisible = false;
        }
      }

      whiteoutTween.Start(new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 0f), 60, ScaleFuncs.Linear);
      whiteoutRect.FillColor = whiteoutTween.CurrentValue;
      while (whiteoutTween.State == TweenState.Running) {
        yield return null;
        whiteoutTween.Update();
        whiteoutRect.FillColor = whiteoutTween.CurrentValue;
      }
      yield return null;

      Music.Play("overworld");
      GameLayer.Instance.World.Remove(whiteout);

      timer = 45;
      while (timer-- > 0) {
        yield return null;
      }

      // The player is shown 45 frames after the overlay is removed, and moves 15 frames after
      // that.
      player.IsVisible = true;
      timer = 15;
      while (timer-- > 0) {
        yield return null;
      }


      // The player steps down one pixel per frame until reaching the mayor's Y, then turns right
      // to face the mayor.
      while (player.Position.Y < mayor.Position.Y) {
        player.Facing = Direction.Down;
        ++player.Position.Y;
        yield return null;
      }

      player.Facing = Direction.Right;
      player.StopAnimating();

      mayor.Facing = Direction.Left;
      mayor.StopAnimating();

      for (var i = 1; i <= 4; ++i) {
        ScriptLayer.Instance.DisplayText(TextDB.GetText("mayor_ghost_defeated_" + i));
        while (ScriptLayer.Instance.IsDisplayingText) {
          yield return null;
        }
      }

      // The mayor walks down until the point 16 pixels above their position falls outside the
      // camera's game bounds.
      while (GameLayer.Instance.Camera.GameBounds.Contains(new Point((int)mayor.Position.X, (int)mayor.Position.Y - 16))) {
        mayor.Facing = Direction.Down;
        ++mayor.Position.Y;
        yield return null;
      }

      GameLayer.Instance.World.Remove(mayor);

      player.Facing = Direction.Down;
      player.StopAnimating();
      player.IsAnimatingInScript = false;
    }

  }

}
