/*
 * Runs the playable map: it owns the current map data, the entity World, the Camera, the Player
 * and the layers stacked alongside it, and drives them every frame. A map change takes three
 * steps: LoadMap records the target and starts a fade-out, Update waits for the fade to end and
 * then one more frame, and then calls DoLoadMap, which rebuilds the World from the map's layers
 * and objects and starts the fade-in; when that fade finishes, Update removes the fade layer. When
 * no fade is pending, Update chooses what moves this frame: only the camera while it animates,
 * only the player while falling, animated scenery while text is shown, or the whole World
 * otherwise. Draw renders the World, an optional still image captured in PreDraw, a presented item
 * and a stencil-based darkness overlay for dark rooms. The respawn map and marker are worked out
 * on each load and written into the game state when the player dies or the game quits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shipwreck.Audio;
using Shipwreck.Entities;
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Maps;
using Shipwreck.Physics;
using Shipwreck.Script;
using Shipwreck.Script.Sequences;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Layers
{
  class GameLayer : Layer
  {
    /// <summary>
    /// Looked up through LayerManager on every access, so it gives whatever GameLayer is currently
    /// in the layer stack.
    /// </summary>
    public static GameLayer Instance => LayerManager.FindLayerByType<GameLayer>();

    /// <summary>
    /// Camera, World and Player are replaced on every DoLoadMap, so references to them held
    /// elsewhere go stale after a map change.
    /// </summary>
    public Camera Camera;
    public MapData Map;
    public World World;
    public StormLayer StormLayer;
    public TileCollider TileCollisions;
    /// <summary>
    /// Non-null only while a fade is in progress or pending; Update checks it for null to tell
    /// whether normal gameplay may run, and sets it back to null once the fade-in has finished.
    /// </summary>
    public FadeThroughColorLayer FadeLayer;
    /// <summary>
    /// Keyed by the map's layer names and rebuilt on each load. A later layer with the same name
    /// overwrites the entry, but both layers stay in the World.
    /// </summary>
    public Dictionary<string, TileLayer> TileLayers = new Dictionary<string, TileLayer>();
    public Player Player = null;

    public HunterSwordChallengeLogic SwordChallenge = null;
    /// <summary>
    /// DoLoadMap resets HunterChallengeTime to -1 on every load; the two counters below are not
    /// touched in this class.
    /// </summary>
    public int HunterChallengeTime = -1;
    public int HunterChallengeTargetsRemaining = -1;
    public int HunterChallengeHitsRemaining = -1;

    /// <summary>
    /// Set in DoLoadMap when the map spawns a BossGhost. While text is displayed it is kept
    /// updating, and it gets PrepareScene after the entities are in the world.
    /// </summary>
    private BossGhost bossGhost = null;

    /// <summary>
    /// Each lit torch that overlaps a dark room lowers that room's darkness alpha by this amount.
    /// Starting from 1, one torch gives 0.5 and two torches give 0.
    /// </summary>
    private const float lightPerTorch = 0.5f;

    private AtlasTexture interactIcon;
    private readonly AtlasTexture playerMask;
    private readonly AtlasTexture lanternMask;
    private readonly Animation lanternMaskAnimation;
    private SpriteFont font;

    /// <summary>
    /// Target of a pending LoadMap. Update passes it to DoLoadMap once the fade-out ends, then
    /// clears it.
    /// </summary>
    private string newMapName, newMapMarker;
    /// <summary>
    /// Makes Update wait one extra frame after the fade-out finishes before the load is done.
    /// </summary>
    private bool loadNextFrame = false;
    private bool playIntroductionSequence = false;
    /// <summary>
    /// Filled at the end of DoLoadMap. ApplyRespawnMapValues copies them into the game state on
    /// death or quit, and they are cleared once used.
    /// </summary>
    private string respawnMap, respawnMarker;
    private Boat boat;

    private Action onDoLoad;

    /// <summary>
    /// Static, so one screen-sized render target is created by the first GameLayer and shared by
    /// every later instance.
    /// </summary>
    private static RenderTarget2D lostEffectTarget = null;
    /// <summary>
    /// Set by CaptureLostEffectScreenshot. PreDraw consumes it by rendering the World into
    /// lostEffectTarget once.
    /// </summary>
    private bool captureFrameForLostEffect = false;
    private Vector2 lostEffectPosition = Vector2.Zero;
    /// <summary>
    /// While true, Draw draws the captured image over the World. It is cleared when a camera
    /// animation finishes.
    /// </summary>
    private bool drawLostEffect = false;

    /// <summary>
    /// Frames left before the fade-in starts after sleeping in a bed. While it is above zero,
    /// Update returns early and HandleInput ignores the player.
    /// </summary>
    private int sleepWait = 0;
    private bool sleepAfterLoad = false;

    /// <summary>
    /// Set by UpdateEntityActiveStates(false), so the activity pass runs at the end of the next
    /// normal Update.
    /// </summary>
    private bool updateActiveStatesNextFrame = false;

    public Vector2 PresentingItemOffset = new Vector2(0, 16);

    /// <summary>
    /// True as soon as any room marked Dark overlaps the camera's game bounds, even if other
    /// visible rooms are lit. DrawDarkness uses it as an early exit.
    /// </summary>
    public bool IsDark
    {
      get
      {
        foreach(RoomData r in Map.Rooms)
        {
          Rectangle worldBounds = r.WorldBounds;

          if(this.Camera.GameBounds.Intersects(worldBounds))
          {
            if(r.Dark)
              return true;
          }
        }

        return false;
      }
    }

    public GameLayer()
    {
        // Only the first instance allocates the shared target, sized to the game's screen width
        // and height.
        if ( lostEffectTarget == null )
            lostEffectTarget = new RenderTarget2D(ShipwreckGame.Instance.GraphicsDevice, ShipwreckGame.ScreenWidth, ShipwreckGame.ScreenHeight);
        interactIcon = TextureDB.GetTexture("interact");

        lanternMask = TextureDB.GetTexture("lantern_mask");
        lanternMaskAnimation = new Animation(TextureDB.GetSpriteAnimations("lantern_mask")["default"]);
        // The animation frames hold source rectangles relative to the lantern mask's own region,
        // so each one is shifted by that region's atlas origin. For example, a frame at (16,0)
        // inside a region at (128,64) becomes (144,64) in the atlas texture.
        for ( int i = 0; i < lanternMaskAnimation.Frames.Length; i++ )
        {
            lanternMaskAnimation.Frames[i].SourceRect = lanternMaskAnimation.Frames[i].SourceRect.Translate(new Point(lanternMask.SourceRectangle.X, lanternMask.SourceRectangle.Y));
        }

        playerMask = TextureDB.GetTexture("player_glow_mask");

        font = FontDatabase.GetFont("hud");
    }


    /// <summary>
    /// Only records the request and the current camera position. The actual render happens in the
    /// next PreDraw, and Draw starts showing the image in the same frame.
    /// </summary>
    public void CaptureLostEffectScreenshot()
    {
        captureFrameForLostEffect = true;
        drawLostEffect = true;
        lostEffectPosition = Camera.Position;
    }

    /// <summary>
    /// Clears the pending respawn target, so a later death or quit leaves the game state's map and
    /// entrance as they are.
    /// </summary>
    public void DisableRespawnMapValues()
    {
        respawnMap = null;
        respawnMarker = null;
    }

    #region Overrides

    public override void Draw(IDrawer drawer)
    {
      // Draw order matters: World first, then the captured image and the player on top of it, then
      // the presented item, with darkness last so it covers all of them.
      World.Draw(drawer);

      if ( drawLostEffect )
      {
        // lostEffectPosition is stored in world space, so subtracting the camera position keeps
        // the captured image fixed to the world while the camera scrolls.
        drawer.DrawTexture(lostEffectTarget, lostEffectPosition - Camera.Position, null, Color.White);
        // The player is drawn again so it stays visible above the still image, which was captured
        // with the player hidden.
        Player.Instance.Draw(drawer, Camera);
      }

      if(Player.PresentingItem && Player.ItemToPresent != null)
      {
        // The item is centred PresentingItemOffset above the player's screen position; with the
        // default (0,16), that is 16 px higher.
        Vector2 position = Player.Position - Camera.Position - PresentingItemOffset;
        drawer.DrawTexture(Player.ItemToPresent.Texture, position, Player.ItemToPresent.SourceRectangle, Color.White, Origin.Center, 0, 1, Mirror.None);
      }

      DrawDarkness(drawer);
    }

    public override void HandleInput(InputState input)
    {
      // Pausing takes priority, so the player gets no input on the frame the pause layer is added.
      if(input.PauseGame)
      {
        LayerManager.AddLayer(new PauseLayer());
      }
      else if(Camera != null && !Camera.IsAnimating && sleepWait <= 0)
      {
        Player.HandleInput(input);
      }
    }

    /// <summary>
    /// Convenience overloads: default fade colour black, no callback.
    /// </summary>
    public void LoadMap(string mapName, string entranceName)
    {
      LoadMap(mapName, entranceName, Color.Black);
    }

    public void LoadMap(string mapName, string entranceName, Color fadeColor)
    {
      LoadMap(mapName, entranceName, fadeColor, null);
    }

    /// <summary>
    /// Only starts the transition. The map is actually built later by DoLoadMap, called from
    /// Update, which also calls onDoLoad once on the new map.
    /// </summary>
    public void LoadMap(string mapName, string entranceName, Color fadeColor, Action onDoLoad)
    {
      this.onDoLoad = onDoLoad;

      // Input stays off during the fade; the new Player that DoLoadMap creates replaces this one.
      Player.EnableInput = false;

      this.newMapName = mapName;
      this.newMapMarker = entranceName;

      // A new fade layer is added and stored in FadeLayer, which makes Update switch into its
      // fade-waiting path.
      LayerManager.AddLayer(FadeLayer = new FadeThroughColorLayer() { FadeColor = fadeColor });

      // A bed entrance in town_inn_2 counts as sleeping: the fade is slowed to 60 and DoLoadMap
      // then holds the screen dark for sleepWait frames.
      if(mapName == "town_inn_2" && entranceName.StartsWith("bed_"))
      {
        FadeLayer.FadeTime = 60;
        this.sleepAfterLoad = true;
      }

      FadeLayer.FadeOut();

      // Looked up only to compare its music with what is playing now; DoLoadMap fetches the map
      // again.
      var map = MapDatabase.GetMap(this.newMapName);

      // If we want to fade the music out, do that here
      // But don't do it if the sequence of events is going to also immediately start a storm
      // Because fading out the current overworld music would cause problems
      if(!GameStateManager.CurrentState.IsStormy || !(mapName == "overworld" || mapName == "beach") || Music.Current != "storm")
      {
        // Fades out if the entrance music is set and differs from the current track, or if the
        // map's music is "STOP". An empty entrance music value with any other map music keeps the
        // current track playing.
        if(!string.IsNullOrEmpty(map.GetMusic(entranceName)) && Music.Current != map.GetMusic(entranceName))
          Music.FadeOut();
        else if(map.Music == "STOP")
          Music.FadeOut();
      }
    }

    public override void OnAdded()
    {
      // The storm layer is created once here; UpdateStormLayer only toggles it on later loads.
      LayerManager.AddLayer(this.StormLayer = new StormLayer());
      // An inactive, fully black fade layer, so the first DoLoadMap can fade in from black with no
      // fade-out first.
      LayerManager.AddLayer(this.FadeLayer = new FadeThroughColorLayer() { CurrentColor = Color.Black, Active = false });
      // Loads the saved map straight away, bypassing the LoadMap fade-out path.
      DoLoadMap(GameStateManager.CurrentState.Map, GameStateManager.CurrentState.MapEntrance);
    }

    public override void OnRemoved(bool isGameQuitting)
    {
      // When the game quits, every live RoomReset is reset and the respawn target is written into
      // the game state. Removal for any other reason does neither.
      if ( isGameQuitting )
      {
        foreach ( WeakReference reference in RoomReset.Instances )
        {
          if ( reference.IsAlive )
          {
            ((RoomReset)reference.Target).DoReset();
          }
        }
        this.ApplyRespawnMapValues();
      }
    }

    public override void PreDraw()
    {
        // Runs before Draw. It temporarily moves the camera, renders the World without the player
        // into lostEffectTarget, then restores everything.
        if ( captureFrameForLostEffect )
        {
            GraphicsDevice device = ShipwreckGame.Instance.GraphicsDevice;
            Drawer drawer = ShipwreckGame.Instance.Drawer;

            Vector2 oldCameraPosition = Camera.Position;
            Camera.WarpRendering = true;
            // The capture is rendered with the camera 20 px lower, and lostEffectPosition is then
            // set 20 px lower too. Draw places the image at lostEffectPosition - Camera.Position,
            // which is (0,20) while the camera has not moved, so the image lines up with the live
            // world.
            Camera.Position = lostEffectPosition + new Vector2(0, 20);
            Player.IsVisible = false;

            // The render target must be unbound again, by setting it to null, before the normal
            // frame is drawn, or the frame would be drawn into the capture.
            device.SetRenderTarget(lostEffectTarget);
            device.Clear(ShipwreckGame.Instance.ClearColor);
            drawer.Begin();
            World.Draw(drawer);
            drawer.End();
            device.SetRenderTarget(null);

            Camera.WarpRendering = false;
            Camera.Position = oldCameraPosition;
            Player.IsVisible = true;

            lostEffectPosition = oldCameraPosition + new Vector2(0, 20);
            captureFrameForLostEffect = false;
        }
    }

    public override void Update(float dt)
    {
        // When the game window is inactive or the overlay is visible, a pause layer is added, but
        // only in a calm moment: HUD closed, no script running, no fade, no camera animation and
        // no existing pause layer.
        if ( !ShipwreckGame.Instance.IsActive || Steam.IsOverlayVisible )
        {
            HudLayer hud = LayerManager.FindLayerByType<HudLayer>();

            if ( hud.State == HUDState.Closed && !ScriptLayer.Instance.IsRunning && FadeLayer == null && !Camera.IsAnimating && LayerManager.FindLayerByType<PauseLayer>() == null )
            {
                LayerManager.AddLayer(new PauseLayer());
                return;
            }
        }

        // Sound effects are muted for as long as the player is dead.
        Sfx.EnablePlaying = !Player.IsDead;

        // Post-sleep countdown, one step per Update. When it reaches zero the fade layer is
        // switched on and starts fading in; nothing else updates until then.
        if (sleepWait > 0)
        {
            sleepWait--;
            if(sleepWait <= 0)
            {
                FadeLayer.Active = true;
                FadeLayer.FadeIn();
            }
            return;
        }

        // Cleared once the introduction script is no longer running; DoLoadMap reads this flag to
        // decide on music and the intro sequence.
        if ( playIntroductionSequence && !ScriptLayer.Instance.IsRunning )
        {
            playIntroductionSequence = false;
        }

        // On the overworld, a set ghost_taunt marker starts that script and skips the rest of the
        // frame. While the script runs, the IsRunning check keeps it from being started again.
        if(Map.Name == "overworld" && !ScriptLayer.Instance.IsRunning)
        {
          if(GameStateManager.CurrentState.CheckMarker("ghost_taunt"))
          {
            ScriptLayer.Instance.RunScript(ScriptDB.GetScript("ghost_taunt"));
            return;
          }
        }

        // Fade handling: while fading, only the camera updates. After a fade-out with a pending
        // map, one frame is spent setting loadNextFrame and the next frame loads. After a fade-in
        // with nothing pending, the fade layer is removed and entity activity is recalculated.
        if ( FadeLayer != null )
        {
            if ( FadeLayer.IsFading )
            {
                Camera.Update();
                return;
            }
            else if ( !string.IsNullOrEmpty(newMapName) )
            {
                if ( loadNextFrame )
                {
                    DoLoadMap(newMapName, newMapMarker);
                    newMapName = null;
                    newMapMarker = null;
                    loadNextFrame = false;
                    return;
                }
                else
                {
                    loadNextFrame = true;
                    return;
                }
            }
            else
            {
                LayerManager.RemoveLayer(FadeLayer);
                FadeLayer = null;
                UpdateEntityActiveStates();
                return;
            }
        }

        GameState gameState = GameStateManager.CurrentState;

        // Game time only advances during normal play, not during fades, the sleep wait,
        // ghost_taunt start frames or pause.
        gameState.ElapseTime(TimeSpan.FromSeconds(dt));

        lanternMaskAnimation.Update();

        // On death the respawn target is moved into the game state; ApplyRespawnMapValues clears
        // it afterwards, so this happens only once per load.
        if ( Player.IsDead )
        {
            this.ApplyRespawnMapValues();
        }

        // While the camera animates, only the camera moves. When the animation ends in this frame,
        // entity activity is recalculated for the new screen and the captured image is dropped.
        if ( Camera.IsAnimating )
        {
            Camera.Update();

            if ( !Camera.IsAnimating )
            {
                UpdateEntityActiveStates();
                drawLostEffect = false;
            }
        }
        else if ( Player.IsFalling )
        {
            Player.Update();
            World.ApplyQueuedChanges();
        }
        else if ( ScriptLayer.Instance.IsDisplayingText )
        {
            foreach ( KeyValuePair<string, TileLayer> pair in this.TileLayers )
            {
                pair.Value.Update();
            }

            if ( bossGhost != null )
            {
                bossGhost.Update();
            }

            if ( boat != null )
            {
                boat.Update();
                boat.waves.Update();
            }

            World.ApplyQueuedChanges();
            Camera.Update();
        }
        else
        {
            World.Update();
        }

        // Deferred request from UpdateEntityActiveStates(false); the call clears the flag.
        if ( updateActiveStatesNextFrame )
        {
            UpdateEntityActiveStates();
        }
    }

    public void UpdateEntityActiveStates()
    {
        this.UpdateEntityActiveStates(true);
    }

    /// <summary>
    /// Entities are active if they implement IAlwaysUpdate, if their collider bounds overlap the
    /// camera's game bounds, or, without a collider, if their position lies inside those bounds.
    /// Projectiles that fail the test are removed instead of paused; anything else is deactivated.
    /// Passing false only schedules the pass for the end of the next Update.
    /// </summary>
    public void UpdateEntityActiveStates(bool doItNow)
    {
        if ( doItNow )
        {
            foreach ( Entity e in World.Entities )
            {
                if ( e is IAlwaysUpdate || (e.Collider != null && e.Collider.WorldBounds.Intersects(Camera.GameBounds)) || (e.Collider == null && Camera.GameBounds.Contains(e.Position.ToPoint())) )
                    e.IsActive = true;
                else if ( e is Projectile )
                    World.Remove(e);
                else
                    e.IsActive = false;
            }

            updateActiveStatesNextFrame = false;
        }
        else
        {
            updateActiveStatesNextFrame = true;
        }
    }

    /// <summary>
    /// The storm only shows on overworld and beach. Turning it on there also starts the "storm"
    /// music; turning it off does not change the music.
    /// </summary>
    public void UpdateStormLayer(bool active)
    {
      if(active && (Map.Name == "overworld" || Map.Name == "beach"))
      {
        StormLayer.Active = true;
        Music.Play("storm");
      }
      else
      {
        StormLayer.Active = false;
      }
    }

    #endregion Overrides

    #region Private

    /// <summary>
    /// Adds two inactive collider entities. One has a pair of 1 px strips along every screen edge
    /// inside the map, masked ScreenBarrier. The other has four strips just outside the map, masked
    /// WorldEdge.
    /// </summary>
    private void AddScreenBoundaries()
    {
        Entity screenEntity = new Entity()
        {
            Mask = (int)Masks.ScreenBarrier,
            Name = "Screen Colliders",
            IsActive = false
        };
        ColliderList cl = new ColliderList();
        screenEntity.Collider = cl;

        World.Add(screenEntity);

        // The bound is inclusive, so HeightInScreens + 1 edges get strips, including the top and
        // bottom of the map. For edge i with screens H px tall, the strips lie on rows i*H-1 and
        // i*H; with H = 160 and i = 1 that gives rows 159 and 160, one on each side of the edge.
        for ( int i = 0; i <= Map.HeightInScreens; i++)
        {
            cl.Add(new RectangleCollider(new Rectangle(0, i * MapConstants.TileSize * MapConstants.ScreenHeight - 1, Map.Width * MapConstants.TileSize, 1)));
            cl.Add(new RectangleCollider(new Rectangle(0, i * MapConstants.TileSize * MapConstants.ScreenHeight,     Map.Width * MapConstants.TileSize, 1)));
        }

        // The same pairs for vertical screen edges, built from the screen width in tiles.
        for ( int i = 0; i <= Map.WidthInScreens; i++ )
        {
            cl.Add(new RectangleCollider(new Rectangle(i * MapConstants.TileSize * MapConstants.ScreenWidth - 1, 0, 1, Map.Height * MapConstants.TileSize)));
            cl.Add(new RectangleCollider(new Rectangle(i * MapConstants.TileSize * MapConstants.ScreenWidth,     0, 1, Map.Height * MapConstants.TileSize)));
        }

        // Also add OUTSIDE the map bounds...

        Entity borderEntity = new Entity()
        {
            Mask = (int)Masks.WorldEdge,
            Name = "World Edge",
            IsActive = false
        };
        cl = new ColliderList();
        borderEntity.Collider = cl;

        World.Add(borderEntity);

        // Left, top, right and bottom strips, each 1 px thick and lying just outside the map's
        // pixel bounds; for example, the right strip starts at x = Width * TileSize.
        cl.Add(new RectangleCollider(new Rectangle(-1, 0, 1, Map.Height * MapConstants.TileSize)));
        cl.Add(new RectangleCollider(new Rectangle(0, -1, Map.Width * MapConstants.TileSize, 1)));
        cl.Add(new RectangleCollider(new Rectangle(Map.Width * MapConstants.TileSize, 0, 1, Map.Height * MapConstants.TileSize)));
        cl.Add(new RectangleCollider(new Rectangle(0, Map.Height * MapConstants.TileSize, Map.Width * MapConstants.TileSize, 1)));
    }

    /// <summary>
    /// Each value is copied only if it is non-empty, then cleared, so a second call does nothing.
    /// An empty respawn marker leaves the state's current entrance unchanged.
    /// </summary>
    private void ApplyRespawnMapValues()
    {
        if ( !string.IsNullOrEmpty(this.respawnMap) )
        {
            GameStateManager.CurrentState.Map = this.respawnMap;
            this.respawnMap = null;
        }

        if ( !string.IsNullOrEmpty(this.respawnMarker) )
        {
            GameStateManager.CurrentState.MapEntrance = this.respawnMarker;
            this.respawnMarker = null;
        }
    }

    /// <summary>
    /// Rebuilds everything for mapName: resets rooms, creates a new World, spawns objects according
    /// to the game state, places the player and camera, picks music, respawn and storm, runs the
    /// pending callback, saves, and starts the fade-in. Each stage is timed with timer, which is
    /// stopped, recorded into timings under a label, reset and restarted.
    /// </summary>
    private void DoLoadMap(string mapName, string entranceName)
    {
        HudLayer hud = LayerManager.FindLayerByType<HudLayer>();

        if ( hud != null )
        {
            hud.SuppressDungeonName = false;
        }

        #region Timing

        List<TimingInfo> timings = new List<TimingInfo>();
        Stopwatch timer = new Stopwatch();
        Stopwatch totalTimer = new Stopwatch();

        totalTimer.Start();
        timer.Start();
        #endregion

        // Resets run before RoomReset.Instances is cleared below, so every room-reset object
        // registered on the old map is reset once before its list is dropped.
        foreach ( WeakReference reference in RoomReset.Instances )
        {
            if ( reference.IsAlive )
            {
                ((RoomReset)reference.Target).DoReset();
            }
        }

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "World MapChange Event", Time = timer.Elapsed.TotalMilliseconds });
        timer.Reset();
        timer.Start();

        GameState state = GameStateManager.CurrentState;

        // Entering hunter_challenge_1 puts the bow into slot B if it is not already equipped.
        if ( mapName == "hunter_challenge_1" && !state.IsItemEquipped("bow") )
        {
            state.EquipItemB("bow");
        }

        this.HunterChallengeTime = -1;

        this.SwordChallenge        = null;
        this.bossGhost = null;
        this.boat = null;

        // Per-map references from the previous map are dropped here and filled again while objects
        // spawn.
        this.TileLayers.Clear();

        timer.Stop();
        RoomReset.Instances.Clear();
        timings.Add(new TimingInfo() { Name = "Misc stuff", Time = timer.Elapsed.TotalMilliseconds });
        timer.Reset();
        timer.Start();

        this.Map = MapDatabase.GetMap(mapName);

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "GetMap", Time = timer.Elapsed.TotalMilliseconds });
        timer.Reset();
        timer.Start();

        // The introduction plays on any load until the "introduction_played" marker is set.
        this.playIntroductionSequence = !state.CheckMarker("introduction_played");

        ShipwreckGame.Instance.ClearColor = Map.ClearColor;

        state.Map = mapName;
        // An empty entrance falls back to the map's default marker in the saved state, but the raw
        // entranceName is still used below for oldPos, falling and respawn.
        state.MapEntrance = string.IsNullOrEmpty(entranceName) ? this.Map.DefaultMarker : entranceName;

        // The old position is kept only when a player already exists and no entrance was given:
        // the player stays in place and falls there (see FallToLocation below). A first load or a
        // named entrance places the player at a marker.
        Vector2? oldPos = (this.Player == null || !string.IsNullOrEmpty(entranceName))
            ? (Vector2?)null
            : Player.Position;

        if ( Player != null )
        {
            // Items still in use are force-stopped before the old Player is dropped.
            if ( Player.ItemA != null && Player.ItemA.IsInUse )
                Player.ItemA.ForceStop();

            if ( Player.ItemB != null && Player.ItemB.IsInUse )
                Player.ItemB.ForceStop();
        }

        this.Player = null;

        this.World = new World(this.Map.WidthInScreens, this.Map.HeightInScreens);

        // LitTorches is static, so it is cleared here to stop the previous map's torches from
        // lighting this map's dark rooms.
        Torch.LitTorches.Clear();

        // The spawner is added first so that trigger-gated objects found below can be handed to it
        // instead of the World.
        EntitySpawner spawner = new EntitySpawner();
        this.World.Add(spawner);

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "Player/World Stuff", Time = timer.Elapsed.TotalMilliseconds });

        Stopwatch tileLayerTime = new Stopwatch();
        Stopwatch objectLayerTime = new Stopwatch();

        timer.Reset();
        timer.Start();

        foreach (LayerData layer in this.Map.Layers)
        {
          if(layer is TileLayerData)
          {
            tileLayerTime.Start();
            TileLayerData td = layer as TileLayerData;
            // Player was set to null above and is only created after the first object layer, so
            // the last argument is false for tile layers before the first object layer and true
            // for later ones.
            TileLayer tl = new TileLayer(this.Map, td, this.Player != null);
            // Layers flagged OnlyDuringStorm are visible and active only when the state is stormy;
            // all other layers always are.
            tl.IsActive = tl.IsVisible = !td.OnlyDuringStorm || state.IsStormy;

            this.TileLayers[layer.Name] = tl;

            World.Add(tl);
            tileLayerTime.Stop();
          }
          else if(layer is ObjectLayerData)
          {
            objectLayerTime.Start();
            foreach(ObjectData obj in (layer as ObjectLayerData).Objects)
            {
              // Objects whose id is recorded as removed in the map state are never created.
              if(state.MapState.IsEntityRemoved(obj.Properties["id"]))
                continue;

              Entity entity = EntityFactory.Create(obj);

              if(entity == null)
                continue;

              // Tile toggles skip every spawn condition below; they are always added, and
              // UpdateTiles runs after they are in the World.
              if(entity is ITileToggle)
              {
                World.Add(entity);
                (entity as ITileToggle).UpdateTiles();
                continue;
              }

              // The conditions are checked in this order, and any failed one skips the object:
              // storm exclusion on overworld, despawn marker set, spawn trigger not yet fired,
              // spawn marker missing, required item missing, quest-item rule.
              if(mapName == "overworld" && obj.Properties.ContainsKey("dontSpawnInStorm") && state.IsStormy)
              {
                continue;
              }

              if(obj.Properties.ContainsKey("despawnMarker"))
              {
                if(GameStateManager.CurrentState.CheckMarker(obj.Properties["despawnMarker"]))
                  continue;
              }

              // An object whose trigger has not fired yet is not added; it is handed to the
              // spawner along with an optional spawnSound id.
              if(obj.Properties.ContainsKey("spawnTrigger"))
              {
                if(!state.MapState.IsSpawnTriggered(obj.Properties["spawnTrigger"]))
                {
                  string sfxID = null;
                  if(obj.Properties.ContainsKey("spawnSound"))
                    sfxID = obj.Properties["spawnSound"];
                  spawner.AddEntitySpawn(obj.Properties["spawnTrigger"], entity, sfxID);
                  continue;
                }
              }

              if(obj.Properties.ContainsKey("spawnMarker"))
              {
                if(!state.CheckMarker(obj.Properties["spawnMarker"]))
                {
                  continue;
                }
              }

              if(obj.Properties.ContainsKey("spawnIfHasItem"))
              {
                if(!state.HasItem(obj.Properties["spawnIfHasItem"]))
                  continue;
              }

              // bool.Parse accepts only "true" or "false", ignoring case. True means spawn only
              // once all quest items are held; false means spawn only before that.
              if ( obj.Properties.ContainsKey("spawnWithAllQuestItems") )
              {
                if ( bool.Parse(obj.Properties["spawnWithAllQuestItems"]) )
                {
                  if ( !state.HasAllQuestItems )
                    continue;
                }
                else
                {
                  if ( state.HasAllQuestItems )
                    continue;
                }
              }

              if ( entity is HunterSwordChallengeLogic )
              {
                this.SwordChallenge = entity as HunterSwordChallengeLogic;
              }
              else if ( entity is BossGhost )
              {
                this.bossGhost = entity as BossGhost;
              }
              else if ( entity is Boat )
              {
                this.boat = entity as Boat;
              }

              World.Add(entity);
            }

            // Player is created once, right after the first object layer has been processed.
            if(Player == null)
              Player = new Player();
            
            objectLayerTime.Stop();
          }
        }

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "Map Layers", Time = timer.Elapsed.TotalMilliseconds });
        timings.Add(new TimingInfo() { Name = "  > Tile Layers", Time = tileLayerTime.Elapsed.TotalMilliseconds });
        timings.Add(new TimingInfo() { Name = "  > Object Layers", Time = objectLayerTime.Elapsed.TotalMilliseconds });
        timer.Reset();
        timer.Start();

        // Solid tile collision is added only when the map has collision data. Its collider is kept
        // in TileCollisions; the AI-only collider below is not kept.
        if ( this.Map.Collision != null && this.Map.Collision.Length > 0 )
        {
          Entity tileEntity = new Entity() { Mask = (int)Masks.Tiles };
          tileEntity.Collider = this.TileCollisions = new TileCollider(this.Map, false);
          this.World.Add(tileEntity);
        }

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "Collision", Time = timer.Elapsed.TotalMilliseconds });
        timer.Reset();
        timer.Start();

        if ( this.Map.CollisionForAI != null && this.Map.CollisionForAI.Length > 0 )
        {
          Entity tileEntityForAI = new Entity() { Mask = (int)Masks.AITileCollider };
          tileEntityForAI.Collider = new TileCollider(this.Map, true);
          this.World.Add(tileEntityForAI);
        }

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "AI Collision", Time = timer.Elapsed.TotalMilliseconds });
        timer.Reset();
        timer.Start();

        AddScreenBoundaries();

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "Screen boundaries", Time = timer.Elapsed.TotalMilliseconds });
        timer.Reset();
        timer.Start();

        // A fresh camera for every map, given the new map and player before it is positioned on
        // the player's screen.
        this.Camera = new Camera() { Position = new Vector2(0, -20) };
        Camera.Map = this.Map;
        Camera.Player = Player;
        World.Camera = this.Camera;

        // No old position: the player is placed at the marker matching the saved entrance.
        if ( oldPos == null )
        {
          bool wasFromSave = false;
          foreach ( MarkerData marker in Map.Markers )
          {
            if ( marker.Id == state.MapEntrance )
            {
              // The marker matching the saved entrance places the player. Unless DontPush is set,
              // the player is moved 8 px in the facing direction, and the move is undone if it
              // would overlap anything in Player.SweepMask.
              Player.Position = marker.Position.ToVector2();
              Player.Facing   = marker.Direction;
              wasFromSave     = true;

              if ( marker.DontPush )
                break;

              Vector2 offset = Vector2.Zero;
              switch ( Player.Facing )
              {
                case Direction.Down:
                  offset.Y = 8;
                  break;

                case Direction.Up:
                  offset.Y = -8;
                  break;

                case Direction.Right:
                  offset.X = 8;
                  break;

                case Direction.Left:
                  offset.X = -8;
                  break;
              }

              Player.Position += offset;
              if ( World.Collide(Player.Collider, Player.SweepMask) != null )
              {
                Player.Position -= offset;
              }

              break;
            }
          }

          // If no marker matches the entrance, the map's default marker is used, with the same 8
          // px push and the same rollback on collision.
          if ( !wasFromSave )
          {
            MarkerData mark = Map.Markers.Find(m => m.Id == Map.DefaultMarker);

            this.Player.Position = mark.Position.ToVector2();
            this.Player.Facing = mark.Direction;
            wasFromSave = true;

            if ( !mark.DontPush )
            {
              Vector2 offset = Vector2.Zero;
              switch (Player.Facing)
              {
                case Direction.Down:
                  offset.Y = 8;
                  break;

                case Direction.Up:
                  offset.Y = -8;
                  break;

                case Direction.Right:
                  offset.X = 8;
                  break;

                case Direction.Left:
                  offset.X = -8;
                  break;
              }

              Player.Position += offset;
              if (World.Collide(Player.Collider, Player.SweepMask) != null)
              {
                Player.Position -= offset;
              }
            }
          }
        }
        else
        {
            // Reusing the old position always faces the player down.
            Player.Position = oldPos.Value;
            Player.Facing = Direction.Down;
        }
        World.Add(Player);

        // Runs after the player has been placed, so the camera starts on the screen that contains
        // the player.
        Camera.LookAtScreenContainingPoint(Player.Position);

		// The room under the player is marked visited in the map state; a position outside every
		// room marks nothing.
		RoomData room = Map.GetRoom(Player.Position.ToPoint());
		if ( room != null )
		{
			state.MapState.VisitedRoom(room.Id);
		}

        // Same case as oldPos: no entrance and an existing player. The player drops at the spot
        // where it stood.
        if ( string.IsNullOrEmpty(entranceName) && oldPos != null )
        {
            Player.FallToLocation(Player.Position);
        }

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "Player/camera setup", Time = timer.Elapsed.TotalMilliseconds });
        timer.Reset();
        timer.Start();

        // The first apply puts the queued entities into the World so PrepareScene can act on them;
        // the second applies the changes PrepareScene queued.
        this.World.ApplyQueuedChanges();

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "ApplyQueuedChanges", Time = timer.Elapsed.TotalMilliseconds });
        timer.Reset();
        timer.Start();

        // Lift layers for the boss ghost scene...
        if ( bossGhost != null )
        {
            bossGhost.PrepareScene();
        }

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "BossGhost Prepare Scene", Time = timer.Elapsed.TotalMilliseconds });
        timer.Reset();
        timer.Start();

        this.World.ApplyQueuedChanges();

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "ApplyQueuedChanges 2", Time = timer.Elapsed.TotalMilliseconds });
        timer.Reset();
        timer.Start();

        // No music starts during the introduction, or on overworld or beach while stormy;
        // UpdateStormLayer starts the storm music there. "STOP" and empty values start nothing.
        if(!playIntroductionSequence)
          if(mapName != "overworld" && mapName != "beach" || !state.IsStormy)
          {
            string music = Map.GetMusic(state.MapEntrance);
            if(!string.IsNullOrEmpty(music) && music != "STOP")
              Music.Play(music, true);
          }

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "Music Play", Time = timer.Elapsed.TotalMilliseconds });
        timer.Reset();
        timer.Start();

        // Respawn target, in priority order: the map's explicit respawn map and marker if both are
        // set; for a dungeon floor other than 0, floor "_1" of the same BaseName at its default
        // marker (BaseName "cave" gives "cave_1"); otherwise this map with the entrance as passed
        // in.
        if(!string.IsNullOrEmpty(Map.RespawnMap) && !string.IsNullOrEmpty(Map.RespawnMarker))
        {
          respawnMap = Map.RespawnMap;
          respawnMarker = Map.RespawnMarker;
        }
        else if(Map.IsDungeon && Map.Floor != 0)
        {
          respawnMap = Map.BaseName + "_1";
          respawnMarker = MapDatabase.GetMap(respawnMap).DefaultMarker;
        }
        else
        {
          respawnMap = mapName;
          respawnMarker = entranceName;
        }

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "Respawn configuration", Time = timer.Elapsed.TotalMilliseconds });
        timer.Reset();
        timer.Start();

        // Activity is recalculated at once on the fresh World so only on-screen entities, and
        // those implementing IAlwaysUpdate, run in the first frame.
        Camera.UpdateCurrentRoomState();

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "Camera.UpdateCurrentRoomState", Time = timer.Elapsed.TotalMilliseconds });
        timer.Reset();
        timer.Start();

        this.UpdateEntityActiveStates(true);

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "Update entity active states", Time = timer.Elapsed.TotalMilliseconds });

        // Sleeping in a town_inn_2 bed ends the storm and restores full health. Defeating the
        // ghost also ends the storm. Both must come before UpdateStormLayer reads IsStormy.
        if(mapName == "town_inn_2" && state.MapEntrance.StartsWith("bed_"))
        {
          state.IsStormy = false;
          state.Health = state.HealthMax;
        }
        
        if(state.CheckMarker("defeated_ghost"))
        {
          state.IsStormy = false;
        }
        
        timer.Reset();
        timer.Start();
        
        UpdateStormLayer(state.IsStormy);
        
        timer.Stop();
        timings.Add(new TimingInfo() { Name = "Update storm layer", Time = timer.Elapsed.TotalMilliseconds });

        timer.Reset();
        timer.Start();

        // The callback passed to LoadMap runs once, on the fully built map, and is cleared so
        // later loads don't repeat it.
        if ( onDoLoad != null )
        {
            onDoLoad();
            onDoLoad = null;
        }

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "onDoLoad", Time = timer.Elapsed.TotalMilliseconds });

        timer.Reset();
        timer.Start();

        // Saving happens after all spawn, respawn and storm changes, so the save holds the new
        // map's state.
        GameStateManager.SaveCurrentState();

        timer.Stop();
        timings.Add(new TimingInfo() { Name = "Save current state", Time = timer.Elapsed.TotalMilliseconds });

        totalTimer.Stop();

        #region Sleep
        // After sleeping, the screen stays black for 60 Update calls with a 60-long fade; a normal
        // load uses a fade time of 30 and no wait.
        if ( sleepAfterLoad )
        {
            FadeLayer.FadeTime = 60;
            sleepWait = 60;
            sleepAfterLoad = false;
        }
        else
        {
            FadeLayer.FadeTime = 30;
            sleepWait = 0;
        }
        #endregion

        // The introduction fades in while the fade layer and HUD are switched off, then runs the
        // Introduction sequence. During the sleep wait no fade-in starts here; Update starts it
        // when sleepWait reaches zero.
        if ( playIntroductionSequence )
        {
            FadeLayer.FadeIn();
            FadeLayer.Active = false;
            HudLayer.Instance.Active = false;
            ScriptLayer.Instance.RunSequence(new Introduction());
        }
        else if ( sleepWait <= 0 )
        {
            FadeLayer.Active = true;
            FadeLayer.FadeIn();
        }

        // The load can take a long time, so the game's elapsed time is reset to stop the next
        // frame from treating that time as a long gap.
        ShipwreckGame.Instance.ResetElapsedTime();
    }

    /// <summary>
    /// Expects the drawer to be inside a Begin/End pair and leaves it begun with stencil off. Each
    /// dark room is handled separately with three passes: write the player mask to the stencil,
    /// fill the room with ClearColor at the room's darkness alpha under the ReadNegative test, then
    /// draw the mask tinted with the same colour under the ReadPositive test.
    /// </summary>
    private void DrawDarkness(IDrawer drawer)
    {
        if ( !this.IsDark )
            return;

        // With the lantern equipped the animated lantern mask is used, its frame advanced in
        // Update; otherwise the static player glow mask is used.
        Texture2D maskTex = GameStateManager.CurrentState.IsItemEquipped("lantern") ? lanternMask.Texture :  playerMask.Texture;
        Rectangle maskRectangle = GameStateManager.CurrentState.IsItemEquipped("lantern") ? lanternMaskAnimation.CurrentFrame.SourceRect : playerMask.SourceRectangle;

        foreach ( RoomData r in Map.Rooms )
        {
            if ( !r.Dark )
                continue;

            Rectangle worldBounds = r.WorldBounds;

            // Once the camera has settled in the room the player is in, that room's bounds are
            // grown by 8 px on every side before the overlap test and fill.
            if (!Camera.IsAnimating && worldBounds.Contains(Player.Position.ToPoint()))
            {
                worldBounds.Inflate(8, 8);
            }

            if ( this.Camera.GameBounds.Intersects(worldBounds) )
            {
                // Alpha starts at 1 and drops by lightPerTorch for each lit torch whose collider
                // overlaps the room, so two torches bring it to 0.
                float worldLight = 1;

                foreach ( Torch t in Torch.LitTorches )
                {
                    if ( t.Collider.WorldBounds.Intersects(worldBounds) )
                    {
                        worldLight -= lightPerTorch;
                    }
                }

                drawer.End();
                drawer.Begin(BlendMode.Alpha, StencilMode.Write);
                drawer.DrawTexture(maskTex, Player.Position - Camera.Position, maskRectangle, Color.White, Origin.Center, 0, 1, Mirror.None);
                drawer.End();
                drawer.Begin(BlendMode.Alpha, StencilMode.ReadNegative);

                // The room's bounds are moved from world space into screen space by the camera
                // offset before filling.
                worldBounds = worldBounds.Translate((-Camera.Position).ToPoint());
                drawer.FillRectangle(worldBounds, ShipwreckGame.Instance.ClearColor.ColorWithAlpha(worldLight));

                drawer.End();
                drawer.Begin(BlendMode.Alpha, StencilMode.ReadPositive);
                drawer.DrawTexture(maskTex, Player.Position - Camera.Position, maskRectangle, ShipwreckGame.Instance.ClearColor.ColorWithAlpha(worldLight), Origin.Center, 0, 1, Mirror.None);

                drawer.End();
                drawer.Begin(BlendMode.Alpha, StencilMode.Off);
            }
        }
    }

    /// <summary>
    /// One timed stage of DoLoadMap: its label and its duration in milliseconds.
    /// </summary>
    struct TimingInfo
    {
        public string Name;
        public double Time;
    }

    #endregion
  }
}
