using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Audio;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.Logging;
using Shipwreck.Maps;
using Shipwreck.Script;
using Shipwreck.State;
using Shipwreck.Text;

namespace Shipwreck
{
	/// <summary>
	/// The game: loads the content, runs the layers at a fixed 60 Hz and draws them into the
	/// 176x164 screen, scaled to the window.
	/// </summary>
	public class ShipwreckGame : Game
	{
		public const int ScreenWidth = 176;
		public const int ScreenHeight = 164;
		private const int WindowScale = 3;

		private readonly GraphicsDeviceManager graphics;
		private RenderTarget2D screen;

		public ShipwreckGame()
		{
			Instance = this;
			Logger = LoggerFactory.Create();
			Settings.Load();

			graphics = new GraphicsDeviceManager(this);
			graphics.PreferredBackBufferWidth = ScreenWidth * WindowScale;
			graphics.PreferredBackBufferHeight = ScreenHeight * WindowScale;
			graphics.IsFullScreen = Settings.FullScreen;
			IsFixedTimeStep = true;
			TargetElapsedTime = TimeSpan.FromSeconds(1 / 60.0);
			Window.Title = "Shipwreck";
		}

		public static ShipwreckGame Instance { get; private set; }

		public Logger Logger { get; }

		public int FrameCount { get; private set; }

		public Color ClearColor { get; set; } = Color.Black;

		internal Drawer Drawer { get; private set; }

		public PlayerIndex PrimaryPlayer { get; set; } = PlayerIndex.One;

		public void ChangeFullScreen()
		{
			graphics.IsFullScreen = Settings.FullScreen;
			graphics.ApplyChanges();
		}

		/// <summary>
		/// Replaces every layer with the game's own: the world, the letterbox over the HUD strip,
		/// the HUD and the script layer on top. An empty save slot starts a new game.
		/// </summary>
		public static void PushGameLayers()
		{
			LayerManager.RemoveAllLayers();
			if (GameStateManager.CurrentState == null)
				GameStateManager.NewState();

			// The HUD and script layers must exist while GameLayer loads its first map.
			var hud = new HudLayer();
			var script = new ScriptLayer();
			LayerManager.AddLayer(new GameLayer());
			LayerManager.AddLayer(new LetterboxLayer());
			LayerManager.AddLayer(hud);
			LayerManager.AddLayer(script);
		}

		public static void FadeToGameLayers()
		{
			var fade = new FadeThroughColorLayer();
			LayerManager.AddLayer(fade);
			Music.FadeOut();
			fade.FadeOut(PushGameLayers);
		}

		protected override void LoadContent()
		{
			Drawer = new Drawer(GraphicsDevice);
			screen = new RenderTarget2D(GraphicsDevice, ScreenWidth, ScreenHeight, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);

			TextureDB.Load(GraphicsDevice);
			FontDatabase.Load(GraphicsDevice);
			TextDB.Init();
			Sfx.Initialize();
			Sfx.Volume = Settings.SoundVolume / 10f;
			Music.Initialize();
			MapDatabase.Init();
			ScriptDB.Init();
			Steam.Init();

			LayerManager.AddLayer(new SplashLayer());
		}

		protected override void Update(GameTime gameTime)
		{
			FrameCount++;
			Input.Input.Update();
			LayerManager.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
			Music.Update();
			Sfx.Update();
			Steam.Update();
			base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime)
		{
			// Layers may render into targets of their own first, and leave the back buffer bound.
			LayerManager.PreDraw();

			GraphicsDevice.SetRenderTarget(screen);
			GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil, ClearColor, 0, 0);
			Drawer.Begin();
			LayerManager.Draw(Drawer);
			Drawer.End();
			GraphicsDevice.SetRenderTarget(null);

			// The screen is scaled by a whole number where it fits, and letterboxed.
			var viewport = GraphicsDevice.Viewport;
			float scale = Math.Min((float)viewport.Width / ScreenWidth, (float)viewport.Height / ScreenHeight);
			if (scale >= 1)
				scale = (float)Math.Floor(scale);
			var size = new Point((int)(ScreenWidth * scale), (int)(ScreenHeight * scale));
			GraphicsDevice.Clear(Color.Black);
			Drawer.SpriteBatch.Begin(samplerState: SamplerState.PointClamp);
			Drawer.SpriteBatch.Draw(screen, new Rectangle((viewport.Width - size.X) / 2, (viewport.Height - size.Y) / 2, size.X, size.Y), Color.White);
			Drawer.SpriteBatch.End();

			base.Draw(gameTime);
		}

		protected override void OnExiting(object sender, ExitingEventArgs args)
		{
			Steam.Shutdown();
			base.OnExiting(sender, args);
		}
	}
}
