/*
 * Shows the controls screen in one of two layouts, chosen once at construction from the last input
 * type. For keyboard it shows one ControlMenuItem per input binding, in two columns; otherwise it
 * shows a controller picture. A back item is always added last, and it and the Escape or B/Back
 * shortcuts all remove the layer. In keyboard mode HandleInput ignores the state it is given. It
 * reads keys directly, handles column jumps itself and feeds the menu only Up, Down and Enter.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Menus;
using Shipwreck.Text;

namespace Shipwreck.Layers {
  internal class ControlsLayer : MenuLayer {
    private readonly AtlasTexture controls;
    private readonly SpriteFont font;
    private readonly SpriteFont guideFont;
    private readonly bool showingGamePad;

    private readonly Menu menu;

    public ControlsLayer() {
      font = FontDatabase.GetFont("dialog");
      guideFont = FontDatabase.GetFont("hud");

      menu = new Menu(font) {
        Position = new Point(20, 44),
        MarkerOffset = new Point(-11, 3)
      };

      if (Input.Input.LastInputType == LastInputType.Keyboard) {
        showingGamePad = false;

        // keyboard/mouse, draw the list of controls
        var inputs = Settings.InputBindings.Keys.ToArray();
        // The first four bindings fill the left column at x 0, 15 pixels per row. The rest start
        // again at row 0 in a second column at x 65.
        for (var i = 0; i < 4; i++) {
          menu.Items.Add(new ControlMenuItem(inputs[i], new Point(0, i * 15)));
        }
        for (var i = 4; i < inputs.Length; i++) {
          menu.Items.Add(new ControlMenuItem(inputs[i], new Point(65, (i - 4) * 15)));
        }
      } else {
        showingGamePad = true;
        controls = TextureDB.GetTexture("xbox_controls");
      }

      menu.Items.Add(new ActionMenuItem("back", new Point(0, 80), GoBack));
    }

    public override void Draw(IDrawer drawer) {
      base.Draw(drawer);

      drawer.DrawString(font, TextDB.GetText("controls").PlainText, new Vector2(88, 8), Color.White, Origin.Top, 0f, 1f, Mirror.None);

      if (showingGamePad) {
        drawer.DrawTexture(controls.Texture, new Vector2(88, 77), controls.SourceRectangle, Color.White, Origin.Center, 0f, 1f, Mirror.None);
      } else {
        drawer.DrawString(guideFont, TextDB.GetText("controls_guide").PlainText, new Vector2(88, 34), new Color(8, 55, 128), Origin.Top, 0f, 1f, Mirror.None);
      }

      menu.Draw(drawer);
    }

    public override void HandleInput(InputState input) {
      if (showingGamePad) {
        if (input.BJustPressed || input.BackJustPressed) {
          GoBack();
          return;
        }

        menu.HandleInput(input);
      } else {
        // Escape is ignored while the menu waits for a key, so a pending key capture is not cut
        // short by leaving the layer.
        if (!menu.IsListeningForKey && Input.Input.IsPressed(Keys.Escape)) {
          GoBack();
          return;
        }

        // With eight bindings there are nine items and Count / 2 is 4. Right moves items 0-3 to
        // 4-7, and Left below moves 4-7 back. The back item, at Count - 1, takes neither jump.
        if (!menu.IsListeningForKey && Input.Input.IsPressed(Keys.Right) && menu.CurrentItem < menu.Items.Count / 2) {
          menu.CurrentItem += 4;
          return;
        }

        if (!menu.IsListeningForKey && Input.Input.IsPressed(Keys.Left) && menu.CurrentItem >= 4 && menu.CurrentItem < menu.Items.Count - 1) {
          menu.CurrentItem -= 4;
          return;
        }

        // Enter is mapped to Start, so selecting an item works as it does on a controller.
        var menuInput = new InputState {
          UpJustPressed = Input.Input.IsPressed(Keys.Up),
          DownJustPressed = Input.Input.IsPressed(Keys.Down),
          StartJustPressed = Input.Input.IsPressed(Keys.Enter)
        };

        menu.HandleInput(menuInput);
      }
    }

    private void GoBack() => LayerManager.RemoveLayer(this);
  }
}
