using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Audio;
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Menus;
using Shipwreck.State;
using Shipwreck.Text;

namespace Shipwreck.Layers
{
	class GameOverLayer : Layer
	{
		readonly AtlasTexture background;
		readonly SpriteFont font;
		readonly Menu menu;

		public GameOverLayer()
		{
			//save the state of the game, this is where it stops
			GameStateManager.CurrentState.Health = 6;
			// Health is set before saving so the stored state resumes at 6, not at the health the
			// player died with.
			GameStateManager.SaveCurrentState();

			//load stuff
			font = FontDatabase.GetFont("dialog");
			background = TextureDB.GetTexture("game_over_background");

			//create the game over menu
			menu = new Menu(font);

			menu.Position = new Point(45, 48);
			// Places the selection marker 11 left of and 3 below each item.
			menu.MarkerOffset = new Point(-11, 3);

			menu.Items.Add(new ActionMenuItem(
				"save_continue",
				new Point(0, 30),
				delegate
				{
					ShipwreckGame.PushGameLayers();
				}));

			menu.Items.Add(new ActionMenuItem(
				"save_exit",
				new Point(0, 45),
				delegate
				{
					// All layers are removed first so the main menu starts alone, not on top of
					// the game layers.
					LayerManager.RemoveAllLayers();
					Sfx.EnablePlaying = true;
					LayerManager.AddLayer(new MainMenuLayer());
				}));
		}

		public override void Draw(IDrawer drawer)
		{
			//draw background
			drawer.DrawTexture(
					background.Texture,
					new Vector2(
						88 - background.SourceRectangle.Width / 2,
						82 - background.SourceRectangle.Height / 2),
					background.SourceRectangle,
					Color.White);

			//draw continue message
			drawer.DrawString(
					font,
					TextDB.GetText("game_over").PlainText,
					new Vector2(88, 44),
					Color.White,
					Origin.Top, 0, 1, Mirror.None);

			menu.Draw(drawer);
		}

		public override void HandleInput(InputState input)
		{
			menu.HandleInput(input);
		}

		public override void OnAdded()
		{
			//set the clear color to black so nothing overdraws
			ShipwreckGame.Instance.ClearColor = Color.Black;

			Music.Play("gameover");

			// Sound effects stay off while this layer is shown; "save_exit" turns them back on.
			Sfx.EnablePlaying = false;

			base.OnAdded();
		}
	}
}
