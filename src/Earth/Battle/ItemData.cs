/*
 * Holds one battle reward (item id, count, optional treasure box and unique-item data, owning user
 * code and reward kind) and turns it into an infoItem2 for display. Static factories build it from
 * progress entities or mission items, and each one sets the Type and copies box and unique data
 * from its source. The user code always defaults to the current user's code and is replaced only
 * by a non-empty code from the source.
 */
namespace Earth.Battle
{
	public sealed class ItemData
	{
		public enum Type
		{
			General = 0,
			Drop = 1,
			Leader = 2,
			Luck = 3,
			Mission = 4
		}

		/// <summary>
		/// An ItemData is meaningful when either this id or treasureBoxId is usable; IsValid
		/// accepts either one.
		/// </summary>
		public string id;

		public int num;

		public string treasureBoxId;

		public bool isUnique;

		public commUniqueItem uniqueItem;

		public string userCode;

		public Type type;

		public ItemData(string id, int num)
		{
			this.id = id;
			this.num = num;
			userCode = SingletonMonoBehaviour<dbUser>.instance.GetUserCode(null);
			isUnique = false;
			type = Type.General;
		}

		public ItemData(string id, int num, string userCode)
			: this(id, num)
		{
			// An empty or null userCode keeps the current user's code that the chained constructor
			// set.
			if (!string.IsNullOrEmpty(userCode))
			{
				this.userCode = userCode;
			}
		}

		public void SetUniqueItem(commUniqueItem uniqueItem)
		{
			// The flag is cleared first, so passing a non-unique item turns isUnique off but
			// leaves any earlier uniqueItem reference in place.
			isUnique = false;
			if (uniqueItem.isUnique)
			{
				isUnique = true;
				this.uniqueItem = uniqueItem;
			}
		}

		public bool IsInBox()
		{
			return TreasureRewards.IsBox(this);
		}

		public infoItem2 CreateInfoItem_New()
		{
			infoItem2 result = new infoItem2(id, num, treasureBoxId);
			// This falls back to the current user's code again if userCode was emptied after
			// construction.
			result.userCode = (string.IsNullOrEmpty(userCode) ? SingletonMonoBehaviour<dbUser>.instance.GetUserCode(null) : userCode);
			if (isUnique)
			{
				result.SetUnique(uniqueItem);
			}
			return result;
		}

		public bool IsValid()
		{
			bool hasItem = !string.IsNullOrEmpty(id) && num > 0 && id != GAMEDEFINE.NoneItemID;
			bool hasBox = !string.IsNullOrEmpty(treasureBoxId) && treasureBoxId != GAMEDEFINE.NoneTreasurObj;
			// Example: id equal to NoneItemID with a real treasureBoxId is still valid, because
			// hasBox is true.
			return hasItem || hasBox;
		}

		public static ItemData Drop(string id, int num, entityProgressDetails entity)
		{
			// This overload always uses the current user's code.
			ItemData itemData = new ItemData(id, num);
			itemData.type = Type.Drop;
			if (entity.isUnique)
			{
				itemData.SetUniqueItem(entity.uniqueItem);
			}
			return itemData;
		}

		public static ItemData FriendDrop(entityProgressDetails entity, int index)
		{
			// The four friend arrays are read at the same index, so index must be in range for
			// each of them.
			string id = entity.frienditemid1[index];
			int itemCount = entity.frienditemnum1[index];
			string userCode = entity.frienduserCode[index];
			ItemData itemData = Drop(id, itemCount, userCode);
			if (!string.IsNullOrEmpty(entity.treasureBoxId))
			{
				itemData.treasureBoxId = string.Copy(entity.treasureBoxId);
			}
			if (entity.isfrendUnique[index])
			{
				itemData.SetUniqueItem(entity.uniquefrendItem(index));
			}
			return itemData;
		}

		public static ItemData Drop(string id, int num, string userCode)
		{
			return new ItemData(id, num, userCode)
			{
				type = Type.Drop
			};
		}

		public static ItemData DropItem(entityProgressDetails entity)
		{
			// Unlike the Drop factories, this leaves type at General.
			ItemData itemData = new ItemData(entity.itemid1, entity.itemnum1);
			if (entity.isUnique)
			{
				itemData.SetUniqueItem(entity.uniqueItem);
			}
			return itemData;
		}

		public static ItemData Leader(commMissionItem item)
		{
			// Leader rewards copy no treasure box.
			ItemData itemData = new ItemData(item.itemId, item.itemCnt, item.userCode);
			itemData.type = Type.Leader;
			if (item.isUnique)
			{
				itemData.SetUniqueItem(item.uniqueItem);
			}
			return itemData;
		}

		public static ItemData Mission(commMissionItem item)
		{
			ItemData itemData = new ItemData(item.itemId, item.itemCnt, item.userCode);
			itemData.type = Type.Mission;
			if (!string.IsNullOrEmpty(item.treasureBox))
			{
				itemData.treasureBoxId = string.Copy(item.treasureBox);
			}
			if (item.isUnique)
			{
				itemData.SetUniqueItem(item.uniqueItem);
			}
			return itemData;
		}

		public static ItemData Luck(commMissionItem item)
		{
			ItemData itemData = new ItemData(item.itemId, item.itemCnt, item.userCode);
			itemData.type = Type.Luck;
			// With no box on the mission item, a Luck reward falls back to ITMG1500, which
			// GetRarity reports as bronze.
			itemData.treasureBoxId = (string.IsNullOrEmpty(item.treasureBox) ? "ITMG1500" : string.Copy(item.treasureBox));
			if (item.isUnique)
			{
				itemData.SetUniqueItem(item.uniqueItem);
			}
			return itemData;
		}

		public static ItemData Gold(int num)
		{
			// Gold is a fixed item id with type General and no box or unique data.
			ItemData itemData = new ItemData("ITMG0001", num);
			itemData.type = Type.General;
			return itemData;
		}
	}
}
