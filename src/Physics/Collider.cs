namespace Shipwreck.Physics
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Shipwreck.Entities;
    using Shipwreck.Graphics;

    /// <summary>
    /// Base for all colliders. Collision between two concrete types goes through a function
    /// registered for that type pair.
    /// </summary>
    public abstract class Collider
    {
        /// <summary>
        /// Dictionary key that treats (A, B) and (B, A) as the same pair, so one registration
        /// covers both argument orders.
        /// </summary>
        private struct TypePair : IEquatable<TypePair>
        {
            // storage is sorted so the pair order doesn't matter
            public readonly Type A;
            public readonly Type B;

            public TypePair(Type a, Type b)
            {
                // Ordering is by hash code, so two different types with equal hash codes keep the
                // order they were given.
                if(b.GetHashCode() < a.GetHashCode())
                {
                    this.A = b;
                    this.B = a;
                }
                else
                {
                    this.A = a;
                    this.B = b;
                }
            }

            public override bool Equals(object obj)
            {
                return obj is TypePair && this.Equals((TypePair)obj);
            }

            public bool Equals(TypePair other)
            {
                return this.A == other.A && this.B == other.B;
            }

            public override int GetHashCode()
            {
                // XOR is symmetric, which fits the unordered pair. A type paired with itself
                // always hashes to 0.
                return this.A.GetHashCode() ^ this.B.GetHashCode();
            }
        }

        private static readonly Dictionary<TypePair, CollisionFunc> collisionFuncs;
        
        private Entity entity;
        public bool IsEnabled = true;

        public abstract Rectangle WorldBounds { get; }

        public Entity Entity
        {
            get
            {
                return this.entity;
            }

            set
            {
                this.entity = value;
                this.OnEntityChanged();
            }
        }

        public Predicate<Collider> ManualFilter;

        static Collider()
        {
            collisionFuncs = new Dictionary<TypePair, CollisionFunc>();
            // Runs once, before any Collide call, so the built-in pairs are always registered.
            CollisionFuncs.RegisterAll();
        }

        protected Collider()
        {
        }

        public bool Collide(Collider other)
        {
            return Collide(this, other);
        }

        public static bool Collide(Collider a, Collider b)
        {
            Collider ignored1, ignored2;
            return Collide(a, b, out ignored1, out ignored2);
        }

        /// <summary>
        /// Returns the leaf colliders that actually touched, which matters when either side is a
        /// ColliderList.
        /// </summary>
        public static bool Collide(Collider a, Collider b, out Collider actualColliderA, out Collider actualColliderB)
        {
            actualColliderA = null;
            actualColliderB = null;
            // Both ManualFilters must accept the other collider. A null filter accepts everything.
            if (a == null || b == null || !a.IsEnabled || !b.IsEnabled || (a.ManualFilter != null && !a.ManualFilter(b)) || (b.ManualFilter != null && !b.ManualFilter(a)))
            {
                return false;
            }

            ColliderList listA = a as ColliderList;
            ColliderList listB = b as ColliderList;
            if (listA == null && listB == null)
            {
                // neither collider is a list, so just do the quick collision
                CollisionFunc func;
                var pair = new TypePair(a.GetType(), b.GetType());
                // A pair with no registered function never collides; no exception is raised.
                if (collisionFuncs.TryGetValue(pair, out func))
                {
                    // Functions are stored in the pair's sorted order, so the colliders are handed
                    // over in that order whichever way round they were given.
                    if (pair.A == a.GetType() ? func(a, b) : func(b, a))
                    {
                        actualColliderA = a;
                        actualColliderB = b;
                        return true;
                    }
                }
            }
            else if (listA != null && listB != null)
            {
                // two lists
                foreach (Collider subA in listA.Colliders)
                {
                    foreach (Collider subB in listB.Colliders)
                    {
                        // Recursion handles nested lists. The first hit wins and the search stops
                        // there.
                        if (Collide(subA, subB, out actualColliderA, out actualColliderB))
                        {
                            return true;
                        }
                    }
                }
            }
            else if (listA != null)
            {
                // collider A is a list
                foreach (Collider subA in listA.Colliders)
                {
                    if (Collide(subA, b, out actualColliderA, out actualColliderB))
                    {
                        return true;
                    }
                }
            }
            else
            {
                // collider B is a list
                foreach (Collider subB in listB.Colliders)
                {
                    if (Collide(a, subB, out actualColliderA, out actualColliderB))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public virtual void DebugDraw(IDrawer drawer, Camera camera)
        {
        }

        /// <summary>
        /// Registers a collision function to be used whenever two collider types are evaluated for collision.
        /// The function will receive references to the colliders in their 'registered' order.
        /// Ex: func(collA, collB) vs func(collB, collA)
        /// </summary>
        public static void RegisterCollisionFunction(Type colliderTypeA, Type colliderTypeB, CollisionFunc func)
        {
            // Dictionary.Add throws if the same pair, in either order, is registered twice. A pair
            // stored the other way round gets a function that swaps its arguments back.
            var pair = new TypePair(colliderTypeA, colliderTypeB);
            collisionFuncs.Add(pair, pair.A == colliderTypeA ? func : (x, y) => func(y, x));
        }

        protected virtual void OnEntityChanged()
        {
        }
    }
}
