/*
 * Byte-sized kinds of condition that a script node can test.
 */
namespace Shipwreck.Content
{
	public enum ScriptNodeConditionType : byte
	{
		HasItem,
		HasItems,
		EquippedItem,
		CheckMarker,
		VisitedNode,
		HasMoney,
		IsStormy,
		HasAllQuestItems
	}
}
