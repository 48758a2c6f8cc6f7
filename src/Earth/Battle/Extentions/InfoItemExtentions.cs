/*
 * Works out item ids for infoItem2 values: treasure boxes are resolved through their reward entry,
 * and other items read the id field directly.
 */
namespace Earth.Battle.Extentions
{
	public static class InfoItemExtentions
	{
		public static string GetItemId(this infoItem2 info)
		{
			if (TreasureRewards.IsBox(info))
			{
				entityIdVal rewardItemInfo = TreasureRewards.GetRewardItemInfo(info);
				// An empty string here means no id could be worked out for the box.
				if (rewardItemInfo == null)
				{
					return string.Empty;
				}
				// A box reports its reward's id, taken from info.id and passed through
				// Item.GetItemId, not from itemId.
				return Item.GetItemId(rewardItemInfo.id);
			}
			return info.GetInfoItemId();
		}

		public static string GetInfoItemId(this infoItem2 info)
		{
			return info.itemId;
		}

		public static bool IsEquipment(this infoItem2 info)
		{
			return info.mEquipment != null;
		}
	}
}
