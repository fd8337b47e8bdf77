/*
 * Draws a rain overlay only while Active is set: a dark translucent fill plus 150 raindrops. Each
 * update moves every drop by (-4, 4). A drop that passes the left or bottom limit respawns either
 * along the top or at the right, chosen by Random.Chance. Nothing is blocked, so the layers
 * beneath keep drawing, updating and taking input.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Utility;

namespace Shipwreck.Layers
{
    class StormLayer : Layer
    {
        static readonly Color fillColor = new Color(0, 0, 31).ColorWithAlpha(.75f);

        static readonly Color raindropColor = new Color(150, 160, 180).ColorWithAlpha(.35f);
        static readonly Vector2 raindropVelocity = new Vector2(-4f, 4f);
        /// <summary>
        /// While this is false, Update leaves the drops where they are, so they resume from the
        /// same places when it is set again.
        /// </summary>
        public bool Active;

        readonly AtlasTexture raindrop;
        readonly Vector2[] raindrops = new Vector2[150];

        public StormLayer()
        {
            BlockDraws = false;
            BlockInput = false;
            BlockUpdates = false;

            raindrop = TextureDB.GetTexture("raindrop");

            for (int i = 0; i < raindrops.Length; i++)
            {
                // Drops start scattered across the whole screen, so the rain shows at once rather
                // than entering from the edges.
                raindrops[i] = Random.PointInRegion(new Rectangle(0, 0, ShipwreckGame.ScreenWidth, ShipwreckGame.ScreenHeight));
            }
        }

        public override void Draw(IDrawer drawer)
        {
            if (!Active)
            {
                return;
            }

            drawer.FillRectangle(new Rectangle(0, 0, ShipwreckGame.ScreenWidth, ShipwreckGame.ScreenHeight), fillColor);

            foreach (Vector2 raindropPos in raindrops)
            {
                drawer.DrawTexture(raindrop.Texture, raindropPos, raindrop.SourceRectangle, raindropColor, Origin.Center,
                    0, 1, Mirror.None);
            }
        }

        public override void Update(float dt)
        {
            if (!Active)
            {
                return;
            }

            for (int i = 0; i < raindrops.Length; i++)
            {
                Vector2 pos = raindrops[i];

                pos += raindropVelocity;

                // For example, a drop at (1, 100) moves to (-3, 104), which is past the left
                // limit, so it respawns.
                if (pos.X < -2 || pos.Y > 166)
                {
                    pos = RespawnRaindrop();
                }

                raindrops[i] = pos;
            }
        }

        Vector2 RespawnRaindrop()
        {
            // A respawned drop re-enters either along the top edge at a random X or at X 178 with
            // a random Y.
            if (Random.Chance())
            {
                return new Vector2(Random.Next(0, ShipwreckGame.ScreenWidth), -2);
            }

            return new Vector2(178, Random.Next(0, ShipwreckGame.ScreenHeight));
        }
    }
}
