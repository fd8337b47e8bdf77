using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Maps;
using Shipwreck.Physics;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
    /// <summary>
    /// Holds one map's entities and runs their update, draw, collision and messaging. Until the
    /// first ApplyQueuedChanges, Add and Remove apply at once; after that they are queued and
    /// applied at the start of each Update, so the entity list is not changed while it is being
    /// iterated. Colliding entities are grouped in buckets by the screen-sized room they stand in;
    /// tile colliders and a single screen-bounds entity are kept apart from the buckets. Messages
    /// are queued and delivered after all entities have updated. Removed entities of certain types
    /// go onto static pools, and the Spawn methods reuse them.
    /// </summary>
    public class World
    {
        /// <summary>
        /// One pending add or remove, applied in order by ApplyQueuedChanges.
        /// </summary>
        private struct EntityChange
        {
            public Entity Entity;
            public bool Add;
        }

        /// <summary>
        /// A queued message. A Mask of zero or less matches any receiver, and DeliverToSelf skips
        /// both the sender check and the mask check.
        /// </summary>
        private struct Message
        {
            public Entity Sender;
            public bool DeliverToSelf;
            public int Id;
            public object Data;
            public int Mask;
        }

        /// <summary>
        /// These pools are static, so entities removed from one world can be reused in another.
        /// DoRemove fills them and the Spawn methods take from them.
        /// </summary>
        private static readonly Stack<Apple> applePool = new Stack<Apple>();
        private static readonly Stack<ArrowBundle> arrowBundlePool = new Stack<ArrowBundle>();
        private static readonly Stack<Arrow> arrowPool = new Stack<Arrow>();
        private static readonly Stack<Bread> breadPool = new Stack<Bread>();
        private static readonly Stack<Coin> coinPool = new Stack<Coin>();
        private static readonly EntitySortComparer drawSort = new EntitySortComparer();
        private static readonly Stack<Poof> poofPool = new Stack<Poof>();
        private static readonly Stack<PotBreak> potBreakPool = new Stack<PotBreak>();
        private static readonly Stack<SmallKey> smallKeyPool = new Stack<SmallKey>();
        private readonly int widthInScreens;
        private readonly int heightInScreens;
        /// <summary>
        /// Set by the first ApplyQueuedChanges; before that, entities added during setup go
        /// straight into the list.
        /// </summary>
        private bool queueChanges;
        /// <summary>
        /// The last added entity whose Mask is exactly ScreenBarrier; Collide and SweepPreCollide
        /// read it when their mask includes that bit.
        /// </summary>
        private Entity screenBounds;

        /// <summary>
        /// A read-only view over the same list that Draw sorts, so its order changes every frame.
        /// </summary>
        public ReadOnlyCollection<Entity> Entities { get; private set; }

        public Camera Camera = new Camera();

        private readonly Queue<EntityChange> changes = new Queue<EntityChange>();
        private readonly List<Entity> entities = new List<Entity>();
        /// <summary>
        /// Keyed by the room index from GetEntityCollisionHash; holds only entities that have a
        /// non-tile collider.
        /// </summary>
        private readonly Dictionary<int, List<Entity>> entitiesForCollision = new Dictionary<int, List<Entity>>();
        private readonly Queue<Message> messages = new Queue<Message>();
        /// <summary>
        /// Checked on every query, whatever room the querying entity is in.
        /// </summary>
        private readonly List<TileCollider> tileColliders = new List<TileCollider>();

        public World(int widthInScreens, int heightInScreens)
        {
            this.widthInScreens = widthInScreens;
            this.heightInScreens = heightInScreens;

            Entities = new ReadOnlyCollection<Entity>(entities);
        }

        public void Add(Entity entity)
        {
            if (queueChanges)
                changes.Enqueue(new EntityChange { Add = true, Entity = entity });
            else
                DoAdd(entity);
        }

        /// <summary>
        /// The first call calls OnStart on every entity already added and switches to queued mode.
        /// Pending changes are then applied in the order they came. An add for an entity already in
        /// the list is dropped, so OnStart is not repeated. The queue count is checked on each
        /// pass, so anything queued by an OnStart is applied in the same call.
        /// </summary>
        public void ApplyQueuedChanges()
        {
            if (!queueChanges)
            {
                queueChanges = true;

                foreach (var entity in entities)
                    entity.OnStart();
            }

            while (changes.Count > 0)
            {
                var change = changes.Dequeue();

                if (change.Add)
                {
                    if (!entities.Contains(change.Entity))
                    {
                        DoAdd(change.Entity);
                        change.Entity.OnStart();
                    }
                }
                else
                    DoRemove(change.Entity);
            }
        }

        /// <summary>
        /// Tile colliders are tested first, then the screen bounds, then only the entities in the
        /// same room bucket as the querying entity. The first hit's result is returned, so at most
        /// one collider is reported. Entities in neighbouring rooms are never tested.
        /// </summary>
        public Collider Collide(Collider collider, int mask)
        {
            var hash = GetEntityCollisionHash(collider.Entity.Position);
            var collisionList = GetEntityCollisionList(hash);

            Collider other, result;
            foreach (TileCollider c in tileColliders)
            {
                // Skipped unless the tile entity's mask shares a bit with the query mask.
                if ((mask & c.Entity.Mask) == 0 && (c.Entity.Mask & mask) == 0)
                    continue;

                if (Collider.Collide(collider, c, out other, out result))
                    return result;
            }

            if ((mask & (int)Masks.ScreenBarrier) != 0 && Collider.Collide(collider, screenBounds.Collider, out other, out result))
                return result;

            foreach (var entity in collisionList)
            {
                // The querying entity never collides with itself.
                if (entity == collider.Entity)
                    continue;

                if (entity.Collider == null)
                    continue;

                if ((mask & entity.Mask) == 0 && (entity.Mask & mask) == 0)
                    continue;

                if (Collider.Collide(collider, entity.Collider, out other, out result))
                    return result;
            }

            return null;
        }

        public void DebugDraw(IDrawer drawer)
        {
            foreach (var entity in entities)
            {
                if (entity.IsVisible)
                    entity.DebugDraw(drawer, Camera);
            }
        }

        /// <summary>
        /// Messages go out in the order they were sent. A message sent while delivering is handled
        /// in the same call, because the loop checks the queue count again. Example: the sender is
        /// null and Mask is 0, so every entity receives it.
        /// </summary>
        public void DispatchMessages()
        {
            while (messages.Count > 0)
            {
                var message = messages.Dequeue();

                foreach (var entity in entities)
                {
                    // With DeliverToSelf set, every entity receives the message, the sender
                    // included, whatever the mask; otherwise the sender is skipped and the mask
                    // must share a bit with the entity's mask unless it is zero or less.
                    if (!(message.DeliverToSelf || entity != message.Sender && (message.Mask <= 0 || (message.Mask & entity.Mask) != 0)))
                        continue;

                    entity.OnMessageReceived(message.Sender, message.Id, message.Data);
                }
            }
        }

        public void Draw(IDrawer drawer)
        {
            // Sorting happens in place on the shared list, so it also sets the order for the next
            // Update and for the Find methods.
            entities.Sort(drawSort);

            foreach (Entity entity in entities)
            {
                if (entity.IsVisible)
                    entity.Draw(drawer, Camera);
            }
        }

        /// <summary>
        /// Appends to output without clearing it; subclasses of type match too.
        /// </summary>
        public void FindEntities(Type type, IList<Entity> output)
        {
            foreach (var entity in entities)
            {
                if (!type.IsAssignableFrom(entity.GetType()))
                    continue;

                output.Add(entity);
            }
        }

        /// <summary>
        /// An entity with a query collider counts only if its bounds lie fully inside the area;
        /// otherwise its position point must be inside. A mask of 0 matches nothing.
        /// </summary>
        public void FindEntitiesInArea(Rectangle area, int mask, IList<Entity> output)
        {
            foreach (var entity in entities)
            {
                if ((entity.Mask & mask) == 0)
                    continue;

                if (entity.QueryCollider != null)
                {
                    if (area.Contains(entity.QueryCollider.WorldBounds))
                        output.Add(entity);
                }
                else
                {
                    if (area.Contains(entity.Position.ToPoint()))
                        output.Add(entity);
                }
            }
        }

        public void FindEntitiesInArea(Rectangle area, Type type, IList<Entity> output)
        {
            foreach (var entity in entities)
            {
                if (!type.IsAssignableFrom(entity.GetType()))
                    continue;

                if (entity.QueryCollider != null)
                {
                    if (area.Contains(entity.QueryCollider.WorldBounds))
                        output.Add(entity);
                }
                else
                {
                    if (area.Contains(entity.Position.ToPoint()))
                        output.Add(entity);
                }
            }
        }

        /// <summary>
        /// Unlike the InArea methods, any overlap with the query bounds counts, and no mask is
        /// applied.
        /// </summary>
        public void FindEntitiesIntersectingArea(Rectangle area, IList<Entity> output)
        {
            foreach (var entity in entities)
            {
                if (entity.QueryCollider != null)
                {
                    if (area.Intersects(entity.QueryCollider.WorldBounds))
                        output.Add(entity);
                }
                else
                {
                    if (area.Contains(entity.Position.ToPoint()))
                        output.Add(entity);
                }
            }
        }

        public void FindEntitiesIntersectingArea(Rectangle area, int mask, IList<Entity> output)
        {
            foreach (var entity in entities)
            {
                if ((entity.Mask & mask) == 0)
                    continue;

                if (entity.QueryCollider != null)
                {
                    if (area.Intersects(entity.QueryCollider.WorldBounds))
                        output.Add(entity);
                }
                else
                {
                    if (area.Contains(entity.Position.ToPoint()))
                        output.Add(entity);
                }
            }
        }

        /// <summary>
        /// Linear search returning the first entity in list order with that name, or null.
        /// </summary>
        public Entity FindEntity(string name)
        {
            foreach (var entity in entities)
            {
                if (entity.Name == name)
                    return entity;
            }

            return null;
        }

        /// <summary>
        /// Returns the first match in the current list order, which the last Draw sorted.
        /// </summary>
        public Entity FindEntityInArea(Rectangle area, int mask)
        {
            foreach (var entity in entities)
            {
                if ((entity.Mask & mask) == 0)
                    continue;

                if (entity.QueryCollider != null)
                {
                    if (area.Contains(entity.QueryCollider.WorldBounds))
                        return entity;
                }
                else
                {
                    if (area.Contains(entity.Position.ToPoint()))
                        return entity;
                }
            }

            return null;
        }

        public Entity FindEntityIntersectingArea(Rectangle area, int mask)
        {
            foreach (var entity in entities)
            {
                if ((entity.Mask & mask) == 0)
                    continue;

                if (entity.QueryCollider != null)
                {
                    if (area.Intersects(entity.QueryCollider.WorldBounds))
                        return entity;
                }
                else
                {
                    if (area.Contains(entity.Position.ToPoint()))
                        return entity;
                }
            }

            return null;
        }

        public void Remove(Entity entity)
        {
            if (queueChanges)
                changes.Enqueue(new EntityChange { Add = false, Entity = entity });
            else
                DoRemove(entity);
        }

        /// <summary>
        /// The overloads without a sender broadcast from a null sender, and a mask of 0 reaches
        /// every entity.
        /// </summary>
        public void SendMessage(int messageId)
        {
            SendMessage(messageId, null, 0);
        }

        public void SendMessage(int messageId, object messageData)
        {
            SendMessage(messageId, messageData, 0);
        }

        public void SendMessage(int messageId, object messageData, int receiverMask)
        {
            SendMessage(null, messageId, messageData, receiverMask, false);
        }

        public void SendMessage(Entity sender, int messageId, object messageData, int receiverMask)
        {
            SendMessage(sender, messageId, messageData, receiverMask, false);
        }

        /// <summary>
        /// Only enqueues; delivery waits for DispatchMessages at the end of Update.
        /// </summary>
        public void SendMessage(Entity sender, int messageId, object messageData, int receiverMask, bool deliverToSelf)
        {
            messages.Enqueue(new Message
                             {
                                 Sender = sender,
                                 Id = messageId,
                                 Data = messageData,
                                 Mask = receiverMask,
                                 DeliverToSelf = deliverToSelf,
                             });
        }

        /// <summary>
        /// A pooled instance keeps whatever state it had when removed, apart from what Reset sets.
        /// Add may defer the insertion until the next ApplyQueuedChanges.
        /// </summary>
        public void SpawnApple(Vector2 position, int fallHeight, Vector2 initialVelocity, bool fromChest = false)
        {
            var apple = applePool.Count > 0 ? applePool.Pop() : new Apple();
            apple.Reset(position, fallHeight, initialVelocity, fromChest);

            Add(apple);
        }

        public void SpawnArrow(Entity shooter, Vector2 position, Direction direction, int attackMask)
        {
            var arrow = arrowPool.Count > 0 ? arrowPool.Pop() : new Arrow();
            arrow.Reset(shooter, position, direction, attackMask);

            Add(arrow);
        }

        public void SpawnArrowBundle(Vector2 position, int fallHeight, Vector2 initialVelocity, bool fromChest = false)
        {
            var arrowBundle = arrowBundlePool.Count > 0 ? arrowBundlePool.Pop() : new ArrowBundle();
            arrowBundle.Reset(position, fallHeight, initialVelocity, fromChest);

            Add(arrowBundle);
        }

        public void SpawnBread(Vector2 position, int fallHeight, Vector2 initialVelocity, bool fromChest = false)
        {
            var bread = breadPool.Count > 0 ? breadPool.Pop() : new Bread();
            bread.Reset(position, fallHeight, initialVelocity, fromChest);

            Add(bread);
        }

        public void SpawnCoin(Vector2 position, int fallHeight, Vector2 initialVelocity, bool fromChest = false)
        {
            var coin = coinPool.Count > 0 ? coinPool.Pop() : new Coin();
            coin.Reset(position, fallHeight, initialVelocity, fromChest);

            Add(coin);
        }

        /// <summary>
        /// The only spawn method that returns its instance to the caller.
        /// </summary>
        public Poof SpawnPoof(Vector2 position)
        {
            var poof = poofPool.Count > 0 ? poofPool.Pop() : new Poof();
            poof.Reset(position);

            Add(poof);

            return poof;
        }

        public void SpawnPotBreak(Vector2 position)
        {
            var potBreak = potBreakPool.Count > 0 ? potBreakPool.Pop() : new PotBreak();
            potBreak.Reset(position);

            Add(potBreak);
        }

        public void SpawnSmallKey(Vector2 position, int fallHeight, Vector2 initialVelocity, bool fromChest)
        {
            var smallKey = smallKeyPool.Count > 0 ? smallKeyPool.Pop() : new SmallKey();
            smallKey.Reset(position, fallHeight, initialVelocity, fromChest);

            Add(smallKey);
        }

        /// <summary>
        /// A broad check for a movement rectangle: tile colliders through CheckRectangle, bucketed
        /// entities through their world bounds, and the screen barrier. It returns true on the
        /// first overlap.
        /// </summary>
        public bool SweepPreCollide(Collider collider, int mask, Rectangle movementBounds)
        {
            var hash = GetEntityCollisionHash(collider.Entity.Position);
            var collisionList = GetEntityCollisionList(hash);

            foreach (TileCollider c in tileColliders)
            {
                if ((mask & c.Entity.Mask) == 0 && (c.Entity.Mask & mask) == 0)
                    continue;

                if (c.CheckRectangle(collider.Entity, movementBounds))
                    return true;
            }

            foreach (var entity in collisionList)
            {
                if (entity == collider.Entity)
                    continue;

                if (entity.Collider == null)
                    continue;

                if ((mask & entity.Mask) == 0 && (entity.Mask & mask) == 0)
                    continue;

                if (entity.Collider.WorldBounds.Intersects(movementBounds))
                    return true;
            }

            // special case: sweeping against screenBounds
            if ((mask & (int)Masks.ScreenBarrier) != 0 &&
                GetEntityCollisionHash(new Vector2(movementBounds.Left, movementBounds.Top)) !=
                GetEntityCollisionHash(new Vector2(movementBounds.Right, movementBounds.Bottom)))
                return true;

            return false;
        }

        /// <summary>
        /// Order matters: pending changes first, then active entities, then the camera, then
        /// messages, so messages sent during updates are handled in the same frame.
        /// </summary>
        public void Update()
        {
            ApplyQueuedChanges();

            foreach (Entity entity in entities)
            {
                if (entity.IsActive)
                    entity.Update();
            }

            Camera.Update();

            DispatchMessages();
        }

        /// <summary>
        /// Callers pass the position held before moving. Nothing happens while the entity stays in
        /// the same room; otherwise it moves to the new room's bucket, so later queries find it
        /// there and not under the old room.
        /// </summary>
        public void UpdateCollisionList(Entity entity, Vector2 prevPosition)
        {
            int previousHash = GetEntityCollisionHash(prevPosition);
            int hash = GetEntityCollisionHash(entity.Position);

            if (previousHash == hash)
                return;

            List<Entity> list = GetEntityCollisionList(previousHash);
            list.Remove(entity);

            list = GetEntityCollisionList(hash);
            if (!list.Contains(entity))
                list.Add(entity);
        }

        /// <summary>
        /// The collider is sorted once, at add time: tile colliders go to their own list, the
        /// screen barrier becomes screenBounds, and all others go into the bucket for their current
        /// room. A collider assigned later is not registered.
        /// </summary>
        private void DoAdd(Entity entity)
        {
            entities.Add(entity);
            entity.World = this;

            if (entity.Collider != null)
            {
                if (entity.Collider is TileCollider)
                    tileColliders.Add(entity.Collider as TileCollider);
                else if (entity.Mask == (int)Masks.ScreenBarrier)
                    screenBounds = entity;
                else
                {
                    int hash = GetEntityCollisionHash(entity.Position);
                    List<Entity> list = GetEntityCollisionList(hash);

                    if (!list.Contains(entity))
                        list.Add(entity);
                }
            }
        }

        private void DoRemove(Entity entity)
        {
            // Does nothing unless the entity was in this list and still points to this world, so a
            // second remove is harmless.
            if (entities.Remove(entity) && entity.World == this)
            {
                if (entity.Collider != null)
                {
                    if (entity.Collider is TileCollider)
                        tileColliders.Remove(entity.Collider as TileCollider);

                    if (screenBounds == entity)
                        screenBounds = null;

                    // The bucket is found from the current position, which matches the bucket it
                    // is in only if the entity's room changes went through UpdateCollisionList.
                    int hash = GetEntityCollisionHash(entity.Position);
                    GetEntityCollisionList(hash).Remove(entity);
                }

                entity.World = null;

                // Only these eight types go back to a pool; other removed entities are no longer
                // referenced by the world.
                if (entity is Apple)
                    applePool.Push(entity as Apple);
                else if (entity is Bread)
                    breadPool.Push(entity as Bread);
                else if (entity is Arrow)
                    arrowPool.Push(entity as Arrow);
                else if (entity is ArrowBundle)
                    arrowBundlePool.Push(entity as ArrowBundle);
                else if (entity is Coin)
                    coinPool.Push(entity as Coin);
                else if (entity is Poof)
                    poofPool.Push(entity as Poof);
                else if (entity is PotBreak)
                    potBreakPool.Push(entity as PotBreak);
                else if (entity is SmallKey)
                    smallKeyPool.Push(entity as SmallKey);
            }
        }

        /// <summary>
        /// room = floor(coordinate / (TileSize * ScreenWidth or ScreenHeight)), and the index is
        /// roomY * widthInScreens + roomX. Int GetHashCode returns the value itself. Example: with
        /// widthInScreens 4, room column 2 of row 1 gives 6. Floor sends small negative coordinates
        /// to room -1, not 0.
        /// </summary>
        private int GetEntityCollisionHash(Vector2 position)
        {
            int roomX = (int)Math.Floor(position.X / MapConstants.TileSize / MapConstants.ScreenWidth);
            int roomY = (int)Math.Floor(position.Y / MapConstants.TileSize / MapConstants.ScreenHeight);

            return (roomY * widthInScreens + roomX).GetHashCode();
        }

        /// <summary>
        /// A bucket is created and stored the first time its key is asked for, so lookups never
        /// return null.
        /// </summary>
        private List<Entity> GetEntityCollisionList(int hash)
        {
            List<Entity> list;

            if (!entitiesForCollision.TryGetValue(hash, out list))
            {
                list = new List<Entity>();
                entitiesForCollision[hash] = list;
            }

            return list;
        }
    }
}
