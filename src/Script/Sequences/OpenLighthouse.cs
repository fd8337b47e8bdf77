/*
 * Lighthouse opening scene, run with the camera, player and mayor under script control. The mayor
 * speaks, both turn up, and DoOpeningAnimation is stepped frame by frame: four seal sprites rise
 * from the player while a white overlay builds, the camera shakes, the overlay turns fully white,
 * and the door is removed under it before the overlay fades. The mayor then speaks again and
 * control is handed back.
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
  internal class OpenLighthouse : IScriptedSequence {

    public IEnumerator Step() {
      // The door's removal is stored in map state first, while the entity itself is removed later,
      // once the screen is white.
      GameStateManager.CurrentState.MapState.EntityRemoved("lighthouse_door");

      var player = Player.Instance;
      var mayor = player.World.FindEntity("mayor_at_lighthouse") as NPC;

      // The camera is held along with both characters and is released only after the last line.
      GameLayer.Instance.Camera.IsAnimatingInScript = true;
      player.IsAnimatingInScript = true;
      mayor.IsAnimatingInScript = true;

      player.Facing = Direction.Right;
      player.StopAnimating();
      mayor.Facing = Direction.Left;
      mayor.StopAnimating();

      ScriptLayer.Instance.DisplayText(TextDB.GetText("mayor_open_lighthouse"));
      while (ScriptLayer.Instance.IsDisplayingText) {
        yield return null;      
      }

      player.Facing = Direction.Up;
      player.StopAnimating();
      mayor.Facing = Direction.Up;
      mayor.StopAnimating();

      // Each MoveNext that returns true is one frame of the animation, and this loop yields a
      // frame for each, discarding the inner yielded values.
      var opening = DoOpeningAnimation();
      while (opening.MoveNext()) {
        yield return null;      
      }

      player.Facing = Direction.Right;
      player.StopAnimating();
      mayor.Facing = Direction.Left;
      mayor.StopAnimating();

      ScriptLayer.Instance.DisplayText(TextDB.GetText("mayor_go_inside"));
      while (ScriptLayer.Instance.IsDisplayingText) {
        yield return null;
      }

      player.Facing = Direction.Up;
      player.StopAnimating();

      player.IsAnimatingInScript = false;
      mayor.IsAnimatingInScript = false;

      GameLayer.Instance.Camera.IsAnimatingInScript = false;
    }

    /// <summary>
    /// Builds one seal sprite from the named texture, centred by an 8,8 origin, drawn just above
    /// the player at the player's position, and already added to the world.
    /// </summary>
    private Entity CreateSealPiece(string piece) {
      var entity = new Entity();

      var texture = TextureDB.GetTexture(piece);
      entity.Graphic = new Sprite(texture.Texture) {
        Origin = new Point(8, 8),
        SourceRect = texture.SourceRectangle
      };

      entity.DrawOrder = Player.Instance.DrawOrder + 1;
      entity.Position = Player.Instance.Position;

      GameLayer.Instance.World.Add(entity);

      return entity;
    }

    /// <summary>
    /// Each pass of each loop updates and then yields, so the animation advances once per outer
    /// frame.
    /// </summary>
    private IEnumerator DoOpeningAnimation() {
      yield return null;

      // Saved before StartPresentingItem and restored at the very end.
      var playerOriginalDrawOrder = Player.Instance.DrawOrder;
      Player.Instance.StartPresentingItem(null);
      
      var whiteout = new Entity();
      // Unlike the whiteout in MayorCongratulations, this one is exactly screen-sized and placed
      // at the camera position.
      var whiteoutRect = new RectangleGraphic(new Rectangle(0, 0, ShipwreckGame.ScreenWidth, ShipwreckGame.ScreenHeight));
      whiteout.Graphic = whiteoutRect;
      whiteout.Position = new Vector2(
        GameLayer.Instance.Camera.Position.X,
        GameLayer.Instance.Camera.Position.Y
      );
      whiteout.DrawOrder = int.MaxValue - 1;
      GameLayer.Instance.World.Add(whiteout);

      var seals = new [] {
        CreateSealPiece("quest_item_1"),
        CreateSealPiece("quest_item_2"),
        CreateSealPiece("quest_item_3"),
        CreateSealPiece("quest_item_4"),
      };

      var whiteoutTween = new ColorTween();
      // The overlay rises to 60% opacity over the same 200 frames the seals take to spread.
      whiteoutTween.Start(new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 0.6f), 200, ScaleFuncs.Linear);
      whiteoutRect.FillColor = whiteoutTween.CurrentValue;

      var sealTweens = new[] {
        new Vector2Tween(),
        new Vector2Tween(),
        new Vector2Tween(),
        new Vector2Tween()
      };

      // All seals start on the player and end 32 pixels above, at X offsets of -48, -16, +16 and
      // +48, giving four slots spaced 32 pixels apart.
      sealTweens[0].Start(Player.Instance.Position, new Vector2(Player.Instance.Position.X - 48, Player.Instance.Position.Y - 32), 200, ScaleFuncs.Linear);
      sealTweens[1].Start(Player.Instance.Position, new Vector2(Player.Instance.Position.X - 16, Player.Instance.Position.Y - 32), 200, ScaleFuncs.Linear);
      sealTweens[2].Start(Player.Instance.Position, new Vector2(Player.Instance.Position.X + 16, Player.Instance.Position.Y - 32), 200, ScaleFuncs.Linear);
      sealTweens[3].Start(Player.Instance.Position, new Vector2(Player.Instance.Position.X + 48, Player.Instance.Position.Y - 32), 200, ScaleFuncs.Linear);

      // Only the first seal tween is checked, which works because all four share the same
      // 200-frame length and start together.
      while (whiteoutTween.State == TweenState.Running || sealTweens[0].State == TweenState.Running) {
        whiteoutTween.Update();
        whiteoutRect.FillColor = whiteoutTween.CurrentValue;
        for (var i = 0; i < 4; ++i) {
          sealTweens[i].Update();
          seals[i].Position = sealTweens[i].CurrentValue;
        }
        yield return null;
      }

      // The shake starts as the overlay goes from 60% to full white over 30 frames, starting from
      // the tween's current colour so there is no jump.
      GameLayer.Instance.Camera.Shake(120);

      whiteoutTween.Start(whiteoutTween.CurrentValue, Color.White, 30, ScaleFuncs.Linear);
      whiteoutRect.FillColor = whiteoutTween.CurrentValue;

      while (whiteoutTween.State == TweenState.Running) {
        whiteoutTween.Update();
        whiteoutRect.FillColor = whiteoutTween.CurrentValue;
        yield return null;
      }

      // The door entity is removed and both sounds play while the screen is fully white.
      GameLayer.Instance.World.Remove(GameLayer.Instance.World.FindEntity("lighthouse_door"));
      Sfx.Play("item_appeared");
      Sfx.Play("town_door_opening");

      for (var i = 0; i < seals.Length; ++i) {
        GameLayer.Instance.World.Remove(seals[i]);
      }

      Player.Instance.StopPresentingItem();

      // The overlay then fades from white to clear over 120 frames and is removed.
      whiteoutTween.Start(Color.White, new Color(1f, 1f, 1f, 0f), 120, ScaleFuncs.Linear);
      whiteoutRect.FillColor = whiteoutTween.CurrentValue;
      while (whiteoutTween.State == TweenState.Running) {
        whiteoutTween.Update();
        whiteoutRect.FillColor = whiteoutTween.CurrentValue;
        yield return null;
      }

      GameLayer.Instance.World.Remove(whiteout);

      Player.Instance.DrawOrder = playerOriginalDrawOrder;
    }

  }

}
