/*
 * Runs the animated title screen and then the main menu, driven by a State value that Update
 * advances once per call: fade in from black, hold for 60 updates, pan the scene into place, fade
 * the title in, then show the menu. OnAdded starts the fade and camera tweens. Update advances
 * only the tween that belongs to the current state. Draw reads both tweens' current values every
 * frame, whatever the state. HandleInput can skip straight to the menu, and once there it hands
 * input to the Menu, whose items push the player select or options layer or exit the game.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Shipwreck.Audio;
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Menus;
using Shipwreck.Utility;

namespace Shipwreck.Layers
{
	/// <summary>
	/// A layer that represents the main menu of the game. 
	/// Handles selection of new game, options and exit.
	/// </summary>
	class MainMenuLayer : Layer
	{
		private enum State
		{
			FadeIn,			// Screen fading from black to show the background
			PauseAtTop,		// Screen pausing for a second
			PanningDown,	// Screen shifting the view down to reveal the title
			FadingTitle,	// The title fades in
			PressStart,		// Waiting for the player to "press start" on a controller
			AtMenu			// The player is interacting with the menu.
		}

		private readonly Vector2Tween _cameraTween = new Vector2Tween();
		private readonly AtlasTexture _cloudGroup;
		private readonly ColorTween _fadeTween = new ColorTween();
		private readonly Menu _menu;
		private readonly AtlasTexture _moon;
		private readonly AtlasTexture _rain;
		private readonly Animation _rainAnimation;
		private readonly Animation _rippleAnimation;
		private readonly AtlasTexture _ripples;
		private readonly AtlasTexture _ship;
		private readonly AtlasTexture _title;
		private readonly AtlasTexture _waterBg;
		private readonly AtlasTexture _waterFg;
		private int _pauseAtTop = 60;
		private int _shipBob = -90;
		private State _state = State.FadeIn;
		private Color _titleColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);

		public MainMenuLayer()
		{
			_menu = new Menu(FontDatabase.GetFont("dialog"))
			        {
			        	Position = new Point(30, 62), 
						DeselectedItemColor = new Color(118, 186, 205), 
						DrawMarker = false
			        };

			// Items sit 17 pixels apart (y = 0, 17, 34), relative to the menu position (30, 62).
			int y = 0;

			// Start
			_menu.Items.Add(new ActionMenuItem("start", new Point(0, y), () => LayerManager.AddLayer(new PlayerSelectLayer())));
			y += 17;
			_menu.Items.Add(new ActionMenuItem("options", new Point(0, y), () => LayerManager.AddLayer(new OptionsLayer())));
			y += 17;
			MenuItem exitMenuItem = new ActionMenuItem("exit", new Point(0, y), ShipwreckGame.Instance.Exit);
			_menu.Items.Add(exitMenuItem);

			_title = TextureDB.GetTexture("title");
			_waterBg = TextureDB.GetTexture("title_water_bg");
			_waterFg = TextureDB.GetTexture("title_water_fg");
			_ripples = TextureDB.GetTexture("title_ripple");
			TextureDB.GetTexture("title_cloud");
			_cloudGroup = TextureDB.GetTexture("title_cloudgroup");
			_moon = TextureDB.GetTexture("title_moon");
			_rain = TextureDB.GetTexture("title_rain");
			_ship = TextureDB.GetTexture("title_ship");

			// Each frame's source rectangle is shifted by the sprite's atlas origin, so the frames
			// select the sprite's own region when drawn from the shared atlas texture.
			_rippleAnimation = new Animation(TextureDB.GetSpriteAnimations("title_ripple")["default"]);
			for (int i=0;i<_rippleAnimation.Frames.Length;i++)
			{
				_rippleAnimation.Frames[i].SourceRect = 
					_rippleAnimation.Frames[i].SourceRect.Translate(
						new Point(_ripples.SourceRectangle.X, _ripples.SourceRectangle.Y));
			}
			_rainAnimation = new Animation(TextureDB.GetSpriteAnimations("title_rain")["default"]);
			for (int i = 0; i < _rainAnimation.Frames.Length; i++)
			{
				_rainAnimation.Frames[i].SourceRect =
					_rainAnimation.Frames[i].SourceRect.Translate(
						new Point(_rain.SourceRectangle.X, _rain.SourceRectangle.Y));
			}
		}

		public override void Draw(IDrawer drawer)
		{
			// Every scene layer adds this offset. The moon adds only half of it, so it moves at
			// half speed: at the start offset (0, 130) the moon sits at (12, 95) instead of (12,
			// 30).
			Vector2 cameraCurrent = _cameraTween.CurrentValue;

			// Parallax moon
			drawer.DrawTexture(_moon.Texture, new Vector2(12, 30) + cameraCurrent * 0.5f, _moon.SourceRectangle, Color.White);
			// Clouds
			drawer.DrawTexture(_cloudGroup.Texture, new Vector2(0, ShipwreckGame.ScreenHeight-_waterBg.SourceRectangle.Height) + cameraCurrent, _cloudGroup.SourceRectangle, Color.White, Origin.Left);

			// Water Bg
			drawer.DrawTexture(_waterBg.Texture, new Vector2(0, ShipwreckGame.ScreenHeight) + cameraCurrent, _waterBg.SourceRectangle, Color.White, Origin.BottomLeft);

			// Ship
			drawer.DrawTexture(_ship.Texture, new Vector2(ShipwreckGame.ScreenWidth - _ship.SourceRectangle.Width, 51 + (float)Math.Sin(_shipBob/15)) + cameraCurrent, _ship.SourceRectangle, Color.White);

			// Water Fg
			drawer.DrawTexture(_waterFg.Texture, new Vector2(0, ShipwreckGame.ScreenHeight) + cameraCurrent, _waterFg.SourceRectangle, Color.White, Origin.BottomLeft);

			// ripples
			drawer.DrawTexture(_ripples.Texture, new Vector2(ShipwreckGame.ScreenWidth - _ship.SourceRectangle.Width - 21, 105) + cameraCurrent, _rippleAnimation.CurrentFrame.SourceRect, Color.White);

			// rain
			for (int x = 0; x < ShipwreckGame.ScreenWidth; x += 64)
				for (int y = 0; y < ShipwreckGame.ScreenHeight; y += 64)
					drawer.DrawTexture(_rain.Texture, new Vector2(x, y), _rainAnimation.CurrentFrame.SourceRect, Color.White);

			// title
			drawer.DrawTexture(_title.Texture, new Vector2(88, 25), _title.SourceRectangle, _titleColor, Origin.Center);

			// The menu or the prompt is drawn after the scene, so the fade rectangle below darkens
			// it too.
			if (_state == State.AtMenu)
			{
				_menu.Draw(drawer);
			}
			else if (_state == State.PressStart)
			{
				drawer.DrawString(_menu.Font, "Press Start", _menu.Position.ToVector2(), Color.White);
			}

			// darken screen if not fully faded in
			drawer.FillRectangle(new Rectangle(0, 0, ShipwreckGame.ScreenWidth, ShipwreckGame.ScreenHeight), _fadeTween.CurrentValue);
		}

		public override void HandleInput(InputState input)
		{
			// In every state before AtMenu, any confirm or cancel button skips the intro, except
			// in PressStart, which waits only for Start or A.
			if (_state != State.AtMenu)
			{
				if (_state == State.PressStart)
				{
					// Check for the start being pressed on any controller
					for (int i=0;i<4;i++)
					{
						// The first controller, from 0 to 3, that presses Start or A becomes the
						// primary player.
						if (Input.Input.IsPressed(Buttons.Start, i) || Input.Input.IsPressed(Buttons.A, i))
						{
							Sfx.Play("menu_item_activate");
							ShipwreckGame.Instance.PrimaryPlayer = (PlayerIndex)i;
							_state = State.AtMenu;
							return;
						}
					}
				}
				else if (input.AJustPressed || input.StartJustPressed || input.BackJustPressed || input.BJustPressed)
				{
					// quick-complete the animation and go to the menu
					_state = State.AtMenu;
					// Both tweens are forced to finish because Update stops advancing them once
					// the state is AtMenu. Draw would otherwise keep using their partial values,
					// leaving the screen dark or the scene mid-pan.
					_cameraTween.Stop(StopBehavior.ForceComplete);
					_fadeTween.Stop(StopBehavior.ForceComplete);
					_titleColor = Color.White;

					Sfx.Play("menu_item_activate");
				}
			}
			else
			{
				// normal at-menu input handling
				_menu.HandleInput(input);
			}
		}

		public override void OnAdded()
		{
			ShipwreckGame.Instance.ClearColor = Color.Black;
			Music.Play("menu");
			// The fade overlay goes from opaque black to transparent black over 60 steps, and the
			// camera goes from (0, 130) to zero over 130 steps with an easing curve. Both start
			// here, so each time the layer is added the intro replays from the top.
			_fadeTween.Start(Color.Black, Color.Black.ColorWithAlpha(0), 60, ScaleFuncs.Linear);
			_cameraTween.Start(new Vector2(0, 130), Vector2.Zero, 130, ScaleFuncs.SineEaseOut);

			base.OnAdded();
		}

		public override void Update(float dt)
		{
			// The ship's bob counter starts at -90 and wraps back to 0 after reaching 359.
			_shipBob = (_shipBob + 1) % 360;
			_rippleAnimation.Update();
			_rainAnimation.Update();

			switch (_state)
			{
				case State.FadeIn:
					_fadeTween.Update();
					if (_fadeTween.State == TweenState.Stopped) _state = State.PauseAtTop;
					break;
				// _pauseAtTop counts down once per update, so the hold lasts 60 updates before
				// panning starts.
				case State.PauseAtTop : 
					_pauseAtTop--;
					if (_pauseAtTop <= 0) _state = State.PanningDown;
					break;
				case State.PanningDown :
					_cameraTween.Update();
					if (_cameraTween.State == TweenState.Stopped) _state = State.FadingTitle;
					break;
				case State.FadingTitle:
					// Alpha rises by 3 per update, so the title takes 85 updates to go from 0 to
					// 255. Math.Min caps the value at exactly 255, so the equality test below is
					// sure to be met.
					_titleColor.A = (byte) Math.Min(255, _titleColor.A + 3);
					if (_titleColor.A == 255) _state = State.AtMenu;
					break;
			}

			base.Update(dt);
		}
	}
}
