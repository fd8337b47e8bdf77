/*
 * Using a side-quest item presents it through the script layer with text loaded once from the item
 * Id plus "_use". One case differs: the "letter" sprite used in the boss_room of map
 * crystalmine_b3 while the entity boss_rock_man still exists shows other text and calls that
 * boss's DeathByPaper. Use returns false in every case.
 */
using Shipwreck.Content;
using Shipwreck.Items;
using Shipwreck.Layers;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Text;
using Shipwreck.Utility;

namespace Shipwreck.Entities.EntityItems
{
    class QuestItem : EntityItem<Player>
    {
        private readonly SideQuestItemInfo item;
        private readonly TextData itemText;

        public QuestItem(SideQuestItemInfo info)
        {
            item = info;
            itemText = TextDB.GetText(info.Id + "_use");
        }

        public override bool Use()
        {
            // Every condition must hold; the FindEntity check keeps the cast and call below from
            // running once the boss entity is gone.
            if (item.GameSprite == "letter" && GameStateManager.CurrentState.Map == "crystalmine_b3" && GameLayer.Instance.World.FindEntity("boss_rock_man") != null && GameLayer.Instance.Map.GetRoom(Player.Instance.Position.ToPoint()).Id == "boss_room")
            {
                ScriptLayer.Instance.PresentItem(item.Id, 1, TextDB.GetText("paper_beats_rock"));
                (GameLayer.Instance.World.FindEntity("boss_rock_man") as BossRockMan).DeathByPaper();
            }
            else
                ScriptLayer.Instance.PresentItem(item.Id, 1, itemText);
            return false;
        }
    }
}
