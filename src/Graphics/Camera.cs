/*
 * Moves the view across a map one screen at a time. While no transition runs, Update checks the
 * player against the visible edges and, if the destination is clear, ChangeScreen tweens camera
 * and player together into the neighbouring screen, or into a warp marker's screen when SetWarp
 * was called. Shake jitters the position around a saved base that is restored before any
 * transition. Entering a new room snapshots player and camera positions for
 * ResetPlayerToRoomEntrance.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Entities;
using Shipwreck.Entities.EntityItems;
using Shipwreck.Layers;
using Shipwreck.Maps;
using Shipwreck.State;
using Shipwreck.Utility;
using System;
using System.Linq;
using Random = Shipwreck.Utility.Random;

#endregion Using Statements

namespace Shipwreck.Graphics
{
    public class Camera
    {
        private enum ScreenChangeDirection
        {
            Up,
            Down,
            Left,
            Right
        }

        /// <summary>
        /// Counted in Update calls.
        /// </summary>
        private const int shakeLength = 10;

        /// <summary>
        /// Started with the same duration as screenTween and advanced in the same Update, so camera
        /// and player arrive together.
        /// </summary>
        private readonly Vector2Tween playerTween = new Vector2Tween();
        private readonly Vector2Tween screenTween = new Vector2Tween();
        /// <summary>
        /// This and playerRoomStartPosition are set by UpdateCurrentRoomState on entering a room
        /// and restored by ResetPlayerToRoomEntrance.
        /// </summary>
        private Vector2 cameraRoomStartPosition;
        private string currentRoom;
        public bool IsAnimatingInScript;
        private Vector2 mapCameraMax;
        private Vector2 mapCameraMin;
        private Vector2 playerRoomStartPosition;

        public Player Player;
        public Vector2 Position;
        private Vector2 shakeBasePosition;
        private int shakeTimer;
        private bool shaking;
        public bool WarpRendering;
        private string warpMarker;
        private MapData map;

        /// <summary>
        /// The game bounds for the camera EXCLUDING the UI area
        /// </summary>
        public Rectangle GameBounds
        {
            // Unless WarpRendering, the top 20 pixels are skipped and the height shrinks to match,
            // so the bottom edge stays where it is.
            get { return new Rectangle((int) Math.Round(Position.X), (int) Math.Round(Position.Y + (WarpRendering ? 0 : 20)), ShipwreckGame.ScreenWidth, ShipwreckGame.ScreenHeight - (WarpRendering ? 0 : 20)); }
        }

        /// <summary>
        /// Returns true if the camera is animating
        /// </summary>
        public bool IsAnimating
        {
            get { return screenTween.State == TweenState.Running; }
        }

        /// <summary>
        /// The map the player is currently in
        /// </summary>
        public MapData Map
        {
            get { return map; }
            set
            {
                // Assigning null throws because the map size is read immediately.
                map = value;
                mapCameraMin = new Vector2(0f, -20f);
                mapCameraMax = new Vector2((map.Width * MapConstants.TileSize) - ShipwreckGame.ScreenWidth, (map.Height * MapConstants.TileSize) - ShipwreckGame.ScreenHeight);
            }
        }

        /// <summary>
        /// The total bounds for the camera INCLUDING the UI area
        /// </summary>
        public Rectangle VisualBounds
        {
            get { return new Rectangle((int) Math.Round(Position.X), (int) Math.Round(Position.Y), ShipwreckGame.ScreenWidth, ShipwreckGame.ScreenHeight); }
        }

        /// <summary>
        /// Sets the camera to the screen containing the given point
        /// </summary>
        public void LookAtScreenContainingPoint(Vector2 point)
        {
            // Coordinates are truncated and integer-divided by 176 and 144, then scaled by the
            // screen size in pixels, so every point in one block gives the same position; the -20
            // matches ChangeScreen's targets.
            Position = new Vector2((int) point.X / 176 * MapConstants.ScreenWidth * MapConstants.TileSize, ((int) point.Y / 144 * MapConstants.ScreenHeight * MapConstants.TileSize) - 20);
        }

        /// <summary>
        /// Resets the player's position to the position it was the first time entering the room
        /// </summary>
        public void ResetPlayerToRoomEntrance(Action<Vector2> onResetToRoomPosition)
        {
            // Before any room has been entered both snapshots are still Vector2.Zero.
            Position = cameraRoomStartPosition;

            if (onResetToRoomPosition != null)
                onResetToRoomPosition(playerRoomStartPosition);

            if (GameLayer.Instance != null)
                GameLayer.Instance.UpdateEntityActiveStates();
        }

        /// <summary>
        /// Sets the destination for a warp
        /// </summary>
        public void SetWarp(string marker)
        {
            // Used by the next ChangeScreen, which then clears it.
            warpMarker = marker;
        }

        /// <summary>
        /// Makes the camera shake
        /// </summary>
        public void Shake()
        {
            Shake(shakeLength);
        }

        /// <summary>
        /// Makes the camera shake for a given length
        /// </summary>
        public void Shake(int length)
        {
            // Ignored during a transition or an ongoing shake; the base is saved so the jitter can
            // return to it.
            if (screenTween.State != TweenState.Stopped || shaking)
                return;

            shakeBasePosition = Position;
            shaking = true;
            shakeTimer = length;
        }

        /// <summary>
        /// Stops the camera from shaking
        /// </summary>
        public void StopShake()
        {
            if (!shaking)
                return;

            Position = shakeBasePosition;
            shaking = false;
        }

        public void Update()
        {
            if (IsAnimatingInScript)
            {
                if (shaking)
                {
                    // A length of 1 ends on the first Update; other steps add a fresh random
                    // offset to the base, so offsets never accumulate.
                    if (--shakeTimer == 0)
                    {
                        shaking = false;
                        Position = shakeBasePosition;
                    }
                    else
                    {
                        Position = shakeBasePosition + Random.NextUnitVector();
                    }
                }
            }
            else
            {
                UpdateScreenByScreen();
            }
        }

        public void UpdateCurrentRoomState()
        {
            // Looked up at the centre of the game area below the top strip.
            var room = map.GetRoom(GameBounds.Center);

            if (room == null)
            {
                // Clearing the id makes the next room found count as newly entered.
                currentRoom = null;
                return;
            }

            // Enter room
            if (room.Id != currentRoom)
            {
                // Snapshots change only with the room id, so moving between screens of one room
                // keeps the first entry point.
                currentRoom = room.Id;
                playerRoomStartPosition = Player.Position;
                cameraRoomStartPosition = Position;
            }
        }

        private void ChangeScreen(ScreenChangeDirection direction)
        {
            // Edge checks repeat every Update, so moves cannot stack while a tween runs.
            if (screenTween.State != TweenState.Stopped)
                return;

            // Screen index and tween start must come from the unshaken position.
            if (shaking)
                Position = shakeBasePosition;

            var off = new Vector2();

            switch (direction)
            {
                case ScreenChangeDirection.Up:
                    off.Y--;
                    break;
                case ScreenChangeDirection.Down:
                    off.Y++;
                    break;
                case ScreenChangeDirection.Left:
                    off.X--;
                    break;
                case ScreenChangeDirection.Right:
                    off.X++;
                    break;
            }

            Vector2 screen;

            if (String.IsNullOrEmpty(warpMarker))
            {
                // Adding 20 undoes the strip offset, and ToPoint truncates to the current screen
                // index; e.g. Position (0,-20) gives (0,0), and Right then yields (1,0).
                screen = ((Position + new Vector2(0, 20)) / MapConstants.TileSize / MapConstants.ScreenSize).ToPoint().ToVector2() + off;
            }
            else
            {
                // Find returns null for an unknown id, and reading its Position then throws.
                var marker = map.Markers.Find(m => m.Id == warpMarker);
                screen = marker.Position.ToVector2();
                screen.X = (int)(screen.X / MapConstants.TileSize / MapConstants.ScreenWidth);
                screen.Y = (int)(screen.Y / MapConstants.TileSize / MapConstants.ScreenHeight);

                // Taken before anything moves, so it holds the view being left.
                GameLayer.Instance.CaptureLostEffectScreenshot();

                // The camera is put one screen before the marker's screen, against the direction
                // of travel, so the tween below slides in from the expected side; d keeps the
                // player's offset from the camera.
                var d = Position - Player.Position;
                Position = ((screen - off) * MapConstants.TileSize * MapConstants.ScreenSize) - new Vector2(0, 20);
                Player.Position = Position - d;

                warpMarker = null;

                Sfx.Play("item_appeared_bad");
            }

            // A target outside the map's screen grid cancels the move; for a warp the jump above
            // has already happened.
            if (Position == screen || screen.X < 0 || screen.X >= Map.WidthInScreens || screen.Y < 0 || screen.Y >= Map.HeightInScreens)
                return; // No change needed

            var curr = Player.Position;
            var dest = Player.Position;

            switch (direction)
            {
                case ScreenChangeDirection.Up:
                    // Each case puts the player 8 pixels inside the new screen's near edge and
                    // keeps the other coordinate; e.g. Right into screen.X = 2 gives x = 2 ×
                    // ScreenWidth × TileSize + 8.
                    dest = new Vector2(Player.Position.X, ((screen.Y + 1) * MapConstants.ScreenHeight * MapConstants.TileSize) - 8);
                    break;
                case ScreenChangeDirection.Down:
                    dest = new Vector2(Player.Position.X, (screen.Y * MapConstants.ScreenHeight * MapConstants.TileSize) + 8);
                    break;
                case ScreenChangeDirection.Left:
                    dest = new Vector2(((screen.X + 1) * MapConstants.ScreenWidth * MapConstants.TileSize) - 8, Player.Position.Y);
                    break;
                case ScreenChangeDirection.Right:
                    dest = new Vector2((screen.X * MapConstants.ScreenWidth * MapConstants.TileSize) + 8, Player.Position.Y);
                    break;
            }

            // Probe the destination with the player's collider, then restore; anything that blocks
            // the player, or a movable block, there cancels the move.
            Player.Position = dest;

            // Matches the player's sweep mask or movable objects.
            bool blocked = (Player.World.Collide(Player.Collider, Player.SweepMask | (int)Masks.MovableObject) != null);

            Player.Position = curr;

            if (blocked)
                return;

            // 1 makes the move finish on the next Update.
            int time = Settings.AnimateScreens ? 30 : 1;

            // No restore is needed; Position was reset to the base above.
            shaking = false;
            playerTween.Start(Player.Position, dest, time, ScaleFuncs.Linear);

            // Mark the destination room as visited
            var destRoom = map.GetRoom(dest.ToPoint());
            // Marked as visited when the transition starts, using the room at the player's
            // destination.
            if (destRoom != null)
                GameStateManager.CurrentState.MapState.VisitedRoom(destRoom.Id);

            // Screen index back to camera pixels, with the usual 20-pixel lift.
            screen *= MapConstants.ScreenSize * MapConstants.TileSize;
            screen.Y -= 20;

            screenTween.Start(Position, screen, time, ScaleFuncs.Linear);
        }

        private void UpdateScreenByScreen()
        {
            switch (screenTween.State)
            {
                case TweenState.Running:
                    screenTween.Update();
                    Position = screenTween.CurrentValue;

                    if (playerTween.State == TweenState.Running)
                    {
                        playerTween.Update();
                        Player.Position = playerTween.CurrentValue;

                        // Keep shield actors in sync
                        if (Player.ItemA is Shield)
                            (Player.ItemA as Shield).UpdatePosition();

                        if (Player.ItemB is Shield)
                            (Player.ItemB as Shield).UpdatePosition();

                        // On arrival the collision list gets the player and its pre-transition
                        // position.
                        if (playerTween.State == TweenState.Stopped)
                            GameLayer.Instance.World.UpdateCollisionList(Player, playerTween.StartValue);
                    }

                    // Finished tween
                    if (screenTween.State == TweenState.Stopped)
                        UpdateCurrentRoomState();
                    break;
                default:
                    // A falling player freezes both the shake and the edge checks.
                    if (Player.IsFalling)
                        return;

                    // The shake steps first; edges are then tested with a 7-pixel margin, the top
                    // one 20 pixels below Position.Y, and only the first hit in the order Up,
                    // Down, Left, Right is tried each Update.
                    if (shaking && --shakeTimer == 0)
                    {
                        shaking = false;
                        Position = shakeBasePosition;
                    }
                    else if (shaking)
                    {
                        Position = shakeBasePosition + Random.NextUnitVector();
                    }

                    // Player reaches edge of screen
                    if (Player.Position.Y - 7 < Position.Y + 20)
                        ChangeScreen(ScreenChangeDirection.Up);
                    else if (Player.Position.Y + 7 > Position.Y + ShipwreckGame.ScreenHeight)
                        ChangeScreen(ScreenChangeDirection.Down);
                    else if (Player.Position.X - 7 < Position.X)
                        ChangeScreen(ScreenChangeDirection.Left);
                    else if (Player.Position.X + 7 > Position.X + ShipwreckGame.ScreenWidth)
                        ChangeScreen(ScreenChangeDirection.Right);
                    break;
            }
        }
    }
}
