/*
 * A vertical list of menu items drawn at offsets from the menu's position, with one current item.
 * Input goes to the current item first. Only when that item declines it do Up or Down move the
 * selection, wrapping at both ends and skipping disabled items. Items must be non-empty and
 * CurrentItem in range, because the members index Items directly.
 */
using System.Collections.Generic;
using Shipwreck.Audio;
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shipwreck.Menus
{
	class Menu
	{
		private readonly AtlasTexture marker;

		public readonly List<MenuItem> Items = new List<MenuItem>();
		public int CurrentItem;
		public Color DeselectedItemColor = Color.Gray;
		public bool DrawMarker = true;
		public SpriteFont Font;
		public Point MarkerOffset = new Point(-7, 5);
		public Point Position;
		public Color SelectedItemColor = Color.White;

		public Menu(SpriteFont font)
		{
			Font = font;
			// The arrow is looked up once at construction, so TextureDB must already be loaded.
			marker = TextureDB.GetTexture("menu_arrow");
		}

		/// <summary>
		/// True while the current item is a control binding waiting for a key.
		/// </summary>
		public bool IsListeningForKey
		{
			get
			{
				ControlMenuItem item = Items[CurrentItem] as ControlMenuItem;
				return item!=null && item.ListeningForKey;
			}
		}

		public void Draw(IDrawer drawer)
		{
			for (var i = 0; i < Items.Count; i++)
			{
				MenuItem item = Items[i];
				Vector2 position = Position.ToVector2() + item.Position.ToVector2();
				Color color = i == CurrentItem ? SelectedItemColor : DeselectedItemColor;
				item.Draw(drawer, Font, position, color, i == CurrentItem);

				// The marker is drawn only beside the current item, shifted by MarkerOffset (by
				// default 7 pixels left and 5 down).
				if (DrawMarker && i == CurrentItem)
				{
					drawer.DrawTexture(marker.Texture, Position.ToVector2() + item.Position.ToVector2() +
						MarkerOffset.ToVector2(), marker.SourceRectangle, Color.White);
				}
			}
		}

		public void HandleInput(InputState input)
		{
			if (!Items[CurrentItem].HandleInput(input))
			{
				if (input.DownJustPressed)
				{
					// The loop always moves at least once and plays a sound for every step,
					// skipped items included. At least one item must be enabled for the loop to
					// stop.
					do
					{
						Sfx.Play("menu_item_change");
						CurrentItem++;
						if (CurrentItem >= Items.Count)
							CurrentItem = 0;
					} while (!Items[CurrentItem].IsEnabled);
				}
				else if (input.UpJustPressed)
				{
					do
					{
						Sfx.Play("menu_item_change");
						CurrentItem--;
						if (CurrentItem < 0)
							CurrentItem = Items.Count - 1;
					} while (!Items[CurrentItem].IsEnabled);
				}
			}
		}
	}
}
