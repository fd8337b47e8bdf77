/*
 * Builds the options screen as a Menu whose items are bound to Settings values. Each item's
 * callback writes the new value and applies it right away, for example switching full screen or
 * setting a volume. The layer is closed by the "back" item or by Back or B, and both paths go
 * through GoBack to remove it. OnRemoved then calls Settings.Save.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Menus;

namespace Shipwreck.Layers
{
	class OptionsLayer : MenuLayer
	{
		readonly SpriteFont font;
		readonly Menu menu;

		public OptionsLayer()
		{
			font = FontDatabase.GetFont("dialog");
			// Rows are spaced 15 pixels apart, and each y step follows the item it positions.
			menu = new Menu(font) {Position = new Point(20, 34), MarkerOffset = new Point(-11, 3)};

			int y = 0;

			menu.Items.Add(new ActionMenuItem("controls", new Point(0, y), () => LayerManager.AddLayer(new ControlsLayer())));
			y += 15;

			// The full-screen toggle is left out on Mac. y advances only inside this block, so the
			// next rows move up and leave no gap.
			if (!Constants.IsMac)
			{
				menu.Items.Add(new BoolMenuItem("full_screen", new Point(0, y),
				                                Settings.FullScreen,
				                                v =>
				                                	{
				                                		Settings.FullScreen = v;
				                                		ShipwreckGame.Instance.ChangeFullScreen();
				                                	}));
				y += 15;
			}

			menu.Items.Add(new BoolMenuItem("animate_text", new Point(0, y), Settings.AnimatedText, v => Settings.AnimatedText = v));
			y += 15;
			menu.Items.Add(new BoolMenuItem("animate_screens", new Point(0, y), Settings.AnimateScreens, v => Settings.AnimateScreens = v));
			y += 15;
			// Volume is an integer from 0 to 10 stored in Settings. The audio volume gets it as a
			// fraction, so 7 becomes 0.7.
			menu.Items.Add(new IntMenuItem("sfx_volume", new Point(0, y), Settings.SoundVolume, 0, 10, "{1}",
			                               v =>
			                               	{
			                               		Settings.SoundVolume = v;
												Audio.Sfx.Volume = v / 10.0f;
			                               	}));
			y += 15;
			menu.Items.Add(new IntMenuItem("music_volume", new Point(0, y), Settings.MusicVolume, 0, 10, "{1}",
			                               v =>
			                               	{
			                               		Settings.MusicVolume = v;
												Audio.Music.Volume = v / 10.0f;
			                               	}));
			y += 15;
			menu.Items.Add(new ActionMenuItem("back", new Point(0, y), GoBack));
		}

		public override void Draw(IDrawer drawer)
		{
			base.Draw(drawer);
			// Draw title
			drawer.DrawString(font, Text.TextDB.GetText("options").PlainText, new Vector2(88, 8), Color.White, Origin.Top);
			menu.Draw(drawer);
		}

		public override void HandleInput(InputState input)
		{
			if (input.BackJustPressed || input.BJustPressed)
			{
				Audio.Sfx.Play("menu_item_activate");
				GoBack();
			}
			else
			{
				menu.HandleInput(input);
			}
		}

		/// <summary>
		/// Saving here covers both ways of leaving the screen, and also the removal when the game
		/// quits.
		/// </summary>
		public override void OnRemoved(bool isGameQuitting)
		{
			Settings.Save();
			base.OnRemoved(isGameQuitting);
		}

		private void GoBack()
		{
			LayerManager.RemoveLayer(this);
		}
	}
}
