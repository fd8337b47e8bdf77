using System;
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    public class Entity
    {
        static uint nextId;

        /// <summary>
        /// Unique only until the counter wraps after UInt32.MaxValue entities.
        /// </summary>
        public readonly uint RuntimeId;

        public int DrawOrder;
        public bool HelpAroundCorners;

        public bool IsActive = true;

        public bool IsVisible = true;
        public int Mask;
        public string Name = String.Empty;
        public bool PlayedSoundFallingInHole;
        public Vector2 Position;
        public World World;

        Collider collider;
        Graphic graphic;
        Collider queryCollider;

        public Collider Collider
        {
            get
            {
                return collider;
            }
            set
            {
                collider = value;
                if (collider != null)
                {
                    collider.Entity = this;
                }
            }
        }

        public Graphic Graphic
        {
            get
            {
                return graphic;
            }
            set
            {
                graphic = value;
                if (graphic != null)
                {
                    graphic.Entity = this;
                }
            }
        }

        public Collider QueryCollider
        {
            get
            {
                // Falls back to the main collider when no query collider is set.
                return queryCollider ?? collider;
            }
            set
            {
                queryCollider = value;
                if (queryCollider != null)
                {
                    queryCollider.Entity = this;
                }
            }
        }

        public Entity()
        {
            this.RuntimeId = Entity.nextId;
            // Wraps to 0 explicitly instead of relying on unsigned overflow.
            Entity.nextId = Entity.nextId == UInt32.MaxValue ? 0 : Entity.nextId + 1;
        }

        // checks if an object can move by a certain amount
        // does not move or alter object position
        // rounds movement byte by byte by calling CanSweep

        // returns true if object can move by the given amount
        // returns false if object will collide at some point

        public bool CanSweep(Vector2 move, int collisionMask)
        {
            // A collider shared with another entity would report that entity's hits, so this is
            // rejected.
            if (this.collider != null && this.collider.Entity != this)
            {
                throw new InvalidOperationException("Collider isn't added to the entity!");
            }

            if (move == Vector2.Zero)
            {
                return true;
            }

            var position = this.Position;

            // special case and an optimization for entities without colliders: nothing can block them
            if (this.collider == null)
            {
                return true;
            }

            // determine whether we move first by horizontal or vertical axis
            var horzFirst = Math.Abs(move.X) > Math.Abs(move.Y);

            // we're going to divide movement by byte, so get movement sign
            var n = Vector2Ex.NormalizedCopy(move);
            var signx = Math.Sign(n.X);
            var signy = Math.Sign(n.Y);

            // perform movement by bytes
            while (move.LengthSquared() > n.LengthSquared())
            {
                // move first axis first (then the other)
                if (horzFirst)
                {
                    if (this.MoveX(this.collider, collisionMask, n.X) != null)
                    {
                        this.Position = position;
                        return false;
                    }

                    if (this.MoveY(this.collider, collisionMask, n.Y) != null)
                    {
                        this.Position = position;
                        return false;
                    }
                }
                else
                {
                    if (this.MoveY(this.collider, collisionMask, n.Y) != null)
                    {
                        this.Position = position;
                        return false;
                    }

                    if (this.MoveX(this.collider, collisionMask, n.X) != null)
                    {
                        this.Position = position;
                        return false;
                    }
                }

                // shrink movement
                move -= n;
            }

            // move the remaining distance
            if (horzFirst)
            {
                // move to remaining (should be less than byte length)
                if (Math.Sign(move.X) == signx && this.MoveX(this.collider, collisionMask, move.X) != null)
                {
                    this.Position = position;
                    return false;
                }

                if (Math.Sign(move.Y) == signy && this.MoveY(this.collider, collisionMask, move.Y) != null)
                {
                    this.Position = position;
                    return false;
                }
            }
            else
            {
                // move to remaining (should be less than byte length)
                if (Math.Sign(move.Y) == signy && this.MoveY(this.collider, collisionMask, move.Y) != null)
                {
                    this.Position = position;
                    return false;
                }

                if (Math.Sign(move.X) == signx && this.MoveX(this.collider, collisionMask, move.X) != null)
                {
                    this.Position = position;
                    return false;
                }
            }

            // Every path restores the start position, so a successful test leaves the entity where
            // it was.
            this.Position = position;
            return true;
        }

        public virtual void DebugDraw(IDrawer drawer, Camera camera)
        {
            if (this.collider != null)
            {
                this.collider.DebugDraw(drawer, camera);
            }
        }

        public virtual void Draw(IDrawer drawer, Camera camera)
        {
            if (this.Graphic != null && this.Graphic.IsVisible)
            {
                this.Graphic.Draw(drawer, camera);
            }
        }

        public virtual void OnMessageReceived(Entity sender, int messageId, Object messageData)
        {
        }

        public virtual void OnStart()
        {
            // no-op
        }

        // moves an object by a certain amount
        // moves object towards this passed volume until it hits barrier, at which point it stops until next update
        // will move forward in byte increments to test for barriers faster, and will reverse a little if barrier is found

        public bool Sweep(Vector2 move, int collisionMask)
        {
            int m;
            return this.Sweep(move, collisionMask, this.collider, out m);
        }

        public bool Sweep(Vector2 move, int collisionMask, out int hitMask)
        {
            return this.Sweep(move, collisionMask, this.collider, out hitMask);
        }

        public override string ToString()
        {
            return String.Format("{0} ({1})", this.Name, this.GetType());
        }

        public virtual void Update()
        {
            if (this.Graphic != null)
            {
                this.Graphic.Update();
            }
        }

        protected Collider Collide(int mask)
        {
            if (this.Collider == null)
            {
                return null;
            }

            return this.World.Collide(this.Collider, mask);
        }

        protected virtual bool OnSweepCollideX(Collider collider, int sign)
        {
            return true;
        }

        protected virtual bool OnSweepCollideY(Collider collider, int sign)
        {
            return true;
        }

        protected void SendMessage(int messageId)
        {
            this.SendMessage(messageId, null, 0);
        }

        protected void SendMessage(int messageId, Object messageData)
        {
            this.SendMessage(messageId, messageData, 0);
        }

        protected void SendMessage(int messageId, Object messageData, int receiverMask)
        {
            this.World.SendMessage(this, messageId, messageData, receiverMask);
        }

        // moves an object by a certain amount
        // moves object towards this passed volume until it hits barrier, at which point it stops until next update
        // will move forward in byte increments to test for barriers faster, and will reverse a little if barrier is found

        protected bool Sweep(Vector2 move, int collisionMask, Collider collider)
        {
            int m;
            return this.Sweep(move, collisionMask, collider, out m);
        }

        protected bool Sweep(Vector2 move, int collisionMask, Collider collider, out int hitMask)
        {
            hitMask = 0;

            // if we're this collider's owner but not the owner object, throw exception
            // this is a safety check; often bug potential occurs when two entities are given the same collider
            // and "this.collider" collider is used
            if (collider != null && collider.Entity != this)
            {
                throw new InvalidOperationException("Collider isn't added to the entity!");
            }

            // no movement, we're done
            if (move == Vector2.Zero)
            {
                // Returns false for no move, meaning no hit, whereas CanSweep returns true here.
                return false;
            }

            // special case and an optimization for entities without colliders
            if (collider == null)
            {
                this.Position += move;
                return false;
            }

            // optimization; only continue if there's a collider there at the new position
            var r1 = collider.WorldBounds;
            // Shifts the position only to read the bounds at the target; restored before the broad
            // test.
            this.Position += move;
            var r2 = collider.WorldBounds;
            this.Position -= move;
            // If nothing lies in the union of start and end bounds, the entity jumps straight
            // there without stepping.
            if (!this.World.SweepPreCollide(collider, collisionMask, Rectangle.Union(r1, r2)))
            {
                this.Position += move;
                return false;
            }

            var hit = false;

            // determine whether we move first by horizontal or vertical axis
            var horzFirst = Math.Abs(move.X) > Math.Abs(move.Y);

            // we're going to divide movement by byte, so get movement sign
            var n = Vector2Ex.NormalizedCopy(move);
            var signX = Math.Sign(n.X);
            var signY = Math.Sign(n.Y);

            // perform movement by bytes
            while (move.LengthSquared() > n.LengthSquared())
            {
                // move first axis first (then the other)
                if (horzFirst)
                {
                    // if x movement is blocked but y isn't, we may still be able to move sideways!
                    var r = this.MoveX(collider, collisionMask, n.X);
                    if (r != null)
                    {
                        hitMask |= r.Mask;
                        hit = true;
                    }
                    r = this.MoveY(collider, collisionMask, n.Y);
                    if (r != null)
                    {
                        hitMask |= r.Mask;
                        hit = true;
                    }
                }
                else
                {
                    // if y movement is blocked but x isn't, we may still be able to move sideways!
                    var r = this.MoveY(collider, collisionMask, n.Y);
                    if (r != null)
                    {
                        hitMask |= r.Mask;
                        hit = true;
                    }
                    r = this.MoveX(collider, collisionMask, n.X);
                    if (r != null)
                    {
                        hitMask |= r.Mask;
                        hit = true;
                    }
                }

                // shrink movement
                move -= n;
            }

            // move the remaining distance
            if (horzFirst)
            {
                // move to remaining (should be less than byte length)
                if (Math.Sign(move.X) == signX)
                {
                    var r = this.MoveX(collider, collisionMask, move.X);
                    if (r != null)
                    {
                        hitMask |= r.Mask;
                        hit = true;
                    }
                }

                if (Math.Sign(move.Y) == signY)
                {
                    var r = this.MoveY(collider, collisionMask, move.Y);
                    if (r != null)
                    {
                        hitMask |= r.Mask;
                        hit = true;
                    }
                }
            }
            else
            {
                // move to remaining (should be less than byte length)
                if (Math.Sign(move.Y) == signY)
                {
                    var r = this.MoveY(collider, collisionMask, move.Y);
                    if (r != null)
                    {
                        hitMask |= r.Mask;
                        hit = true;
                    }
                }

                if (Math.Sign(move.X) == signX)
                {
                    var r = this.MoveX(collider, collisionMask, move.X);
                    if (r != null)
                    {
                        hitMask |= r.Mask;
                        hit = true;
                    }
                }
            }

            // True if any step hit something; hitMask combines the masks of everything hit.
            return hit;
        }

        // tries to move to x coordinate, stopping when it touches an obstacle
        // returns the entity it collides with, or null

        Entity MoveX(Collider collider, int collisionMask, float amount)
        {
            return this.MoveX(collider, collisionMask, amount, true);
        }

        Entity MoveX(Collider collider, int collisionMask, float amount, bool callback)
        {
            // actually move
            this.Position.X += amount;

            // if we hit anything, stop in place and return the entity hit
            var other = this.World.Collide(collider, collisionMask);
            if (other != null)
            {
                // this is a test to help us get around corners
                if (this.HelpAroundCorners)
                {
                    // try moving down a bit and still colliding
                    var y = this.Position.Y;
                    this.Position.Y = y + 1;
                    if (this.World.Collide(collider, collisionMask) == null)
                    {
                        return null;
                    }

                    // try moving up a bit and still colliding
                    this.Position.Y = y - 1;
                    if (this.World.Collide(collider, collisionMask) == null)
                    {
                        return null;
                    }

                    // if we got here, we're colliding all around, reset and move on
                    this.Position.Y = y;
                }

                // The obstacle is told it was hit before the mover's callback decides whether to
                // block.
                other.Entity.OnMessageReceived(collider.Entity, Messages.Collided, null);

                // allow entity to stop collisions in the event they've changed on contact 
                if (callback && this.OnSweepCollideX(other, Math.Sign(amount)))
                {
                    // no entity handled this event, so prevent movement
                    this.Position.X -= amount;
                    return other.Entity;
                }
                else
                {
                    // movement can continue uninterrupted
                    return null;
                }
            }

            return null;
        }

        // tries to move to y coordinate, stopping when it touches an obstacle
        // returns the entity it collides with, or null

        Entity MoveY(Collider collider, int collisionMask, float amount)
        {
            return this.MoveY(collider, collisionMask, amount, true);
        }

        Entity MoveY(Collider collider, int collisionMask, float amount, bool callback)
        {
            // actually move
            this.Position.Y += amount;

            // if we hit anything, stop in place and return the entity hit
            var other = this.World.Collide(collider, collisionMask);
            if (other != null)
            {
                // this is a test to orient us around corners
                if (this.HelpAroundCorners)
                {
                    // in order to orient ourselves to go around corners, we test moving the right a bit and still colliding
                    var x = this.Position.X;
                    this.Position.X = x + 1;
                    if (this.World.Collide(collider, collisionMask) == null)
                    {
                        return null;
                    }

                    // try moving left a bit and still colliding
                    this.Position.X = x - 1;
                    if (this.World.Collide(collider, collisionMask) == null)
                    {
                        return null;
                    }

                    // if we got here, we're colliding all around, reset and move on
                    this.Position.X = x;
                }

                other.Entity.OnMessageReceived(collider.Entity, Messages.Collided, null);

                // allow entity to stop collisions in the event they've changed on contact 
                if (callback && this.OnSweepCollideY(other, Math.Sign(amount)))
                {
                    // no entity handled this event, so prevent movement
                    this.Position.Y -= amount;
                    return other.Entity;
                }
                else
                {
                    // movement can continue uninterrupted
                    return null;
                }
            }
            return null;
        }
    }
}
