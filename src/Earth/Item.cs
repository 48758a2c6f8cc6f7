/*
 * Static helpers that resolve an item ID against several master tables and answer questions about
 * it. Weapons and protectors are first looked up by their own IDs in dbEquipmentWeapon and
 * dbEquipmentProtectors, the latter keyed by the ID plus the part that GetPart derives from it.
 * When found, their itemId replaces the given ID, and GetItemId performs this step for the entity
 * and message helpers before dbItem is queried. Add routes a grant to dbUser as a weapon, a
 * protector or a counted item, depending on which table knows the ID. The nested ID struct holds
 * fixed item IDs that the currency, quest, box and sack checks compare against.
 */
using UnityEngine;

namespace Earth
{
	/// <summary>
	/// Item用便利メソッドを含むクラス.
	/// </summary>
	public static class Item
	{

		/// <summary>
		/// Fixed IDs matched by exact string equality in IsQuest, IsBox, IsSack, IsSilverBox and
		/// IsCurrency.
		/// </summary>
		public struct ID
		{
			public const string None = "ITMG0000";
			public const string Gold = "ITMG0001";
			public const string GoldCoin = "ITMG0005";
			public const string Gem = "ITMG0002";
			public const string Medal = "ITMG0003";
			public const string RankPoint = "ITMG0004";
			public const string Stamina = "ITMG0006";
			public const string FriendPoint = "ITMG0007";
			public const string Kirakira = "ITMG0008";
			public const string TPoint = "ITMG0009";

			public const string QuestStory = "ITMG1000";
			public const string QuestSub1 = "ITMG1010";
			public const string QuestSub2 = "ITMG1020";
			public const string QuestSub3 = "ITMG1030";

			public const string BoxBronze = "ITMG1500";
			public const string BoxSilver = "ITMG1502";
			public const string BoxGold = "ITMG1503";
			public const string BoxPlatinum = "ITMG1501";

			public const string SackBronze = "ITMG1506";
			public const string SackSilver = "ITMG1507";
			public const string SackGold = "ITMG1508";
			public const string SackMoney = "ITMG1509";
		}

		public static void Add(string itemId, int num)
		{
			if (string.IsNullOrEmpty(itemId))
			{
				return;
			}

			// Only a zero count is filtered out; any other count goes on to the table lookups.
			if (num == 0)
			{
				return;
			}

			entityEquipmentWeapon weaponEntity = dbEquipmentWeapon.instance.Get(itemId);
			if (weaponEntity != null)
			{
				// Equipment is added as a single piece whatever num is; the count is only used for
				// ordinary items below.
				dbUser.instance.AddEquipmentWeapon(null, itemId, false);
				return;
			}

			// The protector table needs the part as well as the ID, so GetPart is called for both
			// the lookup and the add.
			entityEquipmentProtectors protectorEntity = dbEquipmentProtectors.instance.Get(itemId, dbEquipmentProtectors.instance.GetPart(itemId));
			if (protectorEntity != null)
			{
				dbUser.instance.AddEquipmentProtector(null, itemId, dbEquipmentProtectors.instance.GetPart(itemId), false);
				return;
			}

			dbUser.instance.AddItem(itemId, num, 0); // timeLimit = 期限付きアイテムは入ってこないので 
		}

		/// <summary>
		/// Maps an equipment ID to the item ID its master entry points to; any other ID, including
		/// null or empty, comes back unchanged.
		/// </summary>
		public static string GetItemId(string itemId)
		{
			if (!string.IsNullOrEmpty(itemId))
			{
				entityEquipmentWeapon weaponEntity = dbEquipmentWeapon.instance.Get(itemId);
				if (weaponEntity != null)
				{
					return weaponEntity.itemId;
				}

				entityEquipmentProtectors protectorEntity = dbEquipmentProtectors.instance.Get(itemId, dbEquipmentProtectors.instance.GetPart(itemId));
				if (protectorEntity != null)
				{
					return protectorEntity.itemId;
				}
			}
			return itemId;
		}

		/// <summary>
		/// Returns the item's own icon file name when it has one; otherwise only trigger-skill
		/// category items get an icon derived from skill data, and every other case, including a
		/// null item, yields an empty string.
		/// </summary>
		public static string GetItemIconName(entityItem item, bool dark = false)
		{
			if (item == null)
			{
			}
			else if (string.IsNullOrEmpty(item.iconFilename) == false)
			{
				return item.iconFilename;
			}
			else
			{
				// The trigger table is tried before the passive table, and dark is passed straight
				// through to uiUtil.GetSkillIconFilename.
				switch ((eITEMCATEGORY)item.category)
				{
					case eITEMCATEGORY.TRIGGERSKILL:
						{
							entityTriggerSkill triggerEntity = dbTriggerSkill.instance.Get(item.id);
							if (triggerEntity != null)
							{
								return uiUtil.GetSkillIconFilename(triggerEntity.skillCategory, dark);
							}

							entityPassiveSkill passiveEntity = dbPassiveSkill.instance.Get(item.id);
							if (passiveEntity != null)
							{
								// Passive skills whose content is StatusContent get the PASSIVE_UP icon;
								// all other passives get PASSIVE_DOWN.
								if (passiveEntity.content == (int)ePassiveContent.StatusContent)
								{
									return uiUtil.GetSkillIconFilename(eBATTLE_SKILL_CATEGORY.PASSIVE_UP, dark);
								}
								return uiUtil.GetSkillIconFilename(eBATTLE_SKILL_CATEGORY.PASSIVE_DOWN, dark);
							}
						}
						break;
				}
			}
			return string.Empty;
		}

		public static string GetItemIconName(string itemId)
		{
			entityItem item = GetEntity(itemId);
			// Uses the default dark = false.
			return GetItemIconName(item);
		}

		/**
		 * @param	itemID	アイテムのID
		 * @retval	string	アイテム名記載があるメッセージ名
		 */
		public static string GetNameMsgId(string itemId)
		{
			// Prefers the raw ID when a message exists under it, so an equipment piece can carry
			// its own name; otherwise the normalised item ID from GetItemId is used.
			return SingletonMonoBehaviour<msgMng>.instance.ExistsId(itemId) ? itemId : GetItemId(itemId);
		}

		/**
		 * @param	itemID	アイテムのID
		 * @retval	string	アイテム名記載があるメッセージ名
		 */
		public static string GetTextMsgId(string itemId)
		{
			itemId = GetItemId(itemId);
			// An ID that resolves to X gives X_TEXT; a null or empty ID gives msgMng.EmptyMsgId
			// instead of a bare suffix.
			return (string.IsNullOrEmpty(itemId)) ? msgMng.EmptyMsgId : itemId + "_TEXT";
		}

		/**
		 * @retval	string	アイテム名記載があるメッセージ名
		 */
		public static string GetInfoMsgId(string itemId)
		{
			itemId = GetItemId(itemId);
			return (string.IsNullOrEmpty(itemId)) ? msgMng.EmptyMsgId : itemId + "_INFO";
		}

		public static entityItem GetEntity(string itemId)
		{
			// Normalising first means an equipment ID returns the item entry its master points to.
			itemId = GetItemId(itemId);

			return string.IsNullOrEmpty(itemId) ? null : dbItem.instance.Get(itemId);
		}

		public static bool IsNew(string itemId)
		{
			entityItem item = GetEntity(itemId);

			// An ID with no item entry counts as new.
			return (item != null) ? dbUser.instance.IsNewItem(item.id) : true;
		}

		public static int GetRare(string itemId)
		{
			entityItem item = GetEntity(itemId);

			// Unknown IDs report rarity 0.
			return (item != null) ? item.rare : 0;
		}

		/// <summary>
		/// Uses the same lookup order as GetItemId, but on the raw ID; true when either equipment
		/// table knows it.
		/// </summary>
		public static bool IsEquipment(string itemId)
		{
			if (!string.IsNullOrEmpty(itemId))
			{
				entityEquipmentWeapon weaponEntity = dbEquipmentWeapon.instance.Get(itemId);
				if (weaponEntity != null)
				{
					return true;
				}

				entityEquipmentProtectors protectorsEntity = dbEquipmentProtectors.instance.Get(itemId, dbEquipmentProtectors.instance.GetPart(itemId));
				if (protectorsEntity != null)
				{
					return true;
				}
			}

			return false;
		}

		public static bool IsWeapon(string itemId)
		{
			if (!string.IsNullOrEmpty(itemId))
			{
				entityEquipmentWeapon weaponEntity = dbEquipmentWeapon.instance.Get(itemId);
				if (weaponEntity != null)
				{
					return true;
				}
			}
			return false;
		}

		public static bool IsProtector(string itemId)
		{
			if (!string.IsNullOrEmpty(itemId))
			{
				entityEquipmentProtectors protectorsEntity = dbEquipmentProtectors.instance.Get(itemId, dbEquipmentProtectors.instance.GetPart(itemId));
				if (protectorsEntity != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// An item counts as a skill only when a trigger or passive entry exists with skillOrb
		/// above 0; a trigger entry with skillOrb 0 still lets the passive table decide.
		/// </summary>
		public static bool IsSkill(string itemId)
		{
			if(string.IsNullOrEmpty(itemId)){return false;}

			entityTriggerSkill triggerEnt = dbTriggerSkill.instance.Get(itemId);

			if(triggerEnt != null)
			{
				if (triggerEnt.skillOrb > 0)
				{
					return true;
				}
			}

			entityPassiveSkill passiveEnt = dbPassiveSkill.instance.Get(itemId);

			if(passiveEnt != null)
			{
				if (passiveEnt.skillOrb > 0)
				{
					return true;
				}
			}

			return false;
		}

		public static bool IsClassSkill(entityItem entity)
		{
			if(entity == null){return false;}

			// Recognised solely by the icon file name being the literal "class".
			return (entity.iconFilename == "class");
		}
		
		public static bool IsClassSkill(string itemId)
		{
			if(string.IsNullOrEmpty(itemId)){return false;}

			// Queries dbItem with the raw ID, without the GetItemId step that GetEntity applies.
			return IsClassSkill(dbItem.instance.Get(itemId));
		}
		
		public static bool IsFood(string itemId)
		{
			if (string.IsNullOrEmpty(itemId))
				return false;

			return dbFoodMaster.instance.IsExists(itemId);
		}

		public static bool IsQuest(string itemId)
		{
			return (itemId == ID.QuestStory ||
				itemId == ID.QuestSub1 ||
				itemId == ID.QuestSub2 ||
				itemId == ID.QuestSub3);
		}

		/// <summary>
		/// The three sacks count as boxes too, so every ID accepted by IsSack is also accepted
		/// here; SackMoney matches neither.
		/// </summary>
		public static bool IsBox(string itemId)
		{
			switch (itemId)
			{
				case ID.BoxBronze:
				case ID.BoxSilver:
				case ID.BoxGold:
				case ID.BoxPlatinum:
				case ID.SackBronze:
				case ID.SackSilver:
				case ID.SackGold:
					return true;
				default:
					return false;
			}
		}

		public static bool IsSack(string itemId)
		{
			switch (itemId)
			{
				case ID.SackBronze:
				case ID.SackSilver:
				case ID.SackGold:
					return true;
				default:
					return false;
			}
		}

		public static bool IsSilverBox(string itemId)
		{
			return (itemId == ID.BoxSilver);
		}

		/// <summary>
		/// 単位の文言を返す
		/// </summary>
		/// <param name="unit">eITEMUNIT</param>
		public static string GetUnitMsgID(eITEMUNIT unit)
		{

			// Any unit besides the four listed, including NO, yields the empty message ID.
			switch (unit)
			{
				case eITEMUNIT.CASE:
					return "SYS_Tool_UNIT_0";
				case eITEMUNIT.COUNT:
					return "SYS_Tool_UNIT_1";
				case eITEMUNIT.SHEET:
					return "SYS_Tool_UNIT_2";
				case eITEMUNIT.TASTE:
					return "SYS_Tool_UNIT_3";
				default:
					return msgMng.EmptyMsgId;
			}
		}

		/// <summary>
		/// 単位の文言を返す
		/// </summary>
		/// <returns>アイテムの単位</returns>
		public static string GetUnitMsgID(string id)
		{
			return GetUnitMsgID( GetUnit( id ) );
		}

		public static eITEMUNIT GetUnit(string id)
		{
			var entityItem = dbItem.instance.Get( id );
			
			//親切データ
			if (entityItem != null && entityItem.category == (int)eITEMCATEGORY.KITUZUI ){
				return eITEMUNIT.SHEET;
			}
			
			// Looks up the raw ID; an unknown ID gives eITEMUNIT.NO, which GetUnitMsgID turns into
			// the empty message.
			return entityItem != null ? (eITEMUNIT)entityItem.unit : eITEMUNIT.NO;
		}

		public static bool IsCurrency(string itemId)
		{
			if (string.IsNullOrEmpty(itemId))
			{
				return false;
			}

			// Only Gold, Gem and FriendPoint count as currency; GoldCoin, Medal and the other
			// fixed IDs do not.
			if (itemId == ID.Gold)
			{
				return true;
			}

			if (itemId == ID.Gem)
			{
				return true;
			}

			if (itemId == ID.FriendPoint)
			{
				return true;
			}

			return false;
		}
	}
}
