/*
 * Shows a pause panel over a 75% black overlay with three choices: continue, options, or save and
 * exit. Pause, Back or B closes it with the same "hud_close" sound the continue item uses. Options
 * pushes an OptionsLayer on top. Save and exit clears the layer stack, saves the current game
 * state, and then returns to the main menu.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Menus;
using Shipwreck.State;

namespace Shipwreck.Layers
{
	internal class PauseLayer : Layer
	{
		private readonly AtlasTexture background;
		private readonly Menu menu;

		public PauseLayer()
		{
			BlockDraws = false;

			background = TextureDB.GetTexture("pause_background");

			menu = new Menu(FontDatabase.GetFont("dialog")) {Position = new Point(68, 49), MarkerOffset = new Point(-13, 2)};
			menu.Items.Add(new ActionMenuItem("continue", new Point(0, 10), () => LayerManager.RemoveLayer(this)) {Sound = "hud_close"});
			menu.Items.Add(new ActionMenuItem("options", new Point(0, 25), () => LayerManager.AddLayer(new OptionsLayer())));
			menu.Items.Add(new ActionMenuItem("save_exit", new Point(0, 40),
			                                  () =>
			                                  	{
			                                  		// The order matters: all layers are removed first,
			                                  		// so the MainMenuLayer added afterwards is the one
			                                  		// left in the stack.
			                                  		LayerManager.RemoveAllLayers(true);
			                                  		GameStateManager.SaveCurrentState();
			                                  		LayerManager.AddLayer(new MainMenuLayer());
			                                  	}));
		}

		public override void Draw(IDrawer drawer)
		{
			drawer.FillRectangle(new Rectangle(0, 0, ShipwreckGame.ScreenWidth, ShipwreckGame.ScreenHeight), new Color(0.0f, 0.0f, 0.0f, 0.75f));
			drawer.DrawTexture(background.Texture, new Vector2(88, 82), background.SourceRectangle, Color.White, Origin.Center);
			menu.Draw(drawer);
		}

		public override void HandleInput(InputState input)
		{
			// This check runs before the menu sees any input, so these buttons always close the
			// layer and never move the menu.
			if (input.PauseGame || input.BackJustPressed || input.BJustPressed)
			{
				Audio.Sfx.Play("hud_close");
				LayerManager.RemoveLayer(this);
				return;
			}
			menu.HandleInput(input);
		}

		public override void OnAdded()
		{
			Audio.Sfx.Play("pause_game");
			base.OnAdded();
		}
	}
}
