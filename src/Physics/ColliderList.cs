/*
 * A composite collider. Collider.Collide recurses into its Colliders until it reaches a pair it
 * can test. The list keeps each member's Entity in step with its own: Add assigns it, Remove
 * clears it when it still matches, and setting the list's Entity passes the value on through
 * OnEntityChanged.
 */
namespace Shipwreck.Physics
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Shipwreck.Graphics;

    public sealed class ColliderList : Collider
    {
        public List<Collider> Colliders { get; private set; }

        public override Rectangle WorldBounds
        {
            get
            {
                if (this.Colliders.Count == 0)
                {
                    // An empty list has an all-zero rectangle as its bounds.
                    return new Rectangle();
                }

                // The first member's bounds are used even when empty, and later empty bounds are
                // skipped. For example, members at (0,0,10,10) and (20,5,4,4) give a union of
                // (0,0,24,10).
                Rectangle bounds = this.Colliders[0].WorldBounds;
                for (int i = 1; i < this.Colliders.Count; i++)
                {
                    Rectangle nextBounds = this.Colliders[i].WorldBounds;
                    if (!nextBounds.IsEmpty)
                    {
                        bounds = Rectangle.Union(bounds, nextBounds);
                    }
                }

                return bounds;
            }
        }

        public ColliderList()
        {
            this.Colliders = new List<Collider>();
        }

        public ColliderList(params Collider[] colliders) : this()
        {
            foreach (var item in colliders)
            {
                this.Add(item);
            }
        }

        public void Add(Collider collider)
        {
            // Adding a collider already in the list does nothing, and the Entity is not
            // reassigned.
            if (!this.Colliders.Contains(collider))
            {
                this.Colliders.Add(collider);
                // Assigning Entity runs the member's OnEntityChanged. For a SpriteCollider, that
                // passes the entity on to its sprite.
                collider.Entity = this.Entity;
            }
        }

        public override void DebugDraw(IDrawer drawer, Camera camera)
        {
            foreach (Collider c in this.Colliders)
            {
                c.DebugDraw(drawer, camera);
            }
        }

        public void Remove(Collider collider)
        {
            // The member's Entity is cleared only if it still points to this list's entity.
            if (this.Colliders.Remove(collider) && collider.Entity == this.Entity)
            {
                collider.Entity = null;
            }
        }

        protected override void OnEntityChanged()
        {
            foreach (Collider c in this.Colliders)
            {
                c.Entity = this.Entity;
            }

            base.OnEntityChanged();
        }
    }
}
