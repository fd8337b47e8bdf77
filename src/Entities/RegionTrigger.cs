/*
 * Turns per-frame area queries into enter, stay and exit events, and RegionTrigger turns those
 * events into trigger messages. On each Update, RegionTriggerBase fills a scratch list with the
 * entities that match now and compares it with the list kept from the previous frame. It then
 * calls one of three virtual hooks for each entity. RegionTrigger overrides the hooks to send its
 * configured trigger string. When oneTime is set, it also records its own removal in map state and
 * leaves the world. An empty string turns off the matching event, and a trigger message equal to a
 * non-empty triggerRemove removes the entity outright.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.State;
using Shipwreck.Utility;

#nullable enable


namespace Shipwreck.Entities
{
    class RegionTrigger : RegionTriggerBase
    {
        readonly string enterTriggerSent;
        readonly string exitTriggerSent;
        readonly string stayTriggerSent;
        readonly string triggerRemove;
        readonly bool oneTime;

        /// <summary>
        /// The region used by the base class is the bounds after Inflate(padding), so padding grows
        /// or shrinks the area that is queried.
        /// </summary>
        [MapConstructor]
        public RegionTrigger(string id, Rectangle bounds, [Optional("")] string triggerRemove, [Optional("")] string enterTriggerSent, [Optional("")] string exitTriggerSent, [Optional("")] string stayTriggerSent, [Optional(false)] bool oneTime, [Optional(true)] bool contain, [Optional(0)] int padding, [Optional(Masks.Player)] Masks triggerMask) 
            : base(id, bounds.Inflate(padding), triggerMask, contain)
        {
            this.triggerRemove = triggerRemove;
            this.enterTriggerSent = enterTriggerSent;
            this.exitTriggerSent = exitTriggerSent;
            this.stayTriggerSent = stayTriggerSent;
            this.oneTime = oneTime;
        }

        public override void OnMessageReceived(Entity sender, int messageId, object? messageData)
        {
            // This only acts when triggerRemove is non-empty, so an empty triggerRemove never
            // removes the entity. The message still goes on to the base class afterwards.
            if (!string.IsNullOrEmpty(triggerRemove) && messageId == Messages.Trigger && (string?)messageData == triggerRemove)
            {
                World!.Remove(this);
                GameStateManager.CurrentState.MapState.EntityRemoved(Name!);
            }

            base.OnMessageReceived(sender, messageId, messageData);
        }

        protected override void OnEntityEnteredRegion(Entity e)
        {
            // An enter that happens while a script is running is dropped without sending. The base
            // class has already recorded the entity as inside, so enter will not fire for it until
            // it leaves and comes back.
            if (!string.IsNullOrEmpty(enterTriggerSent) && !ScriptLayer.Instance.IsRunning)
            {
                SendMessage(Messages.Trigger, enterTriggerSent);

                if (oneTime)
                {
                    GameStateManager.CurrentState.MapState.EntityRemoved(Name!);
                    World!.Remove(this);
                }
            }
        }

        protected override void OnEntityExitedRegion(Entity e)
        {
            if (!string.IsNullOrEmpty(exitTriggerSent))
            {
                SendMessage(Messages.Trigger, exitTriggerSent);

                if (oneTime)
                {
                    GameStateManager.CurrentState.MapState.EntityRemoved(Name!);
                    World!.Remove(this);
                }
            }
        }

        protected override void OnEntityStayedInRegion(Entity e)
        {
            // Stay fires on every Update for each entity that is still inside, so stayTriggerSent
            // is sent once per frame per entity.
            if (!string.IsNullOrEmpty(stayTriggerSent))
            {
                SendMessage(Messages.Trigger, stayTriggerSent);

                if (oneTime)
                {
                    GameStateManager.CurrentState.MapState.EntityRemoved(Name!);
                    World!.Remove(this);
                }
            }
        }
    }

    abstract class RegionTriggerBase : Entity
    {
        /// <summary>
        /// Holds the entities that were found on the previous Update. It is compared with the
        /// current frame's results to tell enters and exits apart.
        /// </summary>
        readonly List<Entity> entitiesInRegion = new();
        /// <summary>
        /// A scratch list that the area query fills on each Update.
        /// </summary>
        readonly List<Entity> entitiesInRegionThisFrame = new();
        readonly Rectangle bounds;
        /// <summary>
        /// When true, an entity must lie fully within bounds. When false, it only needs to
        /// intersect them.
        /// </summary>
        readonly bool contains;
        readonly int triggerMask;

        protected RegionTriggerBase(string id, Rectangle bounds, Masks triggerMask, bool contains)
        {
            Name = id;
            Position = bounds.Center.ToVector2();
            this.bounds = bounds;
            this.triggerMask = (int)triggerMask;
            this.contains = contains;
        }

        public override void DebugDraw(IDrawer drawer, Camera camera)
        {
            var visualBounds = bounds.Translate((-camera.Position).ToPoint());
            drawer.FillRectangle(visualBounds, Color.Teal.ColorWithAlpha(0.5f));
        }

        public override void Update()
        {
            // The list is cleared first so the query results start from an empty list on every
            // Update.
            entitiesInRegionThisFrame.Clear();

            if (contains)
            {
                World!.FindEntitiesInArea(bounds, triggerMask, entitiesInRegionThisFrame);
            }
            else
            {
                World!.FindEntitiesIntersectingArea(bounds, triggerMask, entitiesInRegionThisFrame);
            }

            // Enters and stays are handled before exits. Example: frame 1 finds {A}, so A enters.
            // Frame 2 finds {A,B}, so A stays and B enters. Frame 3 finds {B}, so B stays and A
            // exits.
            foreach (var entity in entitiesInRegionThisFrame)
            {
                if (!entitiesInRegion.Contains(entity))
                {
                    entitiesInRegion.Add(entity);
                    OnEntityEnteredRegion(entity);
                }
                else
                {
                    OnEntityStayedInRegion(entity);
                }
            }

            // The loop runs backwards so that RemoveAt does not shift an entry that has not been
            // checked yet.
            for (int i = entitiesInRegion.Count - 1; i >= 0; i--)
            {
                if (!entitiesInRegionThisFrame.Contains(entitiesInRegion[i]))
                {
                    OnEntityExitedRegion(entitiesInRegion[i]);
                    entitiesInRegion.RemoveAt(i);
                }
            }
        }

        protected virtual void OnEntityEnteredRegion(Entity e)
        {
        }

        protected virtual void OnEntityExitedRegion(Entity e)
        {
        }

        protected virtual void OnEntityStayedInRegion(Entity e)
        {
        }
    }
}
