/*
 * Lets the player pick, start or delete one of three save slots through two menus that share the
 * same three PlayerMenuItem objects. IsDeleting chooses which menu, and which title, is drawn and
 * gets input. The "delete" item turns delete mode on. A slot confirmed in that mode calls
 * DeletePlayer, which rebuilds the slot's row and turns the mode off again. Back or B first leaves
 * delete mode, then removes the layer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Menus;
using Shipwreck.State;

namespace Shipwreck.Layers
{
	/// <summary>
	/// A layer that manages creating and viewing players.
	/// </summary>
	internal class PlayerSelectLayer : MenuLayer
	{
		private readonly Menu deleteMenu;
		private readonly SpriteFont font;
		private readonly Menu menu;

		public PlayerSelectLayer()
			: base("menu_bg_player_select")
		{
			font = FontDatabase.GetFont("dialog");

			menu = new Menu(font);
			menu.Items.Add(new PlayerMenuItem(this, 0, new Point(20, 40)));
			menu.Items.Add(new PlayerMenuItem(this, 1, new Point(20, 65)));
			menu.Items.Add(new PlayerMenuItem(this, 2, new Point(20, 90)));
			menu.Items.Add(new ActionMenuItem("delete", new Point(20, 111), () =>
			                                  	{
			                                  		IsDeleting = true;
			                                  		// deleteMenu is not yet assigned at this point, but
			                                  		// the lambda runs only when the item is activated,
			                                  		// after the constructor has finished.
			                                  		deleteMenu.CurrentItem = 0;
			                                  	}));
			menu.Items.Add(new ActionMenuItem("back", new Point(20, 126), () => LayerManager.RemoveTopLayer()));

			deleteMenu = new Menu(font);
			// The same item objects are added to both menus, so slot i has index i in each.
			// DeletePlayer depends on this when it replaces an entry in both lists.
			deleteMenu.Items.Add(menu.Items[0]);
			deleteMenu.Items.Add(menu.Items[1]);
			deleteMenu.Items.Add(menu.Items[2]);
			deleteMenu.Items.Add(new ActionMenuItem("cancel", new Point(20, 126), () =>
			                                           	{
			                                           		IsDeleting = false;
			                                           		menu.CurrentItem = 0;
			                                           	}));
		}

		public bool IsDeleting { get; private set; }

		public void DeletePlayer(int player)
		{
			if (GameStateManager.GetState(player) != null)
			{
				GameStateManager.Delete(player);
				// A new row is built because a PlayerMenuItem reads its state only once. Its y of
				// 40 + 25 × player matches the constructor's positions 40, 65 and 90.
				menu.Items[player] = deleteMenu.Items[player] = new PlayerMenuItem(this, player, new Point(20, 40 + 25*player));
			}

			// The slot indices match in both menus, so the normal menu's cursor lands on the slot
			// just picked. This happens even when the slot was empty and nothing was deleted.
			menu.CurrentItem = deleteMenu.CurrentItem;
			IsDeleting = false;
		}

		public override void Draw(IDrawer drawer)
		{
			base.Draw(drawer);
			// Draw title
			drawer.DrawString(font, Text.TextDB.GetText(IsDeleting ? "delete" : "player_select").PlainText, new Vector2(88, 8),
			                  Color.White, Origin.Top);
			if (IsDeleting) deleteMenu.Draw(drawer);
			else menu.Draw(drawer);
		}

		public override void HandleInput(InputState input)
		{
			if (input.BackJustPressed || input.BJustPressed)
			{
				Audio.Sfx.Play("menu_item_activate");

				if (IsDeleting)
				{
					IsDeleting = false;
				}
				else
				{
					LayerManager.RemoveTopLayer();
				}
			}
			else
			{
				if (IsDeleting)
				{
					deleteMenu.HandleInput(input);
				}
				else
				{
					menu.HandleInput(input);
				}

				// Slot rows (indices 0 to 2) get a marker 2 pixels above their origin and the text
				// items 2 pixels below. Both menus are adjusted after every input, whichever one
				// is active.
				if (deleteMenu.CurrentItem < 3)
				{
					deleteMenu.MarkerOffset = new Point(-11, -2);
				}
				else
				{
					deleteMenu.MarkerOffset = new Point(-11, 2);
				}
				if (menu.CurrentItem < 3)
				{
					menu.MarkerOffset = new Point(-11, -2);
				}
				else
				{
					menu.MarkerOffset = new Point(-11, 2);
				}
			}
		}
	}
}
