using System;

namespace Shipwreck.Items
{
    public abstract class ItemInfo
    {
        public string Achievement;
        public string GameSprite;

        public string HudSprite;

        public string Id;
    }

    public class MainQuestItemInfo : ItemInfo
    {
        public string Background;
    }

    public class SideQuestItemInfo : ItemInfo
    {

    }

    /// <summary>
    /// Type of the entity item used for this item.
    /// </summary>
    public class UserItemInfo : ItemInfo
    {
        public Type Class;
    }
}
