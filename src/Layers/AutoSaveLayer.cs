/*
 * Shows a static notice screen: a heading and three explanation lines, all placed at x 88, with a
 * one-item menu below them. All input goes straight to that menu, whose only item calls
 * ShipwreckGame.FadeToGameLayers when chosen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Menus;
using Shipwreck.Text;

namespace Shipwreck.Layers {
  internal class AutoSaveLayer : MenuLayer {
    private readonly SpriteFont explanationFont;
    private readonly SpriteFont font;
    private readonly Menu menu;

    public AutoSaveLayer() {
      font = FontDatabase.GetFont("dialog");
      explanationFont = FontDatabase.GetFont("hud");

      menu = new Menu(font) {
        MarkerOffset = new Point(-11, 2)
      };

      // Continue is the sole item, so choosing it is the only thing input can do on this screen.
      menu.Items.Add(new ActionMenuItem("continue", new Point(20, 126), ShipwreckGame.FadeToGameLayers));
    }

    public override void Draw(IDrawer drawer) {
      base.Draw(drawer);

      drawer.DrawString(font, TextDB.GetText("auto_save_title").PlainText, new Vector2(88, 8), Color.White, Origin.Top, 0f, 1f, Mirror.None);

      // The explanation lines use the smaller font and sit 8 pixels apart, at y 40, 48 and 56,
      // below the heading at y 8.
      drawer.DrawString(explanationFont, TextDB.GetText("auto_save_1").PlainText, new Vector2(88, 40), Color.White, Origin.Top, 0f, 1f, Mirror.None);
      drawer.DrawString(explanationFont, TextDB.GetText("auto_save_2").PlainText, new Vector2(88, 48), Color.White, Origin.Top, 0f, 1f, Mirror.None);
      drawer.DrawString(explanationFont, TextDB.GetText("auto_save_3").PlainText, new Vector2(88, 56), Color.White, Origin.Top, 0f, 1f, Mirror.None);

      // The menu is drawn after the text, so its items and marker appear over anything drawn
      // before it.
      menu.Draw(drawer);
    }

    public override void HandleInput(InputState input) {
      menu.HandleInput(input);
    }
  }
}
