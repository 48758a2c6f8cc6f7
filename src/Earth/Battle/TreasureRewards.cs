
/*
 * Classifies treasure boxes by the param field of an infoItem2 (or treasureBoxId of an ItemData):
 * whether it is a box, which rarity name it has, and the box id with a default. The rarity names
 * it returns are the same keys that TreasureCountInfoBuilder uses.
 */
namespace Earth.Battle
{
	public static class TreasureRewards
	{
		public static string GetRarity(infoItem2 info, bool withSack = false)
		{
			switch (info.param)
			{
			case "ITMG1500":
				return "bronze";
			case "ITMG1502":
				return "silver";
			case "ITMG1503":
				return "gold";
			case "ITMG1501":
				return "platinum";
			default:
				// Sack ids are recognised only when withSack is true; otherwise they and every
				// unknown param give an empty string.
				if (withSack)
				{
					switch (info.param)
					{
					case "ITMG1506":
						return "bronze";
					case "ITMG1507":
						return "silver";
					case "ITMG1508":
						return "gold";
					}
				}
				return string.Empty;
			}
		}

		public static bool ContainsRarity(infoItem2 info, bool withSack = false, params string[] rarityNames)
		{
			string rarity = GetRarity(info, withSack);
			// An item with no rarity never matches, even if rarityNames is empty.
			if (string.IsNullOrEmpty(rarity))
			{
				return false;
			}
			for (int i = 0; i < rarityNames.Length; i++)
			{
				if (rarity == rarityNames[i])
				{
					return true;
				}
			}
			return false;
		}

		public static string GetBoxId(infoItem2 info)
		{
			// An empty or null param falls back to ITMG1500, the same id GetRarity reports as
			// bronze.
			if (string.IsNullOrEmpty(info.param))
			{
				return "ITMG1500";
			}
			return info.param;
		}

		public static bool IsBox(infoItem2 info)
		{
			return Item.IsBox(info.param);
		}

		/// <summary>
		/// For ItemData the box is read from treasureBoxId instead of param.
		/// </summary>
		public static bool IsBox(ItemData itemData)
		{
			return Item.IsBox(itemData.treasureBoxId);
		}

		public static entityIdVal GetRewardItemInfo(infoItem2 info)
		{
			if (info == null)
			{
				return null;
			}
			// The pair holds the item's own id and num; a null info gives null, which
			// InfoItemExtentions.GetItemId turns into an empty string.
			return new entityIdVal(info.id, info.num);
		}
	}
}
