/*
 * Base for items that an owner entity holds and uses. The defaults do nothing: Use and HoldDown
 * return false, ForceStop and Release are empty, and GetAnimation maps a facing to an attack
 * animation name. GetPlayerItem turns item info into one instance per item Id, kept in a static
 * cache, and rebinds that instance's name and Owner on each call. Update draws the item one step
 * above its owner and hides it while the player is presenting an item.
 */
using System;
using System.Collections.Generic;
using Shipwreck.Items;

namespace Shipwreck.Entities.EntityItems
{
    public abstract class EntityItem<T> : Entity, IEntityItem, IAlwaysUpdate where T : Entity
    {
        public virtual bool CanChangeDirectionWhileUsing { get { return false; } }
        public virtual bool CanWalkWhileUsing { get { return false; } }
        public virtual bool IsInUse { get; protected set; }
        public virtual bool NeedsJustPressed { get { return true; } }
        /// <summary>
        /// Set by GetPlayerItem for player items; Update and SetDrawOrder read it every frame.
        /// </summary>
        public T Owner;

        public virtual void ForceStop()
        {
        }

        public virtual string GetAnimation(Direction direction)
        {
            switch (direction)
            {
                case Direction.Down:
                    return "attack-down";

                case Direction.Up:
                    return "attack-up";

                case Direction.Right:
                    return "attack-right";

                case Direction.Left:
                    return "attack-left";

                // Directions other than the four named ones get an empty name.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Two calls with the same Id return the same object, so any state on it, such as IsInUse
        /// or a cooldown, carries over between calls and owners.
        /// </summary>
        public static IEntityItem GetPlayerItem(ItemInfo itemInfo, Player owner)
        {
            var userInfo = itemInfo as UserItemInfo;
            var questInfo = itemInfo as SideQuestItemInfo;
            if (userInfo != null)
            {
                // A user item with no Class has no usable entity and yields null; it is not
                // cached.
                if (userInfo.Class == null)
                    return null;

                IEntityItem item;
                if (!itemCache.TryGetValue(itemInfo.Id, out item))
                {
                    // The instance is created by reflection from the info's Class, which needs a
                    // public parameterless constructor.
                    item = Activator.CreateInstance(userInfo.Class) as EntityItem<Player>;
                    itemCache[itemInfo.Id] = item;
                }

                (item as Entity).Name = itemInfo.Id;
                (item as EntityItem<Player>).Owner = owner;
                return item;
            }
            else if (questInfo != null)
            {
                IEntityItem item;
                if (!itemCache.TryGetValue(itemInfo.Id, out item))
                {
                    item = new QuestItem(questInfo);
                    itemCache[itemInfo.Id] = item;
                }

                (item as Entity).Name = itemInfo.Id;
                (item as EntityItem<Player>).Owner = owner;
                return item;
            }
            else
                throw new ArgumentException("Invalid item info!");
        }

        public virtual bool HoldDown()
        {
            return false;
        }

        public virtual void Release()
        {
        }

        public override void Update()
        {
            SetDrawOrder();

            base.Update();

            // The item stays hidden only while the player is presenting an item; items held by
            // other owners keep their visibility.
            if (Owner == Player.Instance)
                IsVisible = !Player.Instance.PresentingItem;
        }

        public virtual bool Use()
        {
            return false;
        }

        /// <summary>
        /// Static, so it is shared by every world and owner, keyed by item Id.
        /// </summary>
        static private readonly Dictionary<string, IEntityItem> itemCache = new Dictionary<string, IEntityItem>();

        protected virtual void SetDrawOrder()
        {
            // One step above the owner, so the item draws over the owner once the world sorts by
            // draw order.
            DrawOrder = Owner.DrawOrder + 1;
        }

        protected EntityItem()
        {
        }
    }
}
