/*
 * Spawns poofs one at a time over a rectangle, then runs a callback after the last poof's
 * animation has ended. Spawn points are sampled over the region at the given spacing and used in
 * random order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Entities;
using Shipwreck.Layers;
using Shipwreck.Utility;
using Shipwreck.Graphics;

namespace Shipwreck.Script.Sequences
{
    internal class BossPoofSequence : IScriptedSequence
    {
        private readonly Action complete;
        private readonly List<Vector2> poofLocations = new List<Vector2>();
        private readonly List<Poof> poofs = new List<Poof>();
        private int poofTimer;
        private const int poofTime = 10;

        public BossPoofSequence(Rectangle poofRegion, float poofSpacing, Action complete)
        {
            this.complete = complete;

            poofLocations = Poisson.SampleRectangle(new Vector2(poofRegion.Left, poofRegion.Top), new Vector2(poofRegion.Right, poofRegion.Bottom), poofSpacing, 30, poofTime);
        }

        public IEnumerator Step()
        {
            // poofTimer starts at 0, so the first poof appears on the first step. After that one
            // appears every 11 steps: the spawn step plus 10 countdown steps.
            while (poofLocations.Count > 0)
            {
                if (poofTimer <= 0)
                {
                    var index = Utility.Random.Next(0, poofLocations.Count);
                    var poof = GameLayer.Instance.World.SpawnPoof(poofLocations[index]);
                    poofs.Add(poof);
                    poofTimer = poofTime;
                    poofLocations.RemoveAt(index);
                }
                else
                {
                    poofTimer--;
                }
                yield return null;
            }

            // With no sample points at all, this check is already false, so complete runs on the
            // first step without yielding.
            while (PoofsArentDone())
                yield return null;

            if (complete != null)
                complete();
        }

        private bool PoofsArentDone()
        {
            // Finished poofs are dropped on each check, so the count falls to zero as their
            // animations end.
            poofs.RemoveAll(p => p.Sprite.CurrentAnimation.IsComplete);
            return poofs.Count > 0;
        }
    }
}
