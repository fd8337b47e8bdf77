/*
 * A boat made of three separate entities (bottom hull, top and waves), which the Boat creates in
 * its constructor and adds to the world in OnStart. Each Update bobs the bottom and top by a sine
 * of the frame count, faster while SailingAway is set, keeps the waves at the boat position, and
 * moves each entity passed to AddChild to its stored offset from the boat.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.State;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;
#endregion

namespace Shipwreck.Entities
{
    class Boat : Entity, IAlwaysUpdate
    {
        private class Bottom : Entity
        {
            public readonly Sprite Sprite;
            public Bottom()
            {
                AtlasTexture texture = TextureDB.GetTexture("ship_bottom");

                this.Graphic = Sprite = new Sprite(texture.Texture)
                {
                    Origin = new Point(texture.SourceRectangle.Width / 2, texture.SourceRectangle.Height / 2),
                    SourceRect = texture.SourceRectangle
                };

                this.DrawOrder = 1;
            }
        }

        private class Top : Entity
        {
            public readonly Sprite Sprite;
            public Top()
            {
                AtlasTexture texture = TextureDB.GetTexture("ship_top");

                // The top sprite is offset 16 left and 40 up from the position it shares with the
                // bottom.
                this.Graphic = Sprite = new Sprite(texture.Texture)
                {
                    Origin = new Point(texture.SourceRectangle.Width / 2, texture.SourceRectangle.Height / 2),
                    SourceRect = texture.SourceRectangle,
                    Offset = new Vector2(-16, -40)
                };

                this.DrawOrder = 1;
            }
        }

        public class Waves : Entity, IAlwaysUpdate
        {
            public AnimatedSprite Sprite;
            public Waves()
            {
                AtlasTexture texture = TextureDB.GetTexture("ship_waves");

                this.Graphic = Sprite = new AnimatedSprite(texture.Texture)
                {
                    Origin = new Point(80,16),
                    Offset = new Vector2(-10, 16)
                };

                Sprite.AddAnimations(TextureDB.GetSpriteAnimations("ship_waves"), new Point(texture.SourceRectangle.X, texture.SourceRectangle.Y));
                Sprite.SetAnimation("default");

                this.DrawOrder = 10;
            }
        }

        public bool SailingAway;
        public Waves waves;
        public int Width;

        private readonly Bottom bottom;
        private readonly Top top;
        private readonly Dictionary<Entity, Vector2> children = new Dictionary<Entity, Vector2>();

        [MapConstructor]
        public Boat(string id, Rectangle bounds)
        {
            this.Name = id;
		    this.Position = bounds.Center.ToVector2() + new Vector2(12f, 0f);

            this.bottom = new Bottom {Position = this.Position};
            this.top = new Top { Position = this.Position };
            this.waves = new Waves { Position = this.Position };

            // Width is the wider of the two hull sprites' source rectangles.
            this.Width = Math.Max(this.bottom.Sprite.SourceRect.Width, this.top.Sprite.SourceRect.Width);
        }

        /// <summary>
        /// Calling this again for the same entity replaces its stored offset; children follow the
        /// boat's Position but not its bob.
        /// </summary>
        public void AddChild(Entity e)
        {
            // Stores the offset used in Update as Position plus offset, measured from the boat
            // position.
            this.children[e] = e.Position - this.Position;
        }

        public override void OnStart()
        {
            this.World.Add(this.bottom);
            this.World.Add(this.top);
            this.World.Add(this.waves);
        }

        public override void Update()
        {
            float bobOffset;
            if (this.SailingAway)
            {
                // The amplitude is 1 unit; dividing by 15 instead of 30 halves the period, from
                // about 188 frames (2*Pi*30) to about 94.
                bobOffset = (float) Math.Sin(ShipwreckGame.Instance.FrameCount/15f);
            }
            else
            {
                bobOffset = (float)Math.Sin(ShipwreckGame.Instance.FrameCount / 30f);
            }

            // The bottom and top share one bobbed position, while the waves stay level at the
            // unbobbed boat position.
            this.bottom.Position = this.top.Position = this.Position + new Vector2(0, bobOffset);
            this.waves.Position = this.Position;

            foreach (var p in this.children)
            {
                p.Key.Position = this.Position + p.Value;
            }
        }
    }
}
