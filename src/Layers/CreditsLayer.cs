/*
 * Plays the end credits: a bobbing ship between sky and water, with credit lines scrolling up one
 * pixel every six updates from just below the screen. Draw lays the lines out from the scroll
 * origin and fades each one in over a 30-pixel band. When the bottom of the list passes above y
 * 40, it starts a fade to black and fades out the music. A separate fade layer, added on top,
 * controls both methods: while it runs, text is hidden and scrolling paused. Once the fade-out
 * ends, Update clears every layer and shows the splash screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Audio;
using Shipwreck.Graphics;
using Shipwreck.Utility;

namespace Shipwreck.Layers {
  internal class CreditsLayer : GameLayer {
    private int moveFrame;
    private readonly Animation shipAnimation;
    private readonly AtlasTexture sky;
    private readonly AtlasTexture water;
    private readonly AtlasTexture ship;
    private readonly SpriteFont titleFont;
    private readonly SpriteFont textFont;
    /// <summary>
    /// Screen y of the first entry's slot. It starts at ScreenHeight and only ever decreases.
    /// </summary>
    private int y;
    private readonly FadeThroughColorLayer fadeLayer = new FadeThroughColorLayer();

    /// <summary>
    /// An entry with no text is a blank gap as tall as one title line.
    /// </summary>
    private class Entry {
      public bool isTitle;
      public string text;
    }

    private readonly System.Collections.Generic.List<Entry> entries = new System.Collections.Generic.List<Entry>{
      new Entry{
        isTitle = true,
        text = "Created   By"
      },
      new Entry{
        text = "Alex Morrow"
      },
      new Entry{
        text = "Sam Morrow"
      },
      new Entry(),
      new Entry{
        isTitle = true,
        text = "Art   By"
      },
      new Entry{
        text = "Jordan Pike"
      },
      new Entry(),
      new Entry{
        isTitle = true,
        text = "Audio   By"
      },
      new Entry{
        text = "Casey Reed"
      },
      new Entry{
        text = "of"
      },
      new Entry{
        text = "Harborlight Audio"
      },
      new Entry(),
      new Entry{
        isTitle = true,
        text = "Special   Thanks   To"
      },
      new Entry{
        text = "Morgan Morrow"
      },
      new Entry{
        text = "Riley Stone"
      },
      new Entry{
        text = "Taylor Finch"
      },
      new Entry{
        text = "Jamie Holt"
      },
      new Entry{
        text = "Quinn Archer"
      },
      new Entry{
        text = "Avery Brooks"
      },
      new Entry {
        text = "Drew Hale"
      },
      new Entry(),
      new Entry(),
      new Entry(),
      new Entry(),
      new Entry(),
      new Entry{
        isTitle = true,
        text = "Thanks   For   Playing"
      }
    };

    public CreditsLayer() {
      sky = TextureDB.GetTexture("credits_sky");
      water = TextureDB.GetTexture("credits_water");
      ship = TextureDB.GetTexture("ship_credits");

      shipAnimation = new Animation(TextureDB.GetSpriteAnimations("ship_credits")["bob"]);
      // Each frame rectangle is offset by the ship sprite's position in the atlas, so the frames
      // address the right region of the shared texture.
      for (var i = 0; i < shipAnimation.Frames.Length; i++) {
        shipAnimation.Frames[i].SourceRect = RectangleEx.Translate(shipAnimation.Frames[i].SourceRect, new Point(ship.SourceRectangle.X, ship.SourceRectangle.Y));
      }

      titleFont = FontDatabase.GetFont("credits");
      textFont = FontDatabase.GetFont("hud");
    }

    public override void Draw(IDrawer drawer) {
      drawer.DrawTexture(sky.Texture, Vector2.Zero, sky.SourceRectangle, Color.White);
      drawer.DrawTexture(ship.Texture, new Vector2(88, 4), shipAnimation.CurrentFrame.SourceRect, Color.White, Origin.Top, 0f, 1f, Mirror.None);
      drawer.DrawTexture(water.Texture, Vector2.Zero, water.SourceRectangle, Color.White);

      // if we're currently in the black fade we don't want to draw the text yet
      if (fadeLayer.IsFading) {
        return;
      }

      var r = 0;
      for (var i = 0; i < entries.Count; i++) {
        var entry = entries[i];

        if (!string.IsNullOrEmpty(entry.text)) {
          var font = entry.isTitle ? titleFont : textFont;

          // the extra space at the top of the title
          if (entry.isTitle) {
            // Titles get an extra line of their own height above them, so each title advances r by
            // two title lines.
            r += font.LineSpacing;
          }

          // determine opacity
          var color = Color.White;
          // Alpha rises with screen y: at y + r = 65 it is (15 / 30) * 255 = 127. Below 50 it is
          // 0, and at 80 or more it stays fully opaque.
          if ((y + r) < 50) {
            // hidden
            color.A = 0;
          } else if ((y + r) < 80) {
            // visible
            color.A = (byte)((((y + r) - 50) / (float)(80 - 50)) * 255);
          }

          drawer.DrawString(font, entry.text, new Vector2(88, y + r), color, Origin.Top, 0f, 1f, Mirror.None);

          r += font.LineSpacing;
        } else {
          r += titleFont.LineSpacing;
        }

        // After the last entry, r is the full height of the list, so this fires once the list's
        // bottom is above y 40. Draw returns early while a fade runs, so the fades are not
        // restarted partway through.
        if (i == entries.Count - 1 && (y + r) < 40) {
          fadeLayer.FadeTime = 30;
          fadeLayer.FadeOut();
          Music.FadeOut();
        }
      }
    }

    public override void OnAdded() {
      Music.Play("credits");

      y = ShipwreckGame.ScreenHeight;

      LayerManager.AddLayer(fadeLayer);
      fadeLayer.FadeIn();
    }

    public override void Update(float dt) {
      shipAnimation.Update();

      if (fadeLayer.IsFading) {
        return;
      }

      // IsFadingOut stays set after the tween stops, so reaching here means the fade to black has
      // finished.
      if (fadeLayer.IsFadingOut) {
        LayerManager.RemoveAllLayers();
        LayerManager.AddLayer(new SplashLayer());
        return;
      }

      moveFrame++;

      if (moveFrame >= 6) {
        y--;
        moveFrame = 0;
      }
    }
  }
}
