/*
 * Registers the pairwise tests that Collider.Collide looks up by type pair. Rectangle against
 * rectangle is a bounds overlap. Rectangle against sprite and sprite against sprite are per-pixel
 * tests over the overlap of the world bounds. The pixel tests map each world pixel into a sprite's
 * local space, undoing mirroring, and read its mask through SpriteCollider.CheckPixel. Collider's
 * static constructor calls RegisterAll, and registering the same pair a second time throws.
 */
namespace Shipwreck.Physics
{
    using System;
    using Shipwreck.Graphics;
    using Shipwreck.Utility;

    /// <summary>
    /// Built-in pair functions. Each one validates its own arguments.
    /// </summary>
    internal static class CollisionFuncs
    {
        internal static void RegisterAll()
        {
            Collider.RegisterCollisionFunction(typeof(RectangleCollider), typeof(RectangleCollider), RectangleToRectangle);
            Collider.RegisterCollisionFunction(typeof(RectangleCollider), typeof(SpriteCollider), RectangleToSprite);
            Collider.RegisterCollisionFunction(typeof(SpriteCollider), typeof(SpriteCollider), SpriteToSprite);
        }

        /// <summary>
        /// Subtracts the bounds' top-left corner, then flips within the width or height. Example:
        /// bounds with Left 100 and Width 16 turn x = 103 into 3. With horizontal mirroring it
        /// becomes 16 - 1 - 3 = 12.
        /// </summary>
        private static void ConvertToSpriteSpace(SpriteCollider pa, ref int x, ref int y)
        {
            x = x - pa.WorldBounds.Left;
            y = y - pa.WorldBounds.Top;
            if ((pa.Sprite.Mirror & Mirror.Horizontal) == Mirror.Horizontal)
            {
                x = pa.WorldBounds.Width - 1 - x;
            }

            if ((pa.Sprite.Mirror & Mirror.Vertical) == Mirror.Vertical)
            {
                y = pa.WorldBounds.Height - 1 - y;
            }
        }

        private static bool RectangleToRectangle(Collider a, Collider b)
        {
            RectangleCollider ra = a as RectangleCollider;
            RectangleCollider rb = b as RectangleCollider;
            if (ra == null || rb == null)
            {
                throw new ArgumentException("Colliders must be RectangleCollider instances!");
            }

            return ra.WorldBounds.Intersects(rb.WorldBounds);
        }

        private static bool RectangleToSprite(Collider a, Collider b)
        {
            // The pair may arrive in either order, so the types are sorted out here rather than by
            // parameter position.
            RectangleCollider rect = null;
            SpriteCollider sprite = null;
            if (a is RectangleCollider && b is SpriteCollider)
            {
                rect = a as RectangleCollider;
                sprite = b as SpriteCollider;
            }
            else if (b is RectangleCollider && a is SpriteCollider)
            {
                rect = b as RectangleCollider;
                sprite = a as SpriteCollider;
            }
            else
            {
                throw new ArgumentException("Must have one RectangleCollider and one SpriteCollider!");
            }

            // An invisible sprite never collides, however its mask looks.
            if (!sprite.Sprite.IsVisible)
            {
                return false;
            }

            if (!rect.WorldBounds.Intersects(sprite.WorldBounds))
            {
                return false;
            }

            // The scan covers the overlap with Right and Bottom excluded. Example: rectangle
            // (0,0,10,10) and sprite bounds (5,5,8,8) give x and y from 5 to 9.
            int minY = Math.Max(rect.WorldBounds.Top, sprite.WorldBounds.Top);
            int maxY = Math.Min(rect.WorldBounds.Bottom, sprite.WorldBounds.Bottom);
            int minX = Math.Max(rect.WorldBounds.Left, sprite.WorldBounds.Left);
            int maxX = Math.Min(rect.WorldBounds.Right, sprite.WorldBounds.Right);
            // The scan stops at the first solid sprite pixel inside the rectangle. In the worst
            // case it checks every pixel of the overlap.
            for (int y = minY; y < maxY; y++)
            {
                for (int x = minX; x < maxX; x++)
                {
                    int convertedX = x;
                    int convertedY = y;
                    ConvertToSpriteSpace(sprite, ref convertedX, ref convertedY);
                    
                    if (sprite.CheckPixel(convertedX, convertedY))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool SpriteToSprite(Collider a, Collider b)
        {
            SpriteCollider pa = a as SpriteCollider;
            SpriteCollider pb = b as SpriteCollider;
            if (pa == null || pb == null)
            {
                throw new ArgumentException("Colliders must be SpriteCollider instances!");
            }

            // If either sprite is hidden, there is no collision.
            if (!pa.Sprite.IsVisible || !pb.Sprite.IsVisible)
            {
                return false;
            }
            
            if (!pa.WorldBounds.Intersects(pb.WorldBounds))
            {
                return false;
            }

            int minY = Math.Max(pa.WorldBounds.Top, pb.WorldBounds.Top);
            int maxY = Math.Min(pa.WorldBounds.Bottom, pb.WorldBounds.Bottom);
            int minX = Math.Max(pa.WorldBounds.Left, pb.WorldBounds.Left);
            int maxX = Math.Min(pa.WorldBounds.Right, pb.WorldBounds.Right);
            for (int y = minY; y < maxY; y++)
            {
                for (int x = minX; x < maxX; x++)
                {
                    int convertedAX = x;
                    int convertedAY = y;
                    ConvertToSpriteSpace(pa, ref convertedAX, ref convertedAY);
                    int convertedBX = x;
                    int convertedBY = y;
                    ConvertToSpriteSpace(pb, ref convertedBX, ref convertedBY);

                    // There is a hit only when both masks are set at the same world pixel. Each
                    // sprite converts the point separately because their positions and mirroring
                    // differ.
                    bool aPixel = pa.CheckPixel(convertedAX, convertedAY);
                    bool bPixel = pb.CheckPixel(convertedBX, convertedBY);
                    if (aPixel && bPixel)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
