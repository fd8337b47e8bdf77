/*
 * Wraps a single SpriteBatch so callers draw text, textures and solid rectangles without handling
 * batch, blend or stencil state themselves. Begin picks a blend and stencil state from the
 * requested modes and opens a deferred, point-sampled batch; End closes it, and a second Begin
 * without End throws. The many overloads funnel into one SpriteBatch call per kind: scalar scales
 * become uniform vectors and Origin values become pixel offsets measured from the text or source
 * rectangle. Rectangles are drawn by stretching a 1×1 white texture.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Text;

#endregion Using Statements

namespace Shipwreck.Graphics
{
    internal class Drawer : IDrawer
    {
        /// <summary>
        /// Tinted and stretched by FillRectangle, so one white pixel can produce any solid colour.
        /// </summary>
        private readonly Texture2D blank;
        /// <summary>
        /// Pairs Begin with End; the draw methods do not check it.
        /// </summary>
        private bool inBatch;

        #region Depth Stencil / Blend States

        /// <summary>
        /// writeStencil sets bit 0 of every covered pixel to 1; both read states then test that bit
        /// against 1.
        /// </summary>
        private readonly DepthStencilState writeStencil;
        private readonly DepthStencilState readStencilNegative;
        private readonly DepthStencilState readStencilPositive;
        private readonly BlendState writeStencilBlendState;

        #endregion Depth Stencil / Blend States

        /// <summary>
        /// SpriteBatch for performing draw calls with
        /// </summary>
        public SpriteBatch SpriteBatch { get; }

        public Drawer(GraphicsDevice graphicsDevice)
        {
            SpriteBatch = new SpriteBatch(graphicsDevice);
            blank = new Texture2D(graphicsDevice, 1, 1);
            blank.SetData(new[] {Color.White});

            // Create depth stencil / blend states

            writeStencil = new DepthStencilState
            {
                StencilEnable = true,
                StencilMask = 1,
                ReferenceStencil = 1,
                StencilWriteMask = 1,

                StencilFunction = CompareFunction.Always,
                StencilFail = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilPass = StencilOperation.Replace
            };

            // Draws only where the masked stencil value is not 1, so pixels marked by a Write pass
            // are skipped; pixels that fail the test have their stencil incremented.
            readStencilNegative = new DepthStencilState
            {
                StencilEnable = true,
                StencilMask = 1,
                ReferenceStencil = 1,
                StencilWriteMask = 1,

                StencilFunction = CompareFunction.NotEqual,
                StencilFail = StencilOperation.Increment,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilPass = StencilOperation.Keep
            };

            // Same NotEqual test against 1 as readStencilNegative, but failing pixels keep their
            // stencil value and no write mask is set.
            readStencilPositive = new DepthStencilState
            {
                StencilEnable = true,
                StencilMask = 1,
                ReferenceStencil = 1,

                StencilFunction = CompareFunction.NotEqual,
                StencilFail = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilPass = StencilOperation.Keep
            };

            // Disables every colour channel so a Write pass changes only the stencil buffer.
            writeStencilBlendState = new BlendState
            {
                ColorWriteChannels = ColorWriteChannels.None
            };
        }

        /// <summary>
        /// Prepares the SpriteBatch for drawing
        /// </summary>
        public void Begin()
        {
            Begin(BlendMode.Alpha, StencilMode.Off);
        }

        /// <summary>
        /// Prepares the SpriteBatch for drawing with the given blend and stencil mode
        /// </summary>
        public void Begin(BlendMode blendMode, StencilMode stencilMode)
        {
            if (inBatch)
                throw new InvalidOperationException("Drawer already began!");

            // Any BlendMode other than Alpha gives additive blending; NonPremultiplied expects
            // straight, not premultiplied, alpha.
            var blend = blendMode == BlendMode.Alpha ? BlendState.NonPremultiplied : BlendState.Additive;
            // Stays DepthStencilState.Default only for a StencilMode outside the four cases below.
            var stencil = DepthStencilState.Default;

            switch (stencilMode)
            {
                case StencilMode.Off:
                    stencil = DepthStencilState.None;
                    break;
                case StencilMode.Write:
                    stencil = writeStencil;
                    // Write replaces the chosen blend, so shapes drawn in this pass mark the
                    // stencil without appearing.
                    blend = writeStencilBlendState;
                    break;
                case StencilMode.ReadNegative:
                    stencil = readStencilNegative;
                    break;
                case StencilMode.ReadPositive:
                    stencil = readStencilPositive;
                    break;
            }

            // Deferred sorting submits sprites in call order at End; PointClamp samples the
            // nearest texel without blending neighbours.
            SpriteBatch.Begin(SpriteSortMode.Deferred, blend, SamplerState.PointClamp, stencil, null);
            inBatch = true;
        }

        public void DrawString(SpriteFont font, string text, Vector2 point, Color color)
        {
            // Defaults: no origin offset, rotation or mirroring, and scale 1.
            DrawString(font, text, point, color, Vector2.Zero, 0, Vector2.One, Mirror.None);
        }

        public void DrawString(SpriteFont font, string text, Vector2 point, Color color, Vector2 origin, float rotation, float scale, Mirror mirror)
        {
            DrawString(font, text, point, color, origin, rotation, new Vector2(scale, scale), mirror);
        }

        public void DrawString(SpriteFont font, string text, Vector2 point, Color color, Vector2 origin, float rotation, Vector2 scale, Mirror mirror)
        {
            // Mirror is cast straight to SpriteEffects, so its numeric values are used as those
            // flags; layer depth 0 has no effect under deferred sorting.
            SpriteBatch.DrawString(font, text, point, color, rotation, origin, scale, (SpriteEffects)mirror, 0f);
        }

        public void DrawString(SpriteFont font, string text, Vector2 point, Color color, Origin origin, float rotation, float scale, Mirror mirror)
        {
            // The origin is measured from the whole string as the font lays it out, so multi-line
            // text is anchored by its full block.
            Vector2 size = font.MeasureString(text);
            Vector2 actualOrigin = GetOriginPoint(origin, size);

            DrawString(font, text, point, color, actualOrigin, rotation, scale, mirror);
        }

        public void DrawString(SpriteFont font, string text, Vector2 point, Color color, Origin origin, float rotation, Vector2 scale, Mirror mirror)
        {
            Vector2 size = font.MeasureString(text);
            Vector2 actualOrigin = GetOriginPoint(origin, size);

            DrawString(font, text, point, color, actualOrigin, rotation, scale, mirror);
        }

        public void DrawString(SpriteFont font, StringBuilder text, Vector2 point, Color color)
        {
            DrawString(font, text, point, color, Vector2.Zero, 0, Vector2.One, Mirror.None);
        }

        public void DrawString(SpriteFont font, StringBuilder text, Vector2 point, Color color, Vector2 origin, float rotation, float scale, Mirror mirror)
        {
            DrawString(font, text, point, color, origin, rotation, new Vector2(scale, scale), mirror);
        }

        /// <summary>
        /// Same path as the string overloads, passing the StringBuilder through to SpriteBatch.
        /// </summary>
        public void DrawString(SpriteFont font, StringBuilder text, Vector2 point, Color color, Vector2 origin, float rotation, Vector2 scale, Mirror mirror)
        {
            SpriteBatch.DrawString(font, text, point, color, rotation, origin, scale, (SpriteEffects)mirror, 0f);
        }

        public void DrawString(SpriteFont font, StringBuilder text, Vector2 point, Color color, Origin origin, float rotation, float scale, Mirror mirror)
        {
            Vector2 size = font.MeasureString(text);
            Vector2 actualOrigin = GetOriginPoint(origin, size);

            DrawString(font, text, point, color, actualOrigin, rotation, scale, mirror);
        }

        public void DrawString(SpriteFont font, StringBuilder text, Vector2 point, Color color, Origin origin, float rotation, Vector2 scale, Mirror mirror)
        {
            Vector2 size = font.MeasureString(text);
            Vector2 actualOrigin = GetOriginPoint(origin, size);

            DrawString(font, text, point, color, actualOrigin, rotation, scale, mirror);
        }

        public void DrawTexture(Texture2D texture, Vector2 point, Rectangle? sourceRect, Color color)
        {
            DrawTexture(texture, point, sourceRect, color, Vector2.Zero, 0, Vector2.One, Mirror.None);
        }

        public void DrawTexture(Texture2D texture, Vector2 point, Rectangle? sourceRect, Color color, Vector2 origin, float rotation, float scale, Mirror mirror)
        {
            DrawTexture(texture, point, sourceRect, color, origin, rotation, new Vector2(scale, scale), mirror);
        }

        public void DrawTexture(Texture2D texture, Vector2 point, Rectangle? sourceRect, Color color, Vector2 origin, float rotation, Vector2 scale, Mirror mirror)
        {
            // Only textures have their position rounded to whole pixels; DrawString passes
            // positions unrounded. Example: (10.5, 3.4) draws at (10, 3) because Math.Round rounds
            // halves to even.
            SpriteBatch.Draw(texture, new Vector2((int) Math.Round(point.X), (int) Math.Round(point.Y)), sourceRect, color, rotation, origin, scale, (SpriteEffects)mirror, 0);
        }

        public void DrawTexture(Texture2D texture, Vector2 point, Rectangle? sourceRect, Color color, Origin origin, float rotation, float scale, Mirror mirror)
        {
            // Origin is measured from the source rectangle when one is given, otherwise from the
            // whole texture; e.g. a 32×16 frame with Origin.Bottom gives (16, 16).
            Vector2 size = new Vector2(texture.Width, texture.Height);

            if (sourceRect.HasValue)
                size = new Vector2(sourceRect.Value.Width, sourceRect.Value.Height);

            Vector2 actualOrigin = GetOriginPoint(origin, size);

            DrawTexture(texture, point, sourceRect, color, actualOrigin, rotation, scale, mirror);
        }

        public void DrawTexture(Texture2D texture, Vector2 point, Rectangle? sourceRect, Color color, Origin origin, float rotation, Vector2 scale, Mirror mirror)
        {
            Vector2 size = new Vector2(texture.Width, texture.Height);

            if (sourceRect.HasValue)
                size = new Vector2(sourceRect.Value.Width, sourceRect.Value.Height);

            Vector2 actualOrigin = GetOriginPoint(origin, size);

            DrawTexture(texture, point, sourceRect, color, actualOrigin, rotation, scale, mirror);
        }

        /// <summary>
        /// Ends the drawer's batching session
        /// </summary>
        public void End()
        {
            // Calling End without an open batch does nothing.
            if (!inBatch)
                return;

            SpriteBatch.End();
            inBatch = false;
        }

        public void FillRectangle(Rectangle rectangle, Color fillColor)
        {
            // Goes into whatever batch is open, so Begin must have been called.
            SpriteBatch.Draw(blank, rectangle, fillColor);
        }

        public void StrokeRectangle(Rectangle rectangle, Color strokeColor)
        {
            // Default stroke is 1 pixel drawn inside the rectangle.
            StrokeRectangle(rectangle, strokeColor, 1);
        }

        public void StrokeRectangle(Rectangle rectangle, Color strokeColor, int thickness)
        {
            StrokeRectangle(rectangle, strokeColor, thickness, true);
        }

        public void StrokeRectangle(Rectangle rectangle, Color strokeColor, int thickness, bool strokeInside)
        {
            var final = new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

            // Outside strokes grow the rectangle by thickness on every side so the original area
            // stays uncovered; e.g. (10,10,20,12) with thickness 2 becomes (8,8,24,16).
            if (!strokeInside)
                final.Inflate(thickness, thickness);

            // Filled in stroke around rectangle
            FillRectangle(new Rectangle(final.Left, final.Top, final.Width, thickness), strokeColor);
            // Inside stroke of (10,10,20,12) with thickness 2: top (10,10,20,2), bottom
            // (10,20,20,2).
            FillRectangle(new Rectangle(final.Left, final.Bottom - thickness, final.Width, thickness), strokeColor);
            // Side bars start below the top bar and end above the bottom bar, so they meet them
            // without overlap.
            FillRectangle(new Rectangle(final.Left, final.Top + thickness, thickness, final.Height - 2 * thickness), strokeColor);
            // Continuing the example, the sides are (10,12,2,8) and (28,12,2,8).
            FillRectangle(new Rectangle(final.Right - thickness, final.Top + thickness, thickness, final.Height - 2 * thickness), strokeColor);
        }

        private static Vector2 GetOriginPoint(Origin origin, Vector2 size)
        {
            // Coordinates are truncated to whole pixels, so odd sizes round down; e.g. 15×9 with
            // Center gives (7, 4). Unlisted Origin values fall back to the top-left corner.
            switch (origin)
            {
                case Origin.TopLeft:
                    return new Vector2(0, 0);
                case Origin.Top:
                    return new Vector2((int) (size.X / 2), 0);
                case Origin.TopRight:
                    return new Vector2((int) size.X, 0);
                case Origin.Left:
                    return new Vector2(0, (int) (size.Y / 2));
                case Origin.Center:
                    return new Vector2((int) (size.X / 2), (int) (size.Y / 2));
                case Origin.Right:
                    return new Vector2((int) size.X, (int) (size.Y / 2));
                case Origin.BottomLeft:
                    return new Vector2(0, (int) size.Y);
                case Origin.Bottom:
                    return new Vector2((int) (size.X / 2), (int) size.Y);
                case Origin.BottomRight:
                    return new Vector2((int) size.X, (int) size.Y);
                default:
                    return Vector2.Zero;
            }
        }
    }
}
