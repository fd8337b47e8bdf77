/*
 * Shows one save slot as a menu row: a portrait, hearts, completion percentage and play time. The
 * slot's GameState is read once, in the constructor, so the row's text and hearts stay as they
 * were when the row was made. PlayerSelectLayer replaces the row after a delete. Confirming the
 * row either deletes the slot, when the owning layer is in delete mode, or loads the slot and
 * pushes an AutoSaveLayer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Audio;
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Menus;
using Shipwreck.State;

namespace Shipwreck.Layers
{
	/// <summary>
	/// A custom menu item for the PlayerSelectLayer layer.
	/// Contains all of the logic surrounding creating/viewing/deleting
	///  players.
	/// </summary>
	class PlayerMenuItem : MenuItem
	{
		private readonly AtlasTexture clock;
		private readonly AtlasTexture heart;
		private readonly SpriteFont itemFont;
		private readonly PlayerSelectLayer layer;
		private readonly string percentageString;

		private readonly int player;
		private readonly AtlasTexture playerCharacter;
		private readonly GameState state;
		private readonly string timeString;

		public PlayerMenuItem(PlayerSelectLayer layer, int player, Point position)
			: base(position)
		{
			this.layer = layer;
			this.player = player;
			this.state = GameStateManager.GetState(player);
			this.itemFont = FontDatabase.GetFont("dialog");
			this.clock = TextureDB.GetTexture("clock");
			this.heart = TextureDB.GetTexture("heart");

			// A null state means an empty slot: it shows a silhouette, "0%" and "00:00:00".
			if (state == null)
			{
				this.playerCharacter = TextureDB.GetTexture("player_silhouette");
				this.percentageString = "0%";
				this.timeString = "00:00:00";
			}
			else
			{
				this.playerCharacter = TextureDB.GetTexture("player");
				TimeSpan time = state.Time;
				// The hours field counts whole hours, so play time of a day or more keeps counting.
				this.timeString = string.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
				this.percentageString = string.Format("{0}%", state.PercentageComplete);
			}
		}

		public override void Draw(IDrawer drawer, SpriteFont font, Vector2 position, Color color, bool isSelected)
		{
			// Everything in the row is drawn 4 pixels above the position the menu gives.
			position -= new Vector2(0, 4);

			// Only the top-left 16×16 region of the character sprite is drawn.
			drawer.DrawTexture(playerCharacter.Texture, position,
			                   new Rectangle(playerCharacter.SourceRectangle.X, playerCharacter.SourceRectangle.Y, 16, 16),
			                   color);
			DrawHearts(drawer, position, color);
			// draw completion percentage
			drawer.DrawString(itemFont, percentageString, position + new Vector2(88, -1), color, Origin.TopRight);
			drawer.DrawTexture(clock.Texture, position + new Vector2(96, 3), clock.SourceRectangle, color);

			// draw time
			drawer.DrawString(itemFont, timeString, position + new Vector2(106, -1), color);
		}
		
		/// <summary>
		/// Returning true tells the menu this item used the input.
		/// </summary>
		public override bool HandleInput(InputState input)
		{
			if (input.AJustPressed || input.StartJustPressed)
			{
				Sfx.Play("menu_item_activate");
				if (layer.IsDeleting)
				{
					layer.DeletePlayer(player);
				}
				else
				{
					GameStateManager.SetCurrentState(player);
					LayerManager.AddLayer(new AutoSaveLayer());
				}
				return true;
			}
			return false;
		}

		private void DrawHearts(IDrawer drawer, Vector2 position, Color color)
		{
			// Draw all of the player's hearts
			int health = state != null ? state.Health : 0;
			// Each heart stands for two health points, so an empty slot falls back to 6 and shows
			// 3 hearts.
			int maxHealth = (state != null ? state.HealthMax : 6)/2;
			for (int i = 0; i < maxHealth; i++)
			{
				Vector2 heartPos = position + new Vector2(8*i + 20, player == 0 ? 1 : 2);

				// Hearts wrap after five: the sixth heart starts a second row 7 pixels lower.
				if (i >= 5)
				{
					heartPos.X = position.X + 8*(i - 5) + 20;
					heartPos.Y += 7;
				}
				Rectangle heartRect = new Rectangle(heart.SourceRectangle.X, heart.SourceRectangle.Y, 8, 8);
				// The frame 16 pixels into the heart sprite is drawn under every heart. Then the
				// frame at +0 is drawn over it for a full pair of points, or the frame at +8 for a
				// single odd point. With health 5 and 4 hearts, hearts 0 and 1 get +0, heart 2
				// gets +8, and heart 3 keeps only the base frame.
				heartRect.X += 16;
				drawer.DrawTexture(heart.Texture, heartPos, heartRect, color);
				heartRect = new Rectangle(heart.SourceRectangle.X, heart.SourceRectangle.Y, 8, 8);

				if (health >= (i + 1)*2)
				{
					drawer.DrawTexture(heart.Texture, heartPos, heartRect, color);
				}
				else if (health == (i + 1)*2 - 1)
				{
					heartRect.X += 8;
					drawer.DrawTexture(heart.Texture, heartPos, heartRect, color);
				}
			}
		}
	}
}
