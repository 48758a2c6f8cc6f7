/*
 * Holds one player's state: position, gem counts, progress flags, items indexed by category,
 * per-user-code tables of skill orb, weapon and protector slots, exploration timestamps and
 * reference books. The constructor builds every container at a fixed size, and the
 * Init...FromUserCode methods add an empty slot table for a user code not yet present;
 * ClearEquipment and ClearEquipmentData rebuild tables through them. Clone replaces the collection
 * fields of a memberwise copy with new containers and rebuilds the category index from the copied
 * items. Reference book methods pick a book by category or position index, and
 * UpdateAllReferenceBook walks the game databases to mark every eligible entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class entityUser
{
	/// <summary>
	/// Set to "own" by the constructor.
	/// </summary>
	public string id;

	public string userCode;

	public string inviteCode;

	public float tx;

	public float ty;

	public float tz;

	public int hasPaidGem;

	public int hasFreeGem;

	public int scenarioProgress;

	public int isBirthYearMonthRegistered;

	/// <summary>
	/// Keyed by category index 0 to 6, each starting at zero.
	/// </summary>
	public Dictionary<int, int> itemCategoryMax;

	/// <summary>
	/// Clone files each value under itemCategorys by its mItem.category, so that category must be
	/// one of the itemCategorys keys.
	/// </summary>
	public Dictionary<string, infoItem> items;

	/// <summary>
	/// Outer key is a user code. Each value is a list of slot dictionaries keyed by long: 6 slots
	/// for skill orbs, 1 for weapons and 6 for protectors, as created by the Init methods.
	/// </summary>
	public Dictionary<string, List<Dictionary<long, infoSkillOrb>>> skillOrbs;

	public Dictionary<string, List<Dictionary<long, infoEquipmentUnique>>> equipmentWeapons;

	public Dictionary<string, List<Dictionary<long, infoEquipmentUnique>>> equipmentProtectors;

	/// <summary>
	/// The constructor fills this with 28 default entries.
	/// </summary>
	public List<infoSort> infoSorts;

	public List<ReferenceBook> referenceBookItem;

	public List<ReferenceBook> referenceBookEquipment;

	public List<ReferenceBook> referenceBookSkillOrb;

	public ReferenceBook referenceBookMonster;

	/// <summary>
	/// Sized to GAMEDEFINE.BAGGAGE_ITEM_MAX, with every slot null after construction.
	/// </summary>
	public infoItem[] baggageItems;

	public infoItem baggageFood;

	/// <summary>
	/// Maps a user code to a time value written by UpdateExplorationHistory and compared against
	/// EarthUtil.ToUnixTime in IsExplorationHistory.
	/// </summary>
	public Dictionary<string, long> explorationHistorys;

	public Dictionary<int, int> itemCategoryCount;

	/// <summary>
	/// Keys 0 to 6, rebuilt from items in Clone, while itemCategoryCount is copied as is.
	/// </summary>
	public Dictionary<int, List<infoItem>> itemCategorys;

	public entityUser()
	{
		this.id = "own";
		this.tx = 0f;
		this.ty = 0f;
		this.tz = 0f;
		this.items = new Dictionary<string, infoItem>();
		this.itemCategoryMax = new Dictionary<int, int>();
		for (int i = 0; i < 7; i++)
		{
			this.itemCategoryMax.Add(i, 0);
		}
		this.userCode = string.Empty;
		this.inviteCode = string.Empty;
		this.hasPaidGem = 0;
		this.hasFreeGem = 0;
		this.scenarioProgress = 0;
		this.isBirthYearMonthRegistered = 0;
		this.skillOrbs = new Dictionary<string, List<Dictionary<long, infoSkillOrb>>>();
		// userCode was set just above, so it is not null and each Init call creates the slot table
		// for this user's own code.
		this.InitSkillOrbFromUserCode(this.userCode);
		this.equipmentWeapons = new Dictionary<string, List<Dictionary<long, infoEquipmentUnique>>>();
		this.InitEquipmentWeaponFromUserCode(this.userCode);
		this.equipmentProtectors = new Dictionary<string, List<Dictionary<long, infoEquipmentUnique>>>();
		this.InitEquipmentProtectorsFromUserCode(this.userCode);
		this.infoSorts = new List<infoSort>();
		for (int j = 0; j < 28; j++)
		{
			this.infoSorts.Add(new infoSort());
		}
		int baggageItemMax = GAMEDEFINE.BAGGAGE_ITEM_MAX;
		this.baggageItems = new infoItem[baggageItemMax];
		for (int k = 0; k < baggageItemMax; k++)
		{
			this.baggageItems[k] = null;
		}
		this.baggageFood = null;
		this.explorationHistorys = new Dictionary<string, long>();
		this.itemCategorys = new Dictionary<int, List<infoItem>>();
		this.itemCategoryCount = new Dictionary<int, int>();
		for (int l = 0; l < 7; l++)
		{
			this.itemCategorys[l] = new List<infoItem>();
			this.itemCategoryCount[l] = 0;
		}
		// Book counts match the indexes used below: 7 item books indexed by category, 6 equipment
		// books indexed by position and 6 skill orb books, where index 5 also takes passive
		// skills.
		this.referenceBookItem = new List<ReferenceBook>();
		for (int m = 0; m < 7; m++)
		{
			this.referenceBookItem.Add(new ReferenceBook());
		}
		this.referenceBookEquipment = new List<ReferenceBook>();
		for (int n = 0; n < 6; n++)
		{
			this.referenceBookEquipment.Add(new ReferenceBook());
		}
		this.referenceBookSkillOrb = new List<ReferenceBook>();
		for (int orbCategory = 0; orbCategory < 6; orbCategory++)
		{
			this.referenceBookSkillOrb.Add(new ReferenceBook());
		}
		this.referenceBookMonster = new ReferenceBook();
	}

	public entityUser Clone()
	{
		// The memberwise copy shares every reference field with this object until the assignments
		// below give those fields new containers.
		entityUser copy = (entityUser)base.MemberwiseClone();
		copy.itemCategoryMax = SystemUtil.CloneDictionary<int, int>(this.itemCategoryMax);
		Dictionary<string, infoItem> clonedItems = new Dictionary<string, infoItem>();
		using (Dictionary<string, infoItem>.Enumerator itemEnumerator = this.items.GetEnumerator())
		{
			while (itemEnumerator.MoveNext())
			{
				KeyValuePair<string, infoItem> itemPair = itemEnumerator.Current;
				// Each item is copied through infoItem.Clone, so the copy's items are separate
				// objects from this user's.
				clonedItems.Add(itemPair.Key, itemPair.Value.Clone());
			}
		}
		copy.items = clonedItems;
		Dictionary<string, List<Dictionary<long, infoSkillOrb>>> clonedSkillOrbs = new Dictionary<string, List<Dictionary<long, infoSkillOrb>>>();
		using (Dictionary<string, List<Dictionary<long, infoSkillOrb>>>.Enumerator skillOrbEnumerator = this.skillOrbs.GetEnumerator())
		{
			while (skillOrbEnumerator.MoveNext())
			{
				KeyValuePair<string, List<Dictionary<long, infoSkillOrb>>> skillOrbPair = skillOrbEnumerator.Current;
				List<Dictionary<long, infoSkillOrb>> skillOrbSlots = new List<Dictionary<long, infoSkillOrb>>();
				foreach (Dictionary<long, infoSkillOrb> skillOrbSlot in skillOrbPair.Value)
				{
					// The outer dictionary and each slot list are new; each slot dictionary is
					// copied through SystemUtil.CloneDictionary.
					Dictionary<long, infoSkillOrb> item = SystemUtil.CloneDictionary<long, infoSkillOrb>(skillOrbSlot);
					skillOrbSlots.Add(item);
				}
				clonedSkillOrbs.Add(skillOrbPair.Key, skillOrbSlots);
			}
		}
		copy.skillOrbs = clonedSkillOrbs;
		Dictionary<string, List<Dictionary<long, infoEquipmentUnique>>> clonedWeapons = new Dictionary<string, List<Dictionary<long, infoEquipmentUnique>>>();
		using (Dictionary<string, List<Dictionary<long, infoEquipmentUnique>>>.Enumerator weaponEnumerator = this.equipmentWeapons.GetEnumerator())
		{
			while (weaponEnumerator.MoveNext())
			{
				KeyValuePair<string, List<Dictionary<long, infoEquipmentUnique>>> weaponPair = weaponEnumerator.Current;
				List<Dictionary<long, infoEquipmentUnique>> weaponSlots = new List<Dictionary<long, infoEquipmentUnique>>();
				foreach (Dictionary<long, infoEquipmentUnique> weaponSlot in weaponPair.Value)
				{
					Dictionary<long, infoEquipmentUnique> item2 = SystemUtil.CloneDictionary<long, infoEquipmentUnique>(weaponSlot);
					weaponSlots.Add(item2);
				}
				clonedWeapons.Add(weaponPair.Key, weaponSlots);
			}
		}
		copy.equipmentWeapons = clonedWeapons;
		Dictionary<string, List<Dictionary<long, infoEquipmentUnique>>> clonedProtectors = new Dictionary<string, List<Dictionary<long, infoEquipmentUnique>>>();
		using (Dictionary<string, List<Dictionary<long, infoEquipmentUnique>>>.Enumerator protectorEnumerator = this.equipmentProtectors.GetEnumerator())
		{
			while (protectorEnumerator.MoveNext())
			{
				KeyValuePair<string, List<Dictionary<long, infoEquipmentUnique>>> protectorPair = protectorEnumerator.Current;
				List<Dictionary<long, infoEquipmentUnique>> protectorSlots = new List<Dictionary<long, infoEquipmentUnique>>();
				foreach (Dictionary<long, infoEquipmentUnique> protectorSlot in protectorPair.Value)
				{
					Dictionary<long, infoEquipmentUnique> item3 = SystemUtil.CloneDictionary<long, infoEquipmentUnique>(protectorSlot);
					protectorSlots.Add(item3);
				}
				clonedProtectors.Add(protectorPair.Key, protectorSlots);
			}
		}
		copy.equipmentProtectors = clonedProtectors;
		copy.infoSorts = SystemUtil.CloneList<infoSort>(this.infoSorts);
		copy.referenceBookItem = SystemUtil.CloneList<ReferenceBook>(this.referenceBookItem);
		copy.referenceBookEquipment = SystemUtil.CloneList<ReferenceBook>(this.referenceBookEquipment);
		copy.referenceBookSkillOrb = SystemUtil.CloneList<ReferenceBook>(this.referenceBookSkillOrb);
		// The monster book is rebuilt by replaying Add for each entry's no, id and state.
		copy.referenceBookMonster = new ReferenceBook();
		foreach (ReferenceBook.Item bookItem in this.referenceBookMonster.Get())
		{
			copy.referenceBookMonster.Add(bookItem.no, bookItem.id, bookItem.state);
		}
		copy.baggageItems = SystemUtil.CloneList<infoItem>(this.baggageItems);
		copy.explorationHistorys = SystemUtil.CloneDictionary<string, long>(this.explorationHistorys);
		copy.itemCategoryCount = SystemUtil.CloneDictionary<int, int>(this.itemCategoryCount);
		// Starts with an empty list for every category key present in this object.
		Dictionary<int, List<infoItem>> clonedCategorys = new Dictionary<int, List<infoItem>>();
		foreach (KeyValuePair<int, List<infoItem>> categoryPair in this.itemCategorys)
		{
			clonedCategorys.Add(categoryPair.Key, new List<infoItem>());
		}
		// Filling from copy.items makes the category lists point at the copied infoItem objects
		// rather than this user's. For example, a copied item with category 3 goes into
		// clonedCategorys[3]; a category missing from the keys throws KeyNotFoundException.
		foreach (KeyValuePair<string, infoItem> clonedItemPair in copy.items)
		{
			clonedCategorys[clonedItemPair.Value.mItem.category].Add(clonedItemPair.Value);
		}
		copy.itemCategorys = clonedCategorys;
		return copy;
	}

	/// <summary>
	/// Drops the tables of every user code and leaves one fresh empty table per kind for the
	/// current userCode.
	/// </summary>
	public void ClearEquipment()
	{
		this.skillOrbs = new Dictionary<string, List<Dictionary<long, infoSkillOrb>>>();
		this.InitSkillOrbFromUserCode(this.userCode);
		this.equipmentWeapons = new Dictionary<string, List<Dictionary<long, infoEquipmentUnique>>>();
		this.InitEquipmentWeaponFromUserCode(this.userCode);
		this.equipmentProtectors = new Dictionary<string, List<Dictionary<long, infoEquipmentUnique>>>();
		this.InitEquipmentProtectorsFromUserCode(this.userCode);
	}

	/// <summary>
	/// Resets only the tables of targetUserCode. A code that has no table of a kind stays without
	/// one, and other codes are left untouched.
	/// </summary>
	public void ClearEquipmentData(string targetUserCode)
	{
		if (this.skillOrbs.ContainsKey(targetUserCode))
		{
			this.skillOrbs.Remove(targetUserCode);
			this.InitSkillOrbFromUserCode(targetUserCode);
		}
		if (this.equipmentWeapons.ContainsKey(targetUserCode))
		{
			this.equipmentWeapons.Remove(targetUserCode);
			this.InitEquipmentWeaponFromUserCode(targetUserCode);
		}
		if (this.equipmentProtectors.ContainsKey(targetUserCode))
		{
			this.equipmentProtectors.Remove(targetUserCode);
			this.InitEquipmentProtectorsFromUserCode(targetUserCode);
		}
	}

	/// <summary>
	/// Does nothing for a null code or one already present, so existing slot contents are never
	/// overwritten. A new weapon table gets 1 empty slot.
	/// </summary>
	public void InitEquipmentWeaponFromUserCode(string userCode)
	{
		Dictionary<string, List<Dictionary<long, infoEquipmentUnique>>> dictionary = this.equipmentWeapons;
		if (userCode != null && !dictionary.ContainsKey(userCode))
		{
			dictionary.Add(userCode, new List<Dictionary<long, infoEquipmentUnique>>());
			for (int i = 0; i < 1; i++)
			{
				dictionary[userCode].Add(new Dictionary<long, infoEquipmentUnique>());
			}
		}
	}

	/// <summary>
	/// Same rule as the weapon version, with 6 empty slots.
	/// </summary>
	public void InitEquipmentProtectorsFromUserCode(string userCode)
	{
		Dictionary<string, List<Dictionary<long, infoEquipmentUnique>>> dictionary = this.equipmentProtectors;
		if (userCode != null && !dictionary.ContainsKey(userCode))
		{
			dictionary.Add(userCode, new List<Dictionary<long, infoEquipmentUnique>>());
			for (int i = 0; i < 6; i++)
			{
				dictionary[userCode].Add(new Dictionary<long, infoEquipmentUnique>());
			}
		}
	}

	/// <summary>
	/// Same rule, with 6 empty skill orb slots.
	/// </summary>
	public void InitSkillOrbFromUserCode(string userCode)
	{
		Dictionary<string, List<Dictionary<long, infoSkillOrb>>> dictionary = this.skillOrbs;
		if (userCode != null && !dictionary.ContainsKey(userCode))
		{
			dictionary.Add(userCode, new List<Dictionary<long, infoSkillOrb>>());
			for (int i = 0; i < 6; i++)
			{
				dictionary[userCode].Add(new Dictionary<long, infoSkillOrb>());
			}
		}
	}

	/// <summary>
	/// Overwrites any earlier time for the same code.
	/// </summary>
	public void UpdateExplorationHistory(string toUserCode, long explorationDt)
	{
		this.explorationHistorys[toUserCode] = explorationDt;
	}

	/// <summary>
	/// Returns true only when a time is stored for the code and it is strictly later than the
	/// threshold T = ToUnixTime(now minus 24 hours). A stored T + 1 gives true, while a stored T or
	/// an unknown code gives false.
	/// </summary>
	public bool IsExplorationHistory(string toUserCode)
	{
		long lastExplorationDt;
		if (this.explorationHistorys.TryGetValue(toUserCode, out lastExplorationDt))
		{
			DateTime dateTime = EarthUtil.NowDateTime() - TimeSpan.FromHours(24.0);
			if (EarthUtil.ToUnixTime(dateTime) < lastExplorationDt)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A null item is ignored. item.category indexes the 7 item books, so a value outside 0 to 6
	/// throws ArgumentOutOfRangeException.
	/// </summary>
	public void AddReferenceBookItem(entityItem item, ReferenceBook.eSTATE state)
	{
		if (item == null)
		{
			return;
		}
		this.referenceBookItem[item.category].AddItem(item.id, state);
	}

	public void AddReferenceBookEquipment(entityEquipment equipment, ReferenceBook.eSTATE state)
	{
		if (equipment == null)
		{
			return;
		}
		// equipment.position picks one of the 6 equipment books.
		this.referenceBookEquipment[(int)equipment.position].AddItem(equipment.id, state);
	}

	public void AddReferenceBookEquipment(string equipment, ReferenceBook.eSTATE state)
	{
		// If dbEquipment returns null for the id, the overload above ignores it.
		this.AddReferenceBookEquipment(SingletonMonoBehaviour<dbEquipment>.instance.Get(equipment), state);
	}

	/// <summary>
	/// Only skills with skillOrb greater than zero are recorded, each in the book chosen by its
	/// skillCategory.
	/// </summary>
	public void AddReferenceBookSkillOrbA(entityTriggerSkill skillOrb, ReferenceBook.eSTATE state)
	{
		if (skillOrb != null && skillOrb.skillOrb > 0)
		{
			this.referenceBookSkillOrb[(int)skillOrb.skillCategory].AddItem(skillOrb.id, state);
		}
	}

	public void AddReferenceBookSkillOrbP(entityPassiveSkill skillOrb, ReferenceBook.eSTATE state)
	{
		if (skillOrb != null && skillOrb.skillOrb > 0)
		{
			// Every passive skill orb is recorded in book 5, which it shares with any trigger
			// skill whose skillCategory is 5.
			this.referenceBookSkillOrb[5].AddItem(skillOrb.id, state);
		}
	}

	public void AddReferenceBookMonster(string monsterId, ReferenceBook.eSTATE state)
	{
		this.referenceBookMonster.AddMonster(monsterId, state);
	}

	/// <summary>
	/// Marks entries with the given state across all books. Items are marked only in the four
	/// categories listed, while equipment and skills are marked only when dbItem also holds an
	/// entry with the same id. Every monster in dbMonster is marked.
	/// </summary>
	public void UpdateAllReferenceBook(ReferenceBook.eSTATE state)
	{
		foreach (entityItem item in SingletonMonoBehaviour<dbItem>.instance.Get().Values)
		{
			switch ((eITEMCATEGORY)item.category)
			{
			case eITEMCATEGORY.FOOD:
			case eITEMCATEGORY.MATERIAL:
			case eITEMCATEGORY.QUEST_BOOK:
			case eITEMCATEGORY.GIFT:
				this.AddReferenceBookItem(item, state);
				break;
			}
		}
		foreach (entityEquipment equipment in SingletonMonoBehaviour<dbEquipment>.instance.dict.Values)
		{
			if (SingletonMonoBehaviour<dbItem>.instance.Is(equipment.id))
			{
				this.AddReferenceBookEquipment(equipment, state);
			}
		}
		foreach (entityTriggerSkill triggerSkill in SingletonMonoBehaviour<dbTriggerSkill>.instance.dict.Values)
		{
			if (SingletonMonoBehaviour<dbItem>.instance.Is(triggerSkill.id))
			{
				this.AddReferenceBookSkillOrbA(triggerSkill, state);
			}
		}
		foreach (entityPassiveSkill passiveSkill in SingletonMonoBehaviour<dbPassiveSkill>.instance.dict.Values)
		{
			if (SingletonMonoBehaviour<dbItem>.instance.Is(passiveSkill.id))
			{
				this.AddReferenceBookSkillOrbP(passiveSkill, state);
			}
		}
		foreach (entityMonster monster in SingletonMonoBehaviour<dbMonster>.instance.dict.Values)
		{
			this.AddReferenceBookMonster(monster.id, state);
		}
	}
}
