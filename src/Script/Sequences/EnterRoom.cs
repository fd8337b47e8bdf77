/*
 * After a room transition, walks the player a set number of pixels in one direction, one pixel per
 * step. Then it releases control and runs the callback.
 */
using System;
using System.Collections;
using Shipwreck.Entities;
using Shipwreck.Layers;

namespace Shipwreck.Script.Sequences
{
    internal class EnterRoom : IScriptedSequence
    {
        private readonly Direction walkDirection;
        private int walkDistance;
        private readonly Action onComplete;

        public EnterRoom(Direction walkDirection, int walkDistance, Action onComplete)
        {
            this.walkDirection = walkDirection;
            this.walkDistance = walkDistance;
            this.onComplete = onComplete;
        }

        public IEnumerator Step()
        {
            var player = Player.Instance;
            player.IsAnimatingInScript = true;
            player.Facing = walkDirection;
            // Walking waits until the camera stops animating, plus one more step.
            while (player.World.Camera.IsAnimating)
                yield return null;
            yield return null;
            // walkDistance is counted down in place, so running Step a second time walks nothing.
            // A direction outside the four cases still uses up the distance without moving.
            while (walkDistance > 0)
            {
                walkDistance--;
                switch (walkDirection)
                {
                    case Direction.Down:
                        player.Position.Y++;
                        break;
                    case Direction.Up:
                        player.Position.Y--;
                        break;
                    case Direction.Right:
                        player.Position.X++;
                        break;
                    case Direction.Left:
                        player.Position.X--;
                        break;
                }
                yield return null;
            }
            player.IsAnimatingInScript = false;
            if (onComplete != null)
                onComplete();
        }
    }
}
