/*
 * Each frame, Update moves the item along a gravity arc with swept collision until it reaches its
 * resting line or lands on something below. It then fires OnStoppedFalling once. After that,
 * contact with the player, or with the sword once the item is older than 15 frames, calls Pickup.
 * Pickup runs the subclass's OnPickedUp, plays the pickup sound, and removes the item from the
 * world. Subclasses must set spriteCollider, which the collection checks use.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Graphics;
using Shipwreck.Physics;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    /// <summary>
    /// A dropped item that arcs down onto a resting line, settles, and is collected when the
    /// player, or after a short delay the sword, touches it.
    /// </summary>
    abstract class PickupItem : Entity, IPickup, ICanFallInHoles
    {
        protected bool fromChest;
        protected SpriteCollider spriteCollider;

        private bool falling = true;

        /// <summary>
        /// Counts every frame since Reset, falling frames included, for the sword delay.
        /// </summary>
        private int aliveFrames;
        /// <summary>
        /// The Y line where the fall ends.
        /// </summary>
        private int bottomY;
        private Vector2 velocity;

        public Sprite Sprite { get { return Graphic as Sprite; } }

        /// <summary>
        /// Sound played on pickup; subclasses may replace it.
        /// </summary>
        protected string sound = "pickup_item_from_ground";

        protected PickupItem()
        {
            Mask = (int)Masks.Pickup;
        }

        public void OnFallingDownHole()
        {
            // Clearing the velocity ends the arc, so the next Update takes the resting branch.
            velocity = Vector2.Zero;
        }

        public void OnFellInHole()
        {
        }

        public void Pickup()
        {
            OnPickedUp();
            Sfx.Play(sound);
            World.Remove(this);
        }

        public virtual void Reset(Vector2 position, int fallHeight, Vector2 initialVelocity, bool fromChest)
        {
            this.Position = position;
            this.fromChest = fromChest;
            this.aliveFrames = 0;
            this.velocity = initialVelocity;
            // The resting line is the start height plus the fall distance, jittered by
            // Random.Next(-3, 3); from Y 100 with fallHeight 10 it lands near 110, so items
            // dropped together do not line up.
            this.bottomY = (int)position.Y + fallHeight + Random.Next(-3, 3);
        }

        public override void Update()
        {
            // An item reset with zero velocity skips the arc entirely and settles on its first
            // update.
            if (Position.Y < bottomY && velocity != Vector2.Zero)
            {
                // Gravity of 0.1 per frame: an upward start speed of -2 reaches the top of its arc
                // after 20 frames.
                velocity.Y += 0.1f;

                if (fromChest)
                {
                    // Items from a chest ignore ordinary collidable objects and are stopped only
                    // by high ones.
                    Sweep(velocity, (int)(Masks.Tiles | Masks.CollidableObjectHigh | Masks.ScreenBarrier | Masks.WorldEdge));
                }
                else
                {
                    Sweep(velocity, (int)(Masks.Tiles | Masks.CollidableObject | Masks.ScreenBarrier | Masks.WorldEdge));
                }
            }
            else
            {
                if (Position.Y > bottomY)
                {
                    // Snaps the item back to the line when the last step overshoots; an item that
                    // stopped on an obstacle above the line stays where it is.
                    Position.Y = bottomY;
                }

                this.velocity = Vector2.Zero;

                if (falling)
                {
                    falling = false;
                    OnStoppedFalling();
                }
            }

            aliveFrames++;

            // The sword collects the item only after 15 frames, so it is not picked up the moment
            // it spawns.
            if (World.Collide(spriteCollider, (int)Masks.Player) != null ||
                (aliveFrames > 15 && World.Collide(spriteCollider, (int)Masks.Sword) != null))
            {
                Pickup();
            }

            base.Update();
        }

        protected virtual void OnStoppedFalling()
        {
        }

        protected abstract void OnPickedUp();

        protected override bool OnSweepCollideY(Collider collider, int sign)
        {
            // Only a downward hit (sign 1) ends the fall, so bumping into something above or
            // hitting the side only blocks that step.
            if (sign == 1) velocity = Vector2.Zero;
            return base.OnSweepCollideY(collider, sign);
        }
    }
}
