/*
 * Draws the game's heads-up display: a strip at the top with hearts, small keys and coins (or,
 * during a hunter challenge, a timer and a target count), plus the two equipped item slots.
 * Toggle, Update and HandleInput drive a Closed, Opening, Open, Closing cycle that slides a
 * pull-down panel by changing yTranslate. While the panel is not closed, it shows the dungeon map,
 * the eight-slot inventory and the main quest items. Draw offsets every element by yTranslate, so
 * the strip and the panel move together. OnAdded must run before Update, Draw or HandleInput,
 * because most members dereference gameLayer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Items;
using Shipwreck.Maps;
using Shipwreck.State;
using Shipwreck.Text;
using Shipwreck.Utility;
using Shipwreck.Audio;

namespace Shipwreck.Layers
{
	class HudLayer : Layer
	{
		/// <summary>
		/// Counted in Update ticks: the popup is drawn while the timer is above zero, and it starts
		/// fading once the timer drops below 25.
		/// </summary>
		const int dungeonNameShowTime = 150;
		/// <summary>
		/// The selection marker blinks only while the panel is Open: it is shown for this many
		/// Updates, then hidden for inventoryMarkerHideTime Updates.
		/// </summary>
		const int inventoryMarkerShowTime = 15;
		const int inventoryMarkerHideTime = 15;

		/// <summary>
		/// Set by the constructor, so it refers to the most recently constructed HudLayer.
		/// </summary>
		public static HudLayer Instance { get; private set; }
		/// <summary>
		/// When false, Draw, Update and HandleInput all return immediately.
		/// </summary>
		public bool Active = true;
		/// <summary>
		/// Checked on every ShowDungeonTitle call. While it is set, the name and timers are
		/// cleared, so a popup that is already running stops at once.
		/// </summary>
		public bool SuppressDungeonName = false;
		public HUDState State { get; private set; }

		/// <summary>
		/// Reused on every map draw: cleared, then filled with the rooms that may be shown on the
		/// selected floor.
		/// </summary>
		List<RoomData> roomsToDraw = new List<RoomData>();

		AtlasTexture clock;
		AtlasTexture arrowTarget, swordTarget;
		AtlasTexture coin;
		SpriteFont dungeonNameDisplayFont;
		SpriteFont font;
		AtlasTexture heart;
		AtlasTexture hud;
		/// <summary>
		/// Palette read from the pixels of the hud_colors texture, row by row. The colour
		/// properties below index it up to 8, so the texture needs at least nine pixels.
		/// </summary>
		Color[] hudColors;
		AtlasTexture hudColorsTex;
		AtlasTexture inventoryFrame;
		AtlasTexture inventoryMarker;
		AtlasTexture mapBG;
		AtlasTexture mapBossIcon;
		AtlasTexture mapHeartIcon;
		AtlasTexture mapStairsIcon;
		SpriteFont mapTitleFont;
		AtlasTexture mapUpArrow, mapDownArrow;
		AtlasTexture smallKey;

		GameLayer gameLayer;

		bool drawInventoryMarker = true;

		/// <summary>
		/// Caches of localized floor labels, keyed by floor number, one for basements and one for
		/// normal floors.
		/// </summary>
		Dictionary<int, string> basementText = new Dictionary<int, string>();
		Dictionary<int, string> floorText = new Dictionary<int, string>();
		/// <summary>
		/// Index into the dungeon's Maps list of the floor shown on the map. Toggle resets it to
		/// the player's floor when the panel opens.
		/// </summary>
		int currentFloor;
		string dungeonName;
		int dungeonNameAlpha = 0;
		int dungeonNameTimer = 0;
		/// <summary>
		/// Selected inventory slot, kept between 0 and 7 by HandleInput.
		/// </summary>
		int inventoryItem = 0;
		int inventoryMarkerBlinkTimer = 0;
		/// <summary>
		/// How far the panel has slid down: 0 when closed, MaxTranslate when fully open.
		/// </summary>
		int yTranslate;

		Color fadedLabelColor { get { return hudColors[7]; } }
		bool InDungeon { get { return gameLayer.Map.IsDungeon; } }
		/// <summary>
		/// Panel items are placed at InventoryY + yTranslate - MaxTranslate, so when fully open
		/// they sit at this y. The larger value leaves room for the map above.
		/// </summary>
		int InventoryY { get { return gameLayer.Map.HasMap ? 126 : 23; } }
		Color labelColor { get { return hudColors[8]; } }
		Color mapFloorColor { get { return hudColors[1]; } }
		Color mapFloorColorFaded { get { return hudColors[2]; } }
		Color mapRoomFillColor { get { return hudColors[6]; } }
		Color mapRoomStrokeColorCurrent { get { return hudColors[5]; } }
		Color mapRoomStrokeColorUnvisited { get { return hudColors[4]; } }
		Color mapRoomStrokeColorVisited { get { return hudColors[3]; } }
		Color mapTitleColor { get { return hudColors[0]; } }
		/// <summary>
		/// With a map, the hud texture slides until it reaches y = 0 (see its draw position in
		/// Draw). Without a map it moves only 41 pixels.
		/// </summary>
		int MaxTranslate { get { return gameLayer.Map.HasMap ? hud.SourceRectangle.Height - 20 : 41; } }
		/// <summary>
		/// Pixels moved per Update while opening or closing.
		/// </summary>
		int OpenCloseSpeed { get { return gameLayer.Map.HasMap ? 10 : 5; } }
		int QuestItemY { get { return gameLayer.Map.HasMap ? 106 : 3; } }

		public HudLayer()
		{
			Instance = this;

			BlockInput = false;
			BlockUpdates = false;
			BlockDraws = false;

			hudColorsTex = TextureDB.GetTexture("hud_colors");
			// Sized to the pixel count of the palette's source rectangle, so the GetData call
			// fills the array exactly.
			hudColors = new Color[hudColorsTex.SourceRectangle.Width * hudColorsTex.SourceRectangle.Height];
			GetHudColors(hudColorsTex);

			font = FontDatabase.GetFont("hud");
			dungeonNameDisplayFont = FontDatabase.GetFont("dungeon");
			mapTitleFont = FontDatabase.GetFont("dialog");
			hud = TextureDB.GetTexture("hud");
			inventoryFrame = TextureDB.GetTexture("hud_item_frame");
			inventoryMarker = TextureDB.GetTexture("inventory_marker");
			heart = TextureDB.GetTexture("heart");
			coin = TextureDB.GetTexture("coin");
			smallKey = TextureDB.GetTexture("small_key_hud");
			clock = TextureDB.GetTexture("clock");
			arrowTarget = TextureDB.GetTexture("arrow_target_hud");
			swordTarget = TextureDB.GetTexture("sword_dummy_hud");
			mapBG = TextureDB.GetTexture("hud_map_bg");
			mapBossIcon = TextureDB.GetTexture("hud_map_boss_icon");
			mapHeartIcon = TextureDB.GetTexture("hud_map_heart_icon");
			mapStairsIcon = TextureDB.GetTexture("hud_map_stair_icon");
			mapUpArrow = TextureDB.GetTexture("hud_map_arrow_up");
			mapDownArrow = TextureDB.GetTexture("hud_map_arrow_down");
		}

		public override void Draw(IDrawer drawer)
		{
			if (!Active)
				return;

			// Draw dungeon name (if there is one) at the bottom of the frame
			if (dungeonNameTimer > 0) {
				// Alpha drops by 10 per Draw call here. With one Draw per Update, it falls from
				// 255 to 15 over the last 24 ticks before the popup stops.
				if (dungeonNameTimer < 25)
					dungeonNameAlpha -= 10;
				DrawDungeonNamePopUp(drawer);
			}

			// Darken the screen
			if (State != HUDState.Closed)
				drawer.FillRectangle(new Rectangle(0, 0, ShipwreckGame.ScreenWidth, ShipwreckGame.ScreenHeight), new Color(0, 0, 0, 0.8f * ((float)this.yTranslate / this.MaxTranslate)));

			// The dark overlay drawn just before this scales with yTranslate / MaxTranslate, up to
			// 0.8 alpha when fully open. The hud texture sits at y = -height + 20 + yTranslate, so
			// only its bottom 20 pixels show while closed.
			drawer.DrawTexture(hud.Texture, new Vector2(0, -hud.SourceRectangle.Height + 20 + yTranslate), hud.SourceRectangle, Color.White);

			// Draw HUD stuff
			if (GameLayer.Instance.HunterChallengeTime >= 0)
				DrawHunterHud(drawer);
			else {
				// Runs only when HunterChallengeTime is negative. A value of zero or more shows
				// the challenge timer and targets instead.
				DrawHearts(drawer);
				DrawKeys(drawer);
				DrawCoins(drawer);
			}
			// Slot 1 (x = 150) holds item A and slot 0 (x = 130) holds item B, so B is drawn on
			// the left.
			DrawPlayerItemIcon(drawer, 1, GameStateManager.CurrentState.ItemA);
			DrawPlayerItemIcon(drawer, 0, GameStateManager.CurrentState.ItemB);

			if (State != HUDState.Closed) {
				// Drawn only while the panel is not closed. Their y positions subtract
				// MaxTranslate, so they slide in from above the screen.
				DrawMap(drawer);
				DrawInventory(drawer);
				DrawMainQuestItems(drawer);
			}
		}

		public override void HandleInput(InputState input)
		{
			// Input is ignored during camera animation, running scripts, screen fades, or while
			// the layer is inactive.
			if (gameLayer.Camera.IsAnimating || ScriptLayer.Instance.IsRunning || !Active || (this.gameLayer.FadeLayer != null && this.gameLayer.FadeLayer.IsFading))
				return;

			if (State == HUDState.Closed) {
				// Set up the inventory marker to blink
				ResetInventoryMarkerBlink();

				if (input.OpenInventory)
					Toggle();
			} else if (State == HUDState.Open) {
				if (input.LeftJustPressed) {
					int old = inventoryItem;
					// Clamped at 0, so pressing left on slot 0 changes nothing and plays no sound.
					inventoryItem = Math.Max(inventoryItem - 1, 0);
					if (inventoryItem != old) {
						Sfx.Play("inventory_item_change");
						// Blink the marker 
						ResetInventoryMarkerBlink();
					}
				} else if (input.RightJustPressed) {
					int old = inventoryItem;
					inventoryItem = Math.Min(inventoryItem + 1, 7);
					if (inventoryItem != old) {
						Sfx.Play("inventory_item_change");
						ResetInventoryMarkerBlink();
					}
				} else if (input.UpJustPressed || input.DownJustPressed) {
					DungeonData dungeon = MapDatabase.GetDungeon(gameLayer.Map.DungeonId);
					if (dungeon != null && dungeon.Maps.Count > 1) {
						// Up moves to the next index in Maps and down to the previous one, clamped
						// to the list. Example: with 3 floors and currentFloor 2, up gives min(3,
						// 2) = 2, so nothing changes.
						int newFloor = Math.Max(Math.Min(currentFloor + (input.UpJustPressed ? 1 : -1), dungeon.Maps.Count - 1), 0);
						// The move happens only if the dungeon map is owned or the target floor
						// has a visited room.
						bool visitedNewFloor = CanChangeMapToFloor(dungeon, newFloor);
						if (currentFloor != newFloor && visitedNewFloor) {
							currentFloor = newFloor;
							Sfx.Play("menu_item_change");
						}
					}
				} else if (input.AJustPressed) {
					// An item A that is in use is released before its slot is replaced by the
					// selected inventory item.
					if (gameLayer.Player.ItemA != null && gameLayer.Player.ItemA.IsInUse)
						gameLayer.Player.ItemA.Release();
					
					Sfx.Play("equip_item");
					GameStateManager.CurrentState.EquipItemA(inventoryItem);
				} else if (input.BJustPressed) {
					// The same release step as above, for slot B.
					if (gameLayer.Player.ItemB != null && gameLayer.Player.ItemB.IsInUse)
						gameLayer.Player.ItemB.Release();
					
					Sfx.Play("equip_item");
					GameStateManager.CurrentState.EquipItemB(inventoryItem);
				} else if (input.OpenInventory || input.BackJustPressed) {
					// Reached only while Open, so this starts Closing.
					Toggle();
				}
			}
		}

		public override void OnAdded()
		{
			// Takes the GameLayer from the LayerManager, so that layer must already be added when
			// this layer is added.
			gameLayer = LayerManager.FindLayerByType<GameLayer>();
			base.OnAdded();
		}

		public void ShowDungeonTitle()
		{
			if (SuppressDungeonName) {
				// An empty name also means that, once suppression ends, the next call sees a
				// changed name and shows the popup again.
				dungeonName = string.Empty;
				dungeonNameTimer = 0;
				dungeonNameAlpha = 0;
				return;
			}

			if (InDungeon && gameLayer.Map.PopupName) {
				string name = TextDB.GetText(gameLayer.Map.PopupNameTextID).PlainText;
				// Update calls this every tick, so the timer restarts only when the name changes.
				// Passing through a map without a popup clears the name, so coming back shows it
				// again.
				if (dungeonName != name) {
					dungeonName = name;
					dungeonNameTimer = dungeonNameShowTime;
					dungeonNameAlpha = 255;
				}
			} else {
				dungeonName = string.Empty;
			}
		}

		public void Toggle()
		{
			// Calls made while Opening or Closing are ignored.
			if (State == HUDState.Closed) {
				Sfx.Play("hud_open");
				State = HUDState.Opening;

				// Preset map data
				DungeonData dungeon = MapDatabase.GetDungeon(gameLayer.Map.DungeonId);
				// The map panel starts on the floor the player is currently on.
				if (dungeon != null)
					currentFloor = dungeon.Maps.IndexOf(gameLayer.Map.Name);
			} else if (State == HUDState.Open) {
				Sfx.Play("hud_close");
				State = HUDState.Closing;
			}
		}

		public override void Update(float dt)
		{
			if (!Active)
				return;

			// The timer is decremented before ShowDungeonTitle, which can restart it in the same
			// tick.
			if (dungeonNameTimer > 0)
				dungeonNameTimer--;
			ShowDungeonTitle();

			// The rest of the code in this function has to do with the HUD itself
			// So, if the HUD is closed, don't bother
			if (State == HUDState.Closed) {
				// While closed, both block flags are cleared. They are set again below for every
				// other state.
				BlockInput = false;
				BlockUpdates = false;
				return;
			}

			BlockInput = true;
			BlockUpdates = true;

			if (State == HUDState.Opening) {
				// Example without a map: Max 41 and speed 5 give 5, 10, ..., 45, which is clamped
				// to 41, so the panel is Open after 9 Updates.
				yTranslate += OpenCloseSpeed;

				if (yTranslate >= MaxTranslate) {
					yTranslate = MaxTranslate;
					State = HUDState.Open;
				}
			} else if (State == HUDState.Closing) {
				yTranslate -= OpenCloseSpeed;

				// Closed is reached only after the value goes below zero. A step that lands
				// exactly on 0 needs one more Update.
				if (yTranslate < 0) {
					yTranslate = 0;
					State = HUDState.Closed;
				}
			} else {
				// This branch is the Open state and only advances the marker blink cycle.
				inventoryMarkerBlinkTimer++;

				if ((drawInventoryMarker && inventoryMarkerBlinkTimer >= inventoryMarkerShowTime) ||
					!drawInventoryMarker && inventoryMarkerBlinkTimer >= inventoryMarkerHideTime) {
					drawInventoryMarker = !drawInventoryMarker;
					inventoryMarkerBlinkTimer = 0;
				}
			}
		}

		static bool CanChangeMapToFloor(DungeonData dungeonData, int newFloor)
		{
			// The floor is clamped into range. It is reachable if the dungeon map is owned or any
			// of its rooms has been visited.
			newFloor = Math.Max(Math.Min(newFloor, dungeonData.Maps.Count - 1), 0);
			return GameStateManager.CurrentState.DungeonState.HasMap || GameStateManager.CurrentState.GetMapState(dungeonData.Maps[newFloor]).IsAnyRoomVisited();
		}

		void DrawCoins(IDrawer drawer)
		{
			// Inside a dungeon the coins move left to make room for the key counter at x = 100.
			int x = InDungeon ? 65 : 80;
			int coins = GameStateManager.CurrentState.Coins;
			drawer.DrawTexture(coin.Texture, new Vector2(x, 5 + yTranslate), coin.SourceRectangle, Color.White);
			// The three digits are drawn right to left, and leading zeros use the faded colour.
			// Example: 7 coins shows "007" with only the 7 in full colour. Values above 999 show
			// just their last three digits.
			DrawDigit(drawer, font, coins % 10, new Vector2(x + 18, 5 + yTranslate), coins > 0 ? labelColor : fadedLabelColor);
			DrawDigit(drawer, font, coins / 10 % 10, new Vector2(x + 13, 5 + yTranslate), coins > 9 ? labelColor : fadedLabelColor);
			DrawDigit(drawer, font, coins / 100 % 10, new Vector2(x + 8, 5 + yTranslate), coins > 99 ? labelColor : fadedLabelColor);
		}

		void DrawDigit(IDrawer drawer, SpriteFont font, int digit, Vector2 position, Color color)
		{
			// A value outside 0 to 9 leaves the string empty, so nothing visible is drawn. The
			// digit 1 is drawn one pixel further right.
			string digitString = string.Empty;

			switch (digit) {
				case 0:
					digitString = "0";
					break;
				case 1:
					digitString = "1";
					position.X += 1;
					break;
				case 2:
					digitString = "2";
					break;
				case 3:
					digitString = "3";
					break;
				case 4:
					digitString = "4";
					break;
				case 5:
					digitString = "5";
					break;
				case 6:
					digitString = "6";
					break;
				case 7:
					digitString = "7";
					break;
				case 8:
					digitString = "8";
					break;
				case 9:
					digitString = "9";
					break;
				default:
					break;
			}

			drawer.DrawString(font, digitString, position, color);
		}

		void DrawDungeonNamePopUp(IDrawer drawer)
		{
			// Four black copies, each offset by one pixel, followed by a white copy at (88, 109),
			// give the name a black outline.
			drawer.DrawString(dungeonNameDisplayFont, dungeonName, new Vector2(89, 109), Color.Black.ColorWithAlpha(dungeonNameAlpha / 255f), Origin.Center);
			drawer.DrawString(dungeonNameDisplayFont, dungeonName, new Vector2(87, 109), Color.Black.ColorWithAlpha(dungeonNameAlpha / 255f), Origin.Center);
			drawer.DrawString(dungeonNameDisplayFont, dungeonName, new Vector2(88, 110), Color.Black.ColorWithAlpha(dungeonNameAlpha / 255f), Origin.Center);
			drawer.DrawString(dungeonNameDisplayFont, dungeonName, new Vector2(88, 108), Color.Black.ColorWithAlpha(dungeonNameAlpha / 255f), Origin.Center);
			drawer.DrawString(dungeonNameDisplayFont, dungeonName, new Vector2(88, 109), Color.White.ColorWithAlpha(dungeonNameAlpha / 255f), Origin.Center);
		}

		void DrawHearts(IDrawer drawer)
		{
			GameState gameState = GameStateManager.CurrentState;
			// While health is rising, the display value is used and the max is reduced by one.
			int health = gameState.HealthIncreasing ? gameState.HealthIncreaseDisplay : gameState.Health;
			int maxHealth = gameState.HealthMax;
			if (gameState.HealthIncreasing)
				maxHealth -= 1;

			// Each heart is 2 health points, in rows of 5 spaced 8 pixels apart. Example: i = 7
			// draws at x = 26, y = 9. With health 5, heart i = 2 needs 6, and 5 equals 6 - 1, so
			// it is drawn as a half heart.
			for (int i = 0; i < maxHealth / 2; i++) {
				Vector2 pos = new Vector2((8 * i) + 10, 1);
				if (i >= 5) {
					pos.X = (8 * (i - 5)) + 10;
					pos.Y += 8;
				}
				pos.Y += yTranslate;
				Rectangle rect = new Rectangle(heart.SourceRectangle.X, heart.SourceRectangle.Y, 8, 8);
				// In the atlas, the full heart is at offset 0, the half heart at +8 and the empty
				// heart at +16. The empty heart is always drawn first, as a backing.
				rect.X += 16;	// Empty heart
				drawer.DrawTexture(heart.Texture, pos, rect, Color.White);
				rect = new Rectangle(heart.SourceRectangle.X, heart.SourceRectangle.Y, 8, 8);
				if (health >= (i + 1) * 2) {
					drawer.DrawTexture(heart.Texture, pos, rect, Color.White);
				} else if (health == ((i + 1) * 2) - 1) {
					rect.X += 8;	// Half heart
					drawer.DrawTexture(heart.Texture, pos, rect, Color.White);
				}
			}
		}

		void DrawHunterHud(IDrawer drawer)
		{
			drawer.DrawTexture(clock.Texture, new Vector2(34, 4 + yTranslate), clock.SourceRectangle, Color.White);
			// The time is divided by 60 and shown with one decimal: 150 shows as "2.5".
			drawer.DrawString(font, (GameLayer.Instance.HunterChallengeTime / 60.0).ToString("F1"), new Vector2(45, 4 + yTranslate), Color.White);
			// The map named hunter_challenge_1 uses the arrow target icon; every other map uses
			// the sword dummy.
			AtlasTexture target = GameLayer.Instance.Map.Name == "hunter_challenge_1" ? arrowTarget : swordTarget;
			drawer.DrawTexture(target.Texture, new Vector2(74, 4 + yTranslate), target.SourceRectangle, Color.White);
			drawer.DrawString(font, "x" + GameLayer.Instance.HunterChallengeTargetsRemaining, new Vector2(85, 4 + yTranslate), Color.White);
		}

		void DrawInventory(IDrawer drawer)
		{
			for (int i = 0; i < 8; i++) {
				// Eight slots, 20 pixels apart, starting at x = 10.
				Vector2 pos = new Vector2(10 + (i * 20), InventoryY + yTranslate - MaxTranslate);

				string itemId = GameStateManager.CurrentState.GetInventoryItem(i);

				drawer.DrawTexture(inventoryFrame.Texture, pos, inventoryFrame.SourceRectangle, Color.White);

				if (!string.IsNullOrEmpty(itemId)) {
					AtlasTexture icon = ItemDB.GetHudTexture(itemId);
					drawer.DrawTexture(icon.Texture, pos, icon.SourceRectangle, Color.White);

					Vector2 iconPos = pos;

					// For the selected slot, only the quantity badge moves 2 pixels up and left;
					// the icon stays in place.
					if (i == inventoryItem)
						iconPos -= new Vector2(2, 2);

					DrawItemQuantity(drawer, itemId, iconPos, icon);
				}

				if (i == inventoryItem && drawInventoryMarker)
					drawer.DrawTexture(inventoryMarker.Texture, pos, inventoryMarker.SourceRectangle, Color.White);
			}
		}

		Vector2 DrawItemQuantity(IDrawer drawer, string itemId, Vector2 pos, AtlasTexture texture)
		{
			// Only bow, apple and bread show a count. For any other item, pos is returned
			// untouched.
			if (itemId == "bow" || itemId == "apple" || itemId == "bread") {
				int amount = 0;
				if (itemId == "bow")
					amount = GameStateManager.CurrentState.Arrows;
				else if (itemId == "apple")
					amount = GameStateManager.CurrentState.Apples;
				else if (itemId == "bread")
					amount = GameStateManager.CurrentState.Breads;
				// The black backing box grows for two-digit amounts. Example: at 15 it starts at
				// pos.X + 8 with width 9, at 25 at pos.X + 6 with width 11, and at 1 at pos.X + 13
				// with width 4.
				Rectangle r = new Rectangle((int)(pos.X + 11), (int)(pos.Y + texture.SourceRectangle.Height - font.LineSpacing + 2), 6, font.LineSpacing - 1);
				if (amount == 1) {
					r.X += 2;
					r.Width -= 2;
				} else if (amount > 9) {
					r.X -= 3;
					r.Width += 3;
					if (amount > 19) {
						r.X -= 2;
						r.Width += 2;
					}
				}
				drawer.FillRectangle(r, Color.Black);
				Vector2 s = new Vector2(pos.X + 12, pos.Y + texture.SourceRectangle.Height - 6);
				if (amount == 1)
					s.X += 1;
				// The ones digit is drawn at pos.X + 12 and the tens digit 5 pixels to its left.
				// Amounts of 100 or more show only their last two digits.
				DrawDigit(drawer, font, amount % 10, s, Color.White);
				if (amount > 9) {
					s.X -= 5;
					if (amount / 10 % 10 == 1)
						s.X += 1;
					DrawDigit(drawer, font, amount / 10 % 10, s, Color.White);
				}
			}

			return pos;
		}

		void DrawKeys(IDrawer drawer)
		{
			if (InDungeon) {
				int keys = GameStateManager.CurrentState.DungeonState.SmallKeys;
				drawer.DrawTexture(smallKey.Texture, new Vector2(100, 7 + yTranslate), smallKey.SourceRectangle, Color.White);
				// The key count goes straight to DrawDigit, so a count above 9 draws nothing.
				DrawDigit(drawer, font, keys, new Vector2(109, 5 + yTranslate), keys > 0 ? labelColor : fadedLabelColor);
			}
		}

		void DrawMainQuestItems(IDrawer drawer)
		{
			// Quest items are drawn in ItemDB order, 20 pixels apart from x = 50.
			float x = 50;
			for (int i = 0; i < ItemDB.MainQuestItems.Count; i++) {
				DrawQuestItem(drawer, ItemDB.MainQuestItems[i], x);
				x += 20;
			}
		}

		void DrawMap(IDrawer drawer)
		{
			if (!gameLayer.Map.HasMap)
				return;

			// The map centre slides with the panel. When fully open it sits at y = 61.
			Point mapCenter = new Point(84, yTranslate - MaxTranslate + 61);

			GameState gameState = GameStateManager.CurrentState;

			DungeonData dungeonData = MapDatabase.GetDungeon(gameLayer.Map.DungeonId);

			MapData drawMap = gameLayer.Map;

			// Draw background
			drawer.DrawTexture(mapBG.Texture, mapCenter.ToVector2(), mapBG.SourceRectangle, Color.White, Origin.Center);

			// Draw top map title
			drawer.DrawString(mapTitleFont, TextDB.GetText(drawMap.MapNameTextID).PlainText, new Vector2(88, yTranslate - MaxTranslate + 6), mapTitleColor, Origin.Top);

			// Draw dungeon floors
			if (dungeonData != null && dungeonData.Maps.Count > 1) {

				// From here on, rooms come from the selected floor. The title above was already
				// drawn from the player's current map.
				drawMap = MapDatabase.GetMap(dungeonData.Maps[currentFloor]);

				// Calculate height
				int floorOffsets = 0;
				// The count sets the list height so the labels centre on the map. Example: 3
				// floors with the map and a line spacing of 8 give a height of 16, so the labels
				// sit at -8, 0 and +8 from the centre.
				if (gameState.DungeonState.HasMap) {
					// If we have a dungeon map, show all floors
					floorOffsets = dungeonData.Maps.Count - 1;
				} else {
					// If we don't have a map, show only visited floors
					foreach (var mapName in dungeonData.Maps) {
						if (gameState.GetMapState(mapName).IsAnyRoomVisited())
							floorOffsets += 1;
					}
				}
			
				int height = floorOffsets * font.LineSpacing;
				int heightOffset = mapCenter.Y - (height / 2);

				// The list runs from the highest index down, so the last entry in Maps is listed
				// at the top.
				for (int i = dungeonData.Maps.Count - 1; i >= 0; i--) {
					if (gameState.DungeonState.HasMap || gameState.GetMapState(dungeonData.Maps[i]).IsAnyRoomVisited()) {
						MapData dungeonMap = MapDatabase.GetMap(dungeonData.Maps[i]);
						drawer.DrawString(font, GetFloorText(dungeonMap.IsBasement, dungeonMap.Floor), new Vector2(158, heightOffset), i == currentFloor ? mapFloorColor : mapFloorColorFaded, Origin.Left);

						if (i == currentFloor) {
							// Arrows appear only beside the current floor, and only toward floors
							// that CanChangeMapToFloor allows.
							if (i < dungeonData.Maps.Count - 1 && CanChangeMapToFloor(dungeonData, i + 1))
								drawer.DrawTexture(mapUpArrow.Texture, new Vector2(156, heightOffset - 1), mapUpArrow.SourceRectangle, Color.White, Origin.BottomRight);
							if (i > 0 && CanChangeMapToFloor(dungeonData, i - 1))
								drawer.DrawTexture(mapDownArrow.Texture, new Vector2(156, heightOffset), mapDownArrow.SourceRectangle, Color.White, Origin.TopRight);
						}

						heightOffset += font.LineSpacing;
					}
				}
			}

			// Visit state is read for the selected floor, not necessarily the floor the player is
			// on.
			MapGameState currentMapState = gameState.GetMapState(drawMap.Name);

			roomsToDraw.Clear();

			// Only draw rooms if we've visited them, making note of if we've been there before
			if (gameState.DungeonState.HasMap) {
				// Draw all of the rooms if the player has the map
				roomsToDraw.AddRange(drawMap.Rooms);
			} else {
				foreach (RoomData room in drawMap.Rooms) {
					if (currentMapState.IsRoomVisited(room.Id))
						roomsToDraw.Add(room);
				}
			}

			Point mapSize = new Point(drawMap.Width, drawMap.Height);
			Point mapOrigin = new Point(mapCenter.X - mapSize.X / 2, mapCenter.Y - mapSize.Y / 2);

			// Fill in the rooms
			foreach (RoomData room in roomsToDraw) {
				// Rooms are shrunk by one pixel in width and height here and again in the stroke
				// pass, so fill and outline line up.
				Rectangle rect = room.MapBounds;
				rect = rect.Translate(mapOrigin);
				rect.Width -= 1;
				rect.Height -= 1;

				drawer.FillRectangle(rect, mapRoomFillColor);
			}

			// Close openings between filled-in rooms
			FillMapDoorways(drawer, gameState, drawMap, currentMapState, mapOrigin, mapRoomFillColor, mapRoomFillColor);

			// The batch is ended so the door squares can be drawn with StencilMode.Write. The
			// later stroke pass reads that stencil, so this order must be kept.
			drawer.End();

			// Draw doorways backgrounds
			drawer.Begin(BlendMode.Alpha, StencilMode.Write);
			for (int y = 0; y < drawMap.HeightInScreens; y++) {
				for (int x = 0; x < drawMap.WidthInScreens; x++) {
					// Screens are stored row by row (index y * WidthInScreens + x), and a null
					// entry means there is no screen at that spot.
					ScreenData screenData = drawMap.ScreenData[y * drawMap.WidthInScreens + x];

					if (screenData == null)
						continue;

					// A screen is skipped unless its room was visited or the dungeon map is owned.
					bool hasBeenHere = currentMapState.IsRoomVisited(drawMap.Rooms[screenData.RoomIndex].Id);

					if (!hasBeenHere && !gameState.DungeonState.HasMap)
						continue;

					Rectangle rect = new Rectangle(x * MapConstants.ScreenWidth, y * MapConstants.ScreenHeight, MapConstants.ScreenWidth, MapConstants.ScreenHeight);
					rect = rect.Translate(mapOrigin);

					if (screenData.DoorUp)
						drawer.FillRectangle(new Rectangle(rect.Center.X - 1, rect.Top - 1, 2, 2), Color.Blue);

					if (screenData.DoorDown)
						drawer.FillRectangle(new Rectangle(rect.Center.X - 1, rect.Bottom - 2, 2, 2), Color.Red);

					if (screenData.DoorLeft)
						drawer.FillRectangle(new Rectangle(rect.Left - 1, rect.Center.Y - 1, 2, 2), Color.Blue);

					if (screenData.DoorRight)
						drawer.FillRectangle(new Rectangle(rect.Right - 2, rect.Center.Y - 1, 2, 2), Color.Red);
				}
			}
			drawer.End();

			// Stroke everything
			drawer.Begin(BlendMode.Alpha, StencilMode.ReadPositive);

			// Close openings between stroked-in rooms in various colors
			FillMapDoorways(drawer, gameState, drawMap, currentMapState, mapOrigin, mapRoomStrokeColorVisited, mapRoomStrokeColorUnvisited);

			foreach (RoomData room in roomsToDraw) {
				// Only on the player's own floor is the player's room outlined in the current-room
				// colour, for 30 of every 60 frames.
				bool isCurrentRoom = gameLayer.Map == drawMap && drawMap.GetRoom(gameLayer.Player.Position.ToPoint()) == room;
				bool hasBeenHere = currentMapState.IsRoomVisited(room.Id);

				Rectangle rect = room.MapBounds;
				rect = rect.Translate(mapOrigin);
				rect.Width -= 1;
				rect.Height -= 1;

				if (isCurrentRoom && ((ShipwreckGame.Instance.FrameCount % 60) < 30))
					drawer.StrokeRectangle(rect, mapRoomStrokeColorCurrent);
				else
					drawer.StrokeRectangle(rect, hasBeenHere ? mapRoomStrokeColorVisited : mapRoomStrokeColorUnvisited);

				// Icons are centred in the room, so a room with several flags draws them on top of
				// each other.
				if (room.Boss)
					drawer.DrawTexture(mapBossIcon.Texture, new Vector2(rect.Center.X, rect.Center.Y), mapBossIcon.SourceRectangle, Color.White, Origin.Center);

				if (room.BigHeart)
					drawer.DrawTexture(mapHeartIcon.Texture, new Vector2(rect.Center.X, rect.Center.Y), mapHeartIcon.SourceRectangle, Color.White, Origin.Center);

				if (room.Stairs)
					drawer.DrawTexture(mapStairsIcon.Texture, new Vector2(rect.Center.X, rect.Center.Y), mapStairsIcon.SourceRectangle, Color.White, Origin.Center);
			}
			drawer.End();

			// Restarts a plain batch, because Draw continues with the inventory and quest items
			// after this returns.
			drawer.Begin(BlendMode.Alpha, StencilMode.Off);
		}

		void DrawPlayerItemIcon(IDrawer drawer, int slot, string itemId)
		{
			// Equipped slots sit at x = 130 and x = 150 and slide with the strip.
			Vector2 pos = new Vector2(130 + (slot * 20), yTranslate + 1);
			drawer.DrawTexture(inventoryFrame.Texture, pos, inventoryFrame.SourceRectangle, Color.White);

			if (!string.IsNullOrEmpty(itemId)) {
				AtlasTexture icon = ItemDB.GetHudTexture(itemId);
				drawer.DrawTexture(icon.Texture, pos, icon.SourceRectangle, Color.White);
				pos = DrawItemQuantity(drawer, itemId, pos, icon);
			}
		}

		void DrawQuestItem(IDrawer drawer, MainQuestItemInfo item, float x)
		{
			AtlasTexture t = null;

			// An owned item shows its HUD sprite; otherwise its background sprite is shown.
			if (GameStateManager.CurrentState.HasItem(item.Id))
				t = TextureDB.GetTexture(item.HudSprite);
			else
				t = TextureDB.GetTexture(item.Background);

			drawer.DrawTexture(t.Texture, new Vector2(x, QuestItemY + yTranslate - MaxTranslate), t.SourceRectangle, Color.White);
		}

		/// <summary>
		/// Fills the one-pixel gap at each doorway. A door is drawn in visitedColor when the rooms
		/// on both sides were visited, and in unvisitedColor when it is shown only because the
		/// dungeon map is owned. DrawMap calls it once with the fill colour and once with the
		/// stroke colours.
		/// </summary>
		void FillMapDoorways(IDrawer drawer, GameState gameState, MapData map, MapGameState mapState, Point origin, Color visitedColor, Color unvisitedColor)
		{
			for (int y = 0; y < map.HeightInScreens; y++) {
				for (int x = 0; x < map.WidthInScreens; x++) {
					ScreenData screenData = map.GetScreenData(x, y);

					if (screenData == null)
						continue;

					bool hasBeenHere = mapState.IsRoomVisited(map.Rooms[screenData.RoomIndex].Id);

					if (!hasBeenHere && !gameState.DungeonState.HasMap)
						continue;

					Rectangle rect = new Rectangle(x * MapConstants.ScreenWidth, y * MapConstants.ScreenHeight, MapConstants.ScreenWidth, MapConstants.ScreenHeight);
					rect = rect.Translate(origin);

					// Each neighbour is found from the adjacent screen coordinate and the room
					// index of the screen there.
					bool drawDoorUp		= screenData.DoorUp		&& hasBeenHere && mapState.IsRoomVisited(map.Rooms[map.GetScreenData(x, y - 1).RoomIndex].Id);
					bool drawDoorDown	= screenData.DoorDown	&& hasBeenHere && mapState.IsRoomVisited(map.Rooms[map.GetScreenData(x, y + 1).RoomIndex].Id);
					bool drawDoorLeft	= screenData.DoorLeft	&& hasBeenHere && mapState.IsRoomVisited(map.Rooms[map.GetScreenData(x - 1, y).RoomIndex].Id);
					bool drawDoorRight	= screenData.DoorRight	&& hasBeenHere && mapState.IsRoomVisited(map.Rooms[map.GetScreenData(x + 1, y).RoomIndex].Id);

					if ((screenData.DoorUp && gameState.DungeonState.HasMap) || drawDoorUp)
						drawer.FillRectangle(new Rectangle(rect.Center.X - 2, rect.Top - 1, 4, 1), drawDoorUp ? visitedColor : unvisitedColor);
					if ((screenData.DoorDown && gameState.DungeonState.HasMap) || drawDoorDown)
						drawer.FillRectangle(new Rectangle(rect.Center.X - 2, rect.Bottom, 4, 1), drawDoorDown ? visitedColor : unvisitedColor);
					if ((screenData.DoorLeft && gameState.DungeonState.HasMap) || drawDoorLeft)
						drawer.FillRectangle(new Rectangle(rect.Left - 1, rect.Center.Y - 2, 1, 4), drawDoorLeft ? visitedColor : unvisitedColor);
					if ((screenData.DoorRight && gameState.DungeonState.HasMap) || drawDoorRight)
						drawer.FillRectangle(new Rectangle(rect.Right, rect.Center.Y - 2, 1, 4), drawDoorRight ? visitedColor : unvisitedColor);
				}
			}
		}

		string GetFloorText(bool isBasement, int floor)
		{
			string text;
			// Basement and normal floor labels are cached separately, because the same number can
			// be both.
			if ((isBasement && basementText.TryGetValue(floor, out text)) || (!isBasement && floorText.TryGetValue(floor, out text)))
				return text;
			
			// The text key is the prefix joined with the number: floor 2 looks up "floor2" and
			// basement 1 looks up "basement1".
			text = TextDB.GetText((isBasement ? "basement" : "floor") + floor).PlainText;
			if (isBasement)
				basementText[floor] = text;
			else
				floorText[floor] = text;
			return text;
		}

		void GetHudColors(AtlasTexture tex)
		{
			// Copies the palette's source-rectangle pixels from mip level 0 into hudColors.
			tex.Texture.GetData(0, tex.SourceRectangle, hudColors, 0, hudColors.Length);
		}

		void ResetInventoryMarkerBlink()
		{
			// The marker restarts visible with its full show time.
			inventoryMarkerBlinkTimer = 0;
			drawInventoryMarker = true;
		}
	}
}
