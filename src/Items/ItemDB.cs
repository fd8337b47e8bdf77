/*
 * A fixed catalogue of items in three lists: main quest items, side quest items and user items.
 * The static constructor fills the lists once and exposes them through read-only wrappers. Every
 * lookup is a linear scan comparing Id with ==. The Is* methods return false for an unknown id,
 * while the Get* methods throw ArgumentException. GetItem, AwardAchievement and the texture
 * helpers check user items first, then side quest items, then main quest items, so an id present
 * in more than one list resolves to the first list that holds it.
 */
using Shipwreck.Entities;
using Shipwreck.Entities.EntityItems;
using Shipwreck.Graphics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Shipwreck.Items
{
    public static class ItemDB
    {
        /// <summary>
        /// Private backing lists that every lookup scans; the public ReadOnlyCollection properties
        /// are views over these same lists, so callers can read the catalogue but cannot add to it.
        /// </summary>
        static readonly List<MainQuestItemInfo> mainQuestItems;
        static readonly List<SideQuestItemInfo> sideQuestItems;
        static readonly List<UserItemInfo> userItems;

        public static ReadOnlyCollection<MainQuestItemInfo> MainQuestItems { get; private set; }
        public static ReadOnlyCollection<SideQuestItemInfo> SideQuestItems { get; private set; }

        public static ReadOnlyCollection<UserItemInfo> UserItems { get; private set; }

        static ItemDB()
        {
            // All main quest entries share one Background texture name; only MainQuestItemInfo
            // carries that field.
            mainQuestItems = new List<MainQuestItemInfo>
            {
                new MainQuestItemInfo
                {
                    Id = "quest_item_1",
                    GameSprite = "quest_item_1",
                    HudSprite = "quest_item_1_hud",
                    Background = "quest_item_background",
                    Achievement = "ACHIEVEMENT_QUEST_1"
                },
                new MainQuestItemInfo
                {
                    Id = "quest_item_2",
                    GameSprite = "quest_item_2",
                    HudSprite = "quest_item_2_hud",
                    Background = "quest_item_background",
                    Achievement = "ACHIEVEMENT_QUEST_2"
                },
                new MainQuestItemInfo
                {
                    Id = "quest_item_3",
                    GameSprite = "quest_item_3",
                    HudSprite = "quest_item_3_hud",
                    Background = "quest_item_background",
                    Achievement = "ACHIEVEMENT_QUEST_3"
                },
                new MainQuestItemInfo
                {
                    Id = "quest_item_4",
                    GameSprite = "quest_item_4",
                    HudSprite = "quest_item_4_hud",
                    Background = "quest_item_background",
                    Achievement = "ACHIEVEMENT_QUEST_4"
                }
            };

            // While this list stays empty, IsSideQuestItem returns false for every id and
            // GetSideQuestItem throws for every id.
            sideQuestItems = new List<SideQuestItemInfo> { };

            // Class stores the runtime type for each user item; sword and bow are closed over
            // Player. The apple and bread entries set no Achievement, so AwardAchievement grants
            // nothing for them.
            userItems = new List<UserItemInfo>
            {
                new UserItemInfo
                {
                    Id = "sword",
                    GameSprite = "sword",
                    HudSprite = "sword_hud",
                    Achievement = "ACHIEVEMENT_SWORD",
                    Class = typeof (Sword<Player>)
                },
                new UserItemInfo
                {
                    Id = "shield",
                    GameSprite = "shield",
                    HudSprite = "shield_hud",
                    Achievement = "ACHIEVEMENT_SHIELD",
                    Class = typeof (Shield)
                },
                new UserItemInfo
                {
                    Id = "bow",
                    GameSprite = "bow",
                    HudSprite = "bow_hud",
                    Achievement = "ACHIEVEMENT_BOW",
                    Class = typeof (Bow<Player>)
                },
                new UserItemInfo
                {
                    Id = "lantern",
                    GameSprite = "lantern",
                    HudSprite = "lantern_hud",
                    Achievement = "ACHIEVEMENT_LANTERN",
                    Class = typeof (Lantern)
                },
                new UserItemInfo
                {
                    Id = "pickaxe",
                    GameSprite = "pickaxe",
                    HudSprite = "pickaxe_hud",
                    Achievement = "ACHIEVEMENT_PICKAXE",
                    Class = typeof (Pickaxe)
                },
                new UserItemInfo
                {
                    Id = "apple",
                    GameSprite = "apple",
                    HudSprite = "apple_hud",
                    Class = typeof (Entities.EntityItems.Apple)
                },
                new UserItemInfo
                {
                    Id = "bread",
                    GameSprite = "bread",
                    HudSprite = "bread_hud",
                    Class = typeof (Entities.EntityItems.Bread)
                }
            };

            // The wrappers are created only after the lists are filled, so they are complete as
            // soon as the type is initialised.
            UserItems = new ReadOnlyCollection<UserItemInfo>(userItems);
            SideQuestItems = new ReadOnlyCollection<SideQuestItemInfo>(sideQuestItems);
            MainQuestItems = new ReadOnlyCollection<MainQuestItemInfo>(mainQuestItems);
        }

        /// <summary>
        /// Resolves the achievement name using the same list order as GetItem, then grants it only
        /// when it is non-empty. Unknown ids and entries without an achievement, such as "apple",
        /// fall through with null and do nothing instead of throwing.
        /// </summary>
        public static void AwardAchievement(string id)
        {
            string achievementId = null;

            if (IsUserItem(id))
            {
                achievementId = GetUserItem(id).Achievement;
            }
            else if (IsSideQuestItem(id))
            {
                achievementId = GetSideQuestItem(id).Achievement;
            }
            else if (IsMainQuestItem(id))
            {
                achievementId = GetMainQuestItem(id).Achievement;
            }

            if (!string.IsNullOrEmpty(achievementId))
            {
                // The achievement name is passed to Steam.GrantAchievement without any further
                // check.
                Steam.GrantAchievement(achievementId);
            }
        }

        /// <summary>
        /// For a catalogued id this returns the texture named by HudSprite, so "sword" loads
        /// "sword_hud". Any other string is used directly as the texture name. The guard scans the
        /// lists first so that GetItem, which would throw, is reached only for known ids.
        /// </summary>
        public static AtlasTexture GetHudTexture(string item)
        {
            if (IsUserItem(item) || IsSideQuestItem(item) || IsMainQuestItem(item))
            {
                return TextureDB.GetTexture(GetItem(item).HudSprite);
            }

            return TextureDB.GetTexture(item);
        }

        /// <summary>
        /// Works the same way as GetHudTexture but uses GameSprite, so "bow" loads "bow" and
        /// uncatalogued names pass straight through to TextureDB.
        /// </summary>
        public static AtlasTexture GetInGameTexture(string item)
        {
            if (IsUserItem(item) || IsSideQuestItem(item) || IsMainQuestItem(item))
            {
                return TextureDB.GetTexture(GetItem(item).GameSprite);
            }

            return TextureDB.GetTexture(item);
        }

        /// <summary>
        /// Checks user items, then side quest items, then main quest items, and returns the first
        /// match as its base type. An id found in no list raises ArgumentException with the id
        /// appended to the message.
        /// </summary>
        public static ItemInfo GetItem(string id)
        {
            if (IsUserItem(id))
            {
                return GetUserItem(id);
            }

            if (IsSideQuestItem(id))
            {
                return GetSideQuestItem(id);
            }

            if (IsMainQuestItem(id))
            {
                return GetMainQuestItem(id);
            }

            throw new ArgumentException("Invalid item! " + id);
        }

        /// <summary>
        /// Linear scan using ordinal, case-sensitive string equality. "Quest_Item_1" does not match
        /// "quest_item_1", and a null id matches only an entry whose Id is null.
        /// </summary>
        public static MainQuestItemInfo GetMainQuestItem(string id)
        {
            foreach (MainQuestItemInfo info in mainQuestItems)
            {
                if (info.Id == id)
                {
                    return info;
                }
            }

            throw new ArgumentException("Invalid main quest item! " + id);
        }

        public static SideQuestItemInfo GetSideQuestItem(string id)
        {
            foreach (SideQuestItemInfo info in sideQuestItems)
            {
                if (info.Id == id)
                {
                    return info;
                }
            }

            throw new ArgumentException("Invalid side quest item! " + id);
        }

        public static UserItemInfo GetUserItem(string id)
        {
            foreach (UserItemInfo info in userItems)
            {
                if (info.Id == id)
                {
                    return info;
                }
            }

            throw new ArgumentException("Invalid user item! " + id);
        }

        /// <summary>
        /// Boolean counterpart of GetMainQuestItem, with the same scan and matching, so callers can
        /// test an id before calling the throwing getter.
        /// </summary>
        public static bool IsMainQuestItem(string item)
        {
            foreach (MainQuestItemInfo info in mainQuestItems)
            {
                if (info.Id == item)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsSideQuestItem(string item)
        {
            foreach (SideQuestItemInfo info in sideQuestItems)
            {
                if (info.Id == item)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsUserItem(string item)
        {
            foreach (UserItemInfo info in userItems)
            {
                if (info.Id == item)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
