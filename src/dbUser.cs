/*
 * Keeps the player's inventory in memory as a Unity singleton: stacked items with per-item and
 * per-category caps, unique weapons and protectors, and skill orbs. Each unique table is keyed by
 * a user code, so other players' equipment can sit beside the current user's. Most methods first
 * call GetUserCode, which picks an explicit code, then a temporary override, then the current
 * user's own code. They then reach the per-code dictionaries through private helpers that create
 * the tables when first needed. AddItem clamps item deltas, keeps category counts and pushes new
 * totals to the top-bar UI, while the listing methods filter by rarity or rank and sort with
 * chained comparators.
 */
using Earth;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class dbUser : SingletonMonoBehaviour<dbUser>
{
	/// <summary>
	/// A plain on/off switch that starts off; dbUser holds one instance as rankupReserved, and the
	/// class only stores and reports the flag.
	/// </summary>
	public class RankupReserved
	{
		private bool enable;

		public RankupReserved()
		{
		}

		public void Enable()
		{
			this.enable = true;
		}

		public void Disable()
		{
			this.enable = false;
		}

		public bool IsEnable()
		{
			return this.enable;
		}
	}

	/// <summary>
	/// Comparator signature passed to GetSkillOrbs and iSortSkillOrb; when the sort asks for
	/// priority, its result is the first key and the built-in keys only break its ties.
	/// </summary>
	public delegate int CallbackSortSkillOrb(infoSkillOrb a, infoSkillOrb b);

	/// <summary>
	/// Every entityUser known to this store, keyed by entity.id; Awake puts the initial user here
	/// and ClearOthersData walks all of them.
	/// </summary>
	private Dictionary<string, entityUser> m_cache = new Dictionary<string, entityUser>();

	private Coroutine m_coroutineSync;

	/// <summary>
	/// The entity nearly every method works on; data for other user codes is kept inside this one
	/// entity, in dictionaries keyed by code.
	/// </summary>
	private entityUser m_currentUser;

	/// <summary>
	/// Snapshot taken by UserBackup; UserRevert consumes it once and sets it back to null.
	/// </summary>
	private entityUser m_cloneUser;

	/// <summary>
	/// Counter behind CreateUniqueId; it starts at 0, so the first id handed out is 1, and this
	/// class never saves it.
	/// </summary>
	private int uniqueId;

	public UserFlags userFlags = null;

	public UserWorks userWorks = null;

	public int tutorialPhase;

	public List<string> tutorialStatus;

	public dbUser.RankupReserved rankupReserved = new dbUser.RankupReserved();

	/// <summary>
	/// When non-empty, GetUserCode returns this instead of the current user's code for calls that
	/// pass no code.
	/// </summary>
	private string m_temporaryUserCode;

	/// <summary>
	/// Takes a snapshot via Clone for a later UserRevert; calling it twice keeps only the second
	/// snapshot.
	/// </summary>
	public void UserBackup()
	{
		this.m_cloneUser = this.m_currentUser.Clone();
	}

	public void UserRevert()
	{
		// Without a prior UserBackup, or after a revert has already used the snapshot, there is
		// nothing to restore.
		if (this.m_cloneUser == null)
		{
			return;
		}
		this.m_currentUser = this.m_cloneUser;
		// The top status bar still shows counts from the replaced user, so the three counters are
		// reset from the restored data, passing false as the last argument where OnChangeItemCount
		// passes true.
		euiTopStatus scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
		if (scene != null)
		{
			scene.ChangeCount(euiScatterEffect.eTYPE.GOLD, SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0001"), false);
			scene.ChangeCount(euiScatterEffect.eTYPE.GEM, SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0002"), false);
			scene.ChangeCount(euiScatterEffect.eTYPE.RANK, SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0004"), false);
		}
		// Clearing the snapshot makes the revert one-shot; a second UserRevert stops at the null
		// check.
		this.m_cloneUser = null;
	}

	public void ClearEquipment()
	{
		this.m_currentUser.ClearEquipment();
	}

	public void ClearUserEquipment(string userCode)
	{
		// A null or empty code resolves to the temporary code or the current user's code before
		// the clear.
		userCode = this.GetUserCode(userCode);
		this.m_currentUser.ClearEquipmentData(userCode);
	}

	/// <summary>
	/// Empties every item in category indices 0 to 6 by driving each held amount to zero through
	/// EmptyItem; ids listed in excludeItemIdArr keep their amounts. Each id is matched by exact
	/// string compare against the whole exclusion array.
	/// </summary>
	public void ClearItem(string[] excludeItemIdArr = null)
	{
		if (excludeItemIdArr == null)
		{
			for (int i = 0; i < 7; i++)
			{
				// GetItems builds a new list on each call, so EmptyItem removing entries from the
				// user's category list does not disturb this loop. Every index 0 to 6 needs an
				// itemCategorys entry, because a null result would throw at Count.
				List<infoItem> items = this.GetItems((eITEMCATEGORY)i, null);
				int count = items.Count;
				for (int j = 0; j < count; j++)
				{
					this.EmptyItem(items[j].mItem.id);
				}
			}
		}
		else
		{
			int excludeCount = excludeItemIdArr.Length;
			for (int k = 0; k < 7; k++)
			{
				List<infoItem> categoryItems = this.GetItems((eITEMCATEGORY)k, null);
				int categoryItemCount = categoryItems.Count;
				for (int l = 0; l < categoryItemCount; l++)
				{
					bool notExcluded = true;
					for (int m = 0; m < excludeCount; m++)
					{
						if (excludeItemIdArr[m] == categoryItems[l].mItem.id)
						{
							notExcluded = false;
							break;
						}
					}
					if (notExcluded)
					{
						this.EmptyItem(categoryItems[l].mItem.id);
					}
				}
			}
		}
	}

	/// <summary>
	/// The short AddSkillOrb, AddEquipmentWeapon and AddEquipmentProtector overloads use ids from
	/// this counter for things created locally.
	/// </summary>
	public int CreateUniqueId()
	{
		this.uniqueId++;
		return this.uniqueId;
	}

	private void Clear()
	{
		this.m_cache.Clear();
	}

	/// <summary>
	/// Resolution order: a non-empty argument wins, then a non-empty temporary code, then the
	/// current user's own code. Example: with a temporary code set, GetUserCode(null) returns it,
	/// while GetUserCode("X") still returns "X".
	/// </summary>
	public string GetUserCode(string userCode = null)
	{
		if (string.IsNullOrEmpty(userCode))
		{
			if (string.IsNullOrEmpty(this.m_temporaryUserCode))
			{
				return this.m_currentUser.userCode;
			}
			return this.m_temporaryUserCode;
		}
		else
		{
			return userCode;
		}
	}

	/// <summary>
	/// Null or empty codes are ignored, so this method can never clear the stored code.
	/// </summary>
	public void SetUserCode(string userCode)
	{
		if (!string.IsNullOrEmpty(userCode))
		{
			this.m_currentUser.userCode = userCode;
		}
	}

	public string GetInviteCode()
	{
		return this.m_currentUser.inviteCode;
	}

	/// <summary>
	/// Like SetUserCode, an empty value leaves the stored invite code unchanged.
	/// </summary>
	public void SetInviteCode(string inviteCode)
	{
		if (!string.IsNullOrEmpty(inviteCode))
		{
			this.m_currentUser.inviteCode = inviteCode;
		}
	}

	/// <summary>
	/// Passing null or empty turns the override off, because GetUserCode only uses a non-empty
	/// value.
	/// </summary>
	public void SetTemporaryUserCode(string userCode)
	{
		this.m_temporaryUserCode = userCode;
	}

	public void ClearTemporaryUserCode()
	{
		this.SetTemporaryUserCode(null);
	}

	/// <summary>
	/// Resets the cache and creates fresh flag, work and tutorial holders, plus an empty entityUser
	/// that becomes the current user. GetUserCode and the table helpers dereference m_currentUser,
	/// so they depend on this having run.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.Clear();
		this.userFlags = new UserFlags();
		this.userWorks = new UserWorks();
		this.tutorialStatus = new List<string>();
		entityUser newUser = new entityUser();
		// The new user is registered through the singleton accessor rather than through this, and
		// is then made the current user.
		SingletonMonoBehaviour<dbUser>.instance.Add(newUser);
		this.m_currentUser = newUser;
	}

	/// <summary>
	/// True while no sync coroutine reference is held; Valid drops the reference, which makes this
	/// true again.
	/// </summary>
	public bool IsValid()
	{
		return this.m_coroutineSync == null;
	}

	public void Valid()
	{
		this.m_coroutineSync = null;
	}

	private entityUser Get(string id)
	{
		if (this.m_cache.ContainsKey(id))
		{
			return this.m_cache[id];
		}
		return null;
	}

	public entityUser GetUser()
	{
		return this.m_currentUser;
	}

	/// <summary>
	/// Inserting with the indexer replaces any entity already cached under the same id instead of
	/// throwing.
	/// </summary>
	public void Add(entityUser entity)
	{
		this.m_cache[entity.id] = entity;
	}

	/// <summary>
	/// Copies n, w and h into the user's tx, ty and tz; does nothing when there is no current user.
	/// </summary>
	public void SetPos(float n, float w, float h)
	{
		entityUser user = this.GetUser();
		if (user != null)
		{
			user.tx = n;
			user.ty = w;
			user.tz = h;
		}
	}

	/// <summary>
	/// itemCategoryMax is indexed by the enum's integer value, so category must be a valid index
	/// into that array.
	/// </summary>
	public void SetItemCategoryMax(eITEMCATEGORY category, int num)
	{
		entityUser user = this.GetUser();
		if (user != null)
		{
			user.itemCategoryMax[(int)category] = num;
		}
	}

	public int GetItemCategoryMax(eITEMCATEGORY category)
	{
		entityUser user = this.GetUser();
		if (user != null)
		{
			return user.itemCategoryMax[(int)category];
		}
		return 0;
	}

	/// <summary>
	/// Only STANDARD_WEAPON and SKILL_ORB can grow. Each call adds the master variable's value, and
	/// a missing variable reads as 0, which leaves the cap unchanged. Example: a cap of 100 and a
	/// step of 10 gives 110.
	/// </summary>
	public void ExpandItemCategoryMax(eITEMCATEGORY category)
	{
		entityUser user = this.GetUser();
		if (user != null)
		{
			switch (category)
			{
			case eITEMCATEGORY.STANDARD_WEAPON:
				user.itemCategoryMax[(int)category] += SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("ITEM_CATEGORY_EXPAND_EQUIP_NUM", 0);
				break;
			case eITEMCATEGORY.SKILL_ORB:
				user.itemCategoryMax[(int)category] += SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("ITEM_CATEGORY_EXPAND_SKILLORB_NUM", 0);
				break;
			}
		}
	}

	/// <summary>
	/// Counts owned unique entries for the active user code straight from the raw dictionaries. For
	/// STANDARD_WEAPON that is the weapon table plus five protector parts, without waist; for
	/// SKILL_ORB it is the four trigger orb tables plus passive. Nothing is filtered here, so
	/// entries that GetEquipmentWeapons and GetSkillOrbs skip still count. Other categories give 0.
	/// </summary>
	public int GetItemCategoryCnt(eITEMCATEGORY category)
	{
		entityUser user = this.GetUser();
		if (user != null)
		{
			switch (category)
			{
			case eITEMCATEGORY.STANDARD_WEAPON:
				return this.GetUserEquipWeapons(null, eEQUIPMENT_PART.EQUIPMENT_WEAPON).Count + this.GetUserEquipProtectors(null, eEQUIPMENT_PART.EQUIPMENT_PROTECTOR_HEAD).Count + this.GetUserEquipProtectors(null, eEQUIPMENT_PART.EQUIPMENT_PROTECTOR_UPPER).Count + this.GetUserEquipProtectors(null, eEQUIPMENT_PART.EQUIPMENT_PROTECTOR_LOWER).Count + this.GetUserEquipProtectors(null, eEQUIPMENT_PART.EQUIPMENT_PROTECTOR_ARM).Count + this.GetUserEquipProtectors(null, eEQUIPMENT_PART.EQUIPMENT_PROTECTOR_LEG).Count;
			case eITEMCATEGORY.SKILL_ORB:
				return this.GetUserSkillOrbs(null, eSKILL_CATEGORY.TRIGGER_HEAD).Count + this.GetUserSkillOrbs(null, eSKILL_CATEGORY.TRIGGER_UPPER).Count + this.GetUserSkillOrbs(null, eSKILL_CATEGORY.TRIGGER_LOWER).Count + this.GetUserSkillOrbs(null, eSKILL_CATEGORY.TRIGGER_ARM).Count + this.GetUserSkillOrbs(null, eSKILL_CATEGORY.PASSIVE).Count;
			}
		}
		return 0;
	}

	/// <summary>
	/// Waist always reads as not held. The weapon part checks the weapon table, and every other
	/// part checks the protector table of that part for the active user code.
	/// </summary>
	public bool IsHaveItem(eEQUIPMENT_PART category)
	{
		if (category == eEQUIPMENT_PART.EQUIPMENT_PROTECTOR_WAIST)
		{
			return false;
		}
		entityUser user = this.GetUser();
		if (user != null)
		{
			if (category == eEQUIPMENT_PART.EQUIPMENT_WEAPON)
			{
				if (this.GetUserEquipWeapons(null, category).Count > 0)
				{
					return true;
				}
			}
			else if (this.GetUserEquipProtectors(null, category).Count > 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// NONE and MAX return false before any table is touched.
	/// </summary>
	public bool IsHaveItem(eSKILL_CATEGORY category)
	{
		if (category == eSKILL_CATEGORY.NONE || category == eSKILL_CATEGORY.MAX)
		{
			return false;
		}
		entityUser user = this.GetUser();
		return user != null && this.GetUserSkillOrbs(null, category).Count > 0;
	}

	/// <summary>
	/// Reads itemCategoryCount, which AddItem only changes for items with a positive max, so a
	/// category of uncapped items reads as not held. UNIQUE and ITEM always give false.
	/// </summary>
	public bool IsHaveItem(eITEMCATEGORY category)
	{
		if (category == eITEMCATEGORY.UNIQUE || category == eITEMCATEGORY.ITEM)
		{
			return false;
		}
		entityUser user = this.GetUser();
		return user != null && user.itemCategoryCount[(int)category] > 0;
	}

	/// <summary>
	/// Counts distinct held item kinds, not quantities. Each entry with a positive amount whose raw
	/// category value is 1, 2, 4 or 5 adds one, and entries left at amount 0 after being used up
	/// are skipped.
	/// </summary>
	public int GetNonEquipItemCnt()
	{
		int kindCount = 0;
		entityUser user = this.GetUser();
		if (user != null)
		{
			foreach (var entry in user.items)
			{
				infoItem item = entry.Value;
				if (item.num > 0)
				{
					if (item.mItem.category == 1)
					{
						kindCount++;
					}
					else if (item.mItem.category == 5)
					{
						kindCount++;
					}
					else if (item.mItem.category == 2)
					{
						kindCount++;
					}
					else if (item.mItem.category == 4)
					{
						kindCount++;
					}
				}
			}
		}
		return kindCount;
	}

	/// <summary>
	/// Full means strictly over the cap: with a cap of 100, holding 100 reads as not full and
	/// holding 101 as full.
	/// </summary>
	public bool IsItemCategoryFull(eITEMCATEGORY category)
	{
		entityUser user = this.GetUser();
		return user != null && this.GetItemCategoryCnt(category) > this.GetItemCategoryMax(category);
	}

	/// <summary>
	/// Answers from the first source that knows the id. The plain items dictionary gives the stored
	/// amount. Otherwise a weapon master id counts the current user's weapons with the same itemId,
	/// and a protector master id counts matching protectors across parts. A trigger or passive
	/// skill id counts orbs with that skillId. An id none of them knows gives 0. The lookups pass
	/// user.userCode explicitly, so a temporary code does not redirect them.
	/// </summary>
	public int CountItem(string id)
	{
		int count = 0;
		entityUser user = this.GetUser();
		if (user != null)
		{
			if (user.items.ContainsKey(id))
			{
				return user.items[id].num;
			}
			entityEquipmentWeapon weaponEntity = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(id);
			if (weaponEntity != null)
			{
				// GetEquipmentWeapons leaves out category-21 entries, so those are never counted.
				List<infoEquipmentUnique> equipmentWeapons = this.GetEquipmentWeapons(user.userCode, null);
				using (List<infoEquipmentUnique>.Enumerator weaponEnumerator = equipmentWeapons.GetEnumerator())
				{
					while (weaponEnumerator.MoveNext())
					{
						infoEquipmentUnique weapon = weaponEnumerator.Current;
						if (weapon.mEquipmentWeapon != null && weapon.mEquipmentWeapon.itemId == weaponEntity.itemId)
						{
							count++;
						}
					}
					return count;
				}
			}
			entityEquipmentProtectors protectorEntity = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(id, SingletonMonoBehaviour<dbEquipmentProtectors>.instance.GetPart(id));
			if (protectorEntity != null)
			{
				// Parts are walked by enum value up to, but not including, waist; within each
				// list, only entries whose protector master shares the found master's itemId add
				// one.
				for (eEQUIPMENT_PART part = eEQUIPMENT_PART.EQUIPMENT_WEAPON; part < eEQUIPMENT_PART.EQUIPMENT_PROTECTOR_WAIST; part++)
				{
					List<infoEquipmentUnique> equipmentProtectors = this.GetEquipmentProtectors(user.userCode, part, null);
					using (List<infoEquipmentUnique>.Enumerator protectorEnumerator = equipmentProtectors.GetEnumerator())
					{
						while (protectorEnumerator.MoveNext())
						{
							infoEquipmentUnique protector = protectorEnumerator.Current;
							if (protector.mEquipmentProtector != null && protector.mEquipmentProtector.itemId == protectorEntity.itemId)
							{
								count++;
							}
						}
						continue;
					}
				}
				return count;
			}
			// A skill id may belong to either master table; the trigger table is checked first and
			// the passive table only if that fails.
			bool isSkill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Is(id);
			if (!isSkill)
			{
				isSkill = SingletonMonoBehaviour<dbPassiveSkill>.instance.Is(id);
			}
			if (isSkill)
			{
				// Categories TRIGGER_HEAD through PASSIVE are walked by value; GetSkillOrbs leaves
				// out orbs whose skill master has skillOrb 0 even without a sort.
				for (eSKILL_CATEGORY skillCategory = eSKILL_CATEGORY.TRIGGER_HEAD; skillCategory <= eSKILL_CATEGORY.PASSIVE; skillCategory++)
				{
					List<infoSkillOrb> skillOrbs = this.GetSkillOrbs(user.userCode, skillCategory, null, null);
					using (List<infoSkillOrb>.Enumerator skillOrbEnumerator = skillOrbs.GetEnumerator())
					{
						while (skillOrbEnumerator.MoveNext())
						{
							infoSkillOrb skillOrb = skillOrbEnumerator.Current;
							if (skillOrb.skillId == id)
							{
								count++;
							}
						}
						continue;
					}
				}
				return count;
			}
		}
		return count;
	}

	/// <summary>
	/// Like CountItem but uses only the plain items dictionary: uniques are never counted, and an
	/// absent id gives 0. There is no null check for the user here.
	/// </summary>
	public int CountItemItems(string id)
	{
		entityUser user = this.GetUser();
		if (user.items.ContainsKey(id))
		{
			return user.items[id].num;
		}
		return 0;
	}

	/// <summary>
	/// Returns how many more of id the user can take. Unknown ids give -1, any weapon or protector
	/// gives 1, and a plain item with max 0 is uncapped and gives int.MaxValue. For ITEM and
	/// NUMERIC only the item's own cap applies, floored at 0. For other categories the smaller of
	/// category room and item room is returned, unfloored, so it can go negative. Example: category
	/// cap 100 with 98 used and item max 10 with 3 held gives min(2, 7) = 2.
	/// </summary>
	public int NumberThatCanHaveItem(string id)
	{
		int canHaveCount = -1;
		entityEquipmentWeapon weaponEntity = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(id);
		if (weaponEntity != null)
		{
			canHaveCount = 1;
		}
		else
		{
			entityEquipmentProtectors protectorEntity = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(id, SingletonMonoBehaviour<dbEquipmentProtectors>.instance.GetPart(id));
			if (protectorEntity != null)
			{
				canHaveCount = 1;
			}
			else
			{
				entityItem itemEntity = SingletonMonoBehaviour<dbItem>.instance.Get(id);
				if (itemEntity != null)
				{
					entityUser user = this.GetUser();
					if (user != null)
					{
						if (itemEntity.max == 0)
						{
							canHaveCount = int.MaxValue;
						}
						else
						{
							eITEMCATEGORY category = (eITEMCATEGORY)itemEntity.category;
							if (category == eITEMCATEGORY.ITEM || category == eITEMCATEGORY.NUMERIC)
							{
								int itemMax = itemEntity.max;
								int itemCount = this.CountItem(id);
								canHaveCount = Mathf.Max(0, itemMax - itemCount);
							}
							else
							{
								int categoryMax = user.itemCategoryMax[itemEntity.category];
								int categoryCount = user.itemCategoryCount[itemEntity.category];
								int itemMax = itemEntity.max;
								int itemCount = this.CountItem(id);
								canHaveCount = Mathf.Min(categoryMax - categoryCount, itemMax - itemCount);
							}
						}
					}
				}
			}
		}
		return canHaveCount;
	}

	/// <summary>
	/// Removes the whole held amount by passing its negative to AddItem, so category lists, counts
	/// and UI go through the usual removal path. Ids unknown to the item master are ignored. The id
	/// must already have an entry in user.items, because the indexer is read directly and throws
	/// KeyNotFoundException otherwise.
	/// </summary>
	public void EmptyItem(string id)
	{
		entityItem itemEntity = SingletonMonoBehaviour<dbItem>.instance.Get(id);
		if (itemEntity == null)
		{
			return;
		}
		entityUser user = this.GetUser();
		if (user == null)
		{
			return;
		}
		int heldNum = user.items[id].num;
		this.AddItem(id, -heldNum, 0L);
	}

	/// <summary>
	/// num is a signed delta, and appliedNum is the amount actually applied after clamping. A zero
	/// lastAvailableDt means "now". The rank-point item is clamped twice: first by the item max,
	/// then by the rank cap.
	/// </summary>
	public void AddItem(string id, int num, long lastAvailableDt = 0L)
	{
		int appliedNum = 0;
		entityItem itemEntity = SingletonMonoBehaviour<dbItem>.instance.Get(id);
		if (itemEntity == null)
		{
			return;
		}
		entityUser user = this.GetUser();
		if (user == null)
		{
			return;
		}
		if (lastAvailableDt == 0L)
		{
			lastAvailableDt = EarthUtil.NowUnixTime();
		}
		// An entry sitting at amount 0 is handled by the later branch, not here. Used-up entries
		// stay in user.items and only lose their place in the category list.
		if (user.items.ContainsKey(id) && user.items[id].num > 0)
		{
			infoItem userItem = user.items[id];
			if (num > 0)
			{
				// Example: max 99 with 95 held and num 10 gives appliedNum 4.
				appliedNum = this.AddableItemNum(id, num);
				if (id == "ITMG0004")
				{
					appliedNum = SingletonMonoBehaviour<dbUser>.instance.AddableRankPoint(appliedNum);
				}
				userItem.num += appliedNum;
				userItem.lastAvailableDt = lastAvailableDt;
				// hasFreeGem moves by the same appliedNum in every branch of this method, up on
				// additions and down on removals.
				if (id == "ITMG0002")
				{
					user.hasFreeGem += appliedNum;
				}
				// The achievement counter only receives positive gold gains, and only when that
				// store reports valid; removals never reach it.
				if (id == "ITMG0001" && SingletonMonoBehaviour<dbAchievementUser>.instance.IsValid())
				{
					SingletonMonoBehaviour<dbAchievementUser>.instance.AddCount(eACHIEVEMENT_TYPE.GOLD, appliedNum);
					SingletonMonoBehaviour<dbAchievementUser>.instance.StartSyncSorcialAchievement();
				}
			}
			else if (num < 0)
			{
				// Removal clamps at zero, so 5 held and num -8 applies -5. Reaching zero drops the
				// entry from its category list but keeps it in user.items with amount 0.
				if (userItem.num + num <= 0)
				{
					appliedNum = -userItem.num;
					user.itemCategorys[itemEntity.category].Remove(userItem);
				}
				else
				{
					appliedNum = num;
				}
				userItem.num += appliedNum;
				if (id == "ITMG0002")
				{
					user.hasFreeGem += appliedNum;
				}
			}
		}
		else if (num > 0)
		{
			appliedNum = num;
			if (id == "ITMG0004")
			{
				appliedNum = SingletonMonoBehaviour<dbUser>.instance.AddableRankPoint(appliedNum);
			}
			infoItem userItem = null;
			if (user.items.ContainsKey(id))
			{
				userItem = user.items[id];
				userItem.num = appliedNum;
			}
			else
			{
				userItem = new infoItem();
				userItem.mItem = itemEntity;
				userItem.mEquipment = SingletonMonoBehaviour<dbEquipment>.instance.Get(id);
				userItem.num = appliedNum;
				userItem.lastAvailableDt = lastAvailableDt;
				userItem.ticket = 0;
				user.items.Add(id, userItem);
				user.AddReferenceBookItem(itemEntity, ReferenceBook.eSTATE.DISCOVERY);
			}
			if (id == "ITMG0002")
			{
				user.hasFreeGem += appliedNum;
			}
			if (id == "ITMG0001" && SingletonMonoBehaviour<dbAchievementUser>.instance.IsValid())
			{
				SingletonMonoBehaviour<dbAchievementUser>.instance.AddCount(eACHIEVEMENT_TYPE.GOLD, appliedNum);
				SingletonMonoBehaviour<dbAchievementUser>.instance.StartSyncSorcialAchievement();
			}
			user.itemCategorys[itemEntity.category].Add(userItem);
		}
		else
		{
			user.AddReferenceBookItem(itemEntity, ReferenceBook.eSTATE.DISCOVERY);
		}
		// Category counts only follow items with a positive max, the same split
		// NumberThatCanHaveItem makes for uncapped items. The UI is given the new total from
		// CountItem, not the delta.
		if (appliedNum != 0)
		{
			if (itemEntity.max > 0)
			{
				user.itemCategoryCount[itemEntity.category] += appliedNum;
			}
			this.OnChangeItemCount(id, this.CountItem(id), (eITEMCATEGORY)itemEntity.category);
		}
	}

	/// <summary>
	/// Caps a positive addition at the item's max using the held entry. It returns addNum unchanged
	/// when the item is not held, sits at amount 0, has max 0, or addNum is not positive. Example:
	/// max 99 with 99 held gives 0. An unknown id or a missing user gives 0.
	/// </summary>
	public int AddableItemNum(string itemId, int addNum)
	{
		entityItem itemEntity = SingletonMonoBehaviour<dbItem>.instance.Get(itemId);
		if (itemEntity == null)
		{
			return 0;
		}
		entityUser user = this.GetUser();
		if (user == null)
		{
			return 0;
		}
		if (user.items.ContainsKey(itemId) && user.items[itemId].num > 0)
		{
			infoItem userItem = user.items[itemId];
			if (addNum > 0 && itemEntity.max > 0)
			{
				if (userItem.num == itemEntity.max)
				{
					addNum = 0;
				}
				else if (userItem.num + addNum > itemEntity.max)
				{
					addNum = itemEntity.max - userItem.num;
				}
			}
		}
		return addNum;
	}

	/// <summary>
	/// Three-way compare for long values; subtracting would not fit the int result, so the sign is
	/// produced explicitly.
	/// </summary>
	private int CompareLong(long a, long b)
	{
		if (a < b)
		{
			return -1;
		}
		if (a > b)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Each rule chains comparators and moves to the next key only on a tie; swapping to (b, a)
	/// turns an ascending helper into a descending one. Items tied on every key can end in any
	/// order, because List.Sort is not stable. Sort values not listed leave the list unchanged.
	/// </summary>
	private void iSortItems(List<infoItem> items, eLISTSORT sort)
	{
		switch (sort)
		{
		// Highest rarity first, then reference book number ascending with unnumbered items last,
		// then newest lastAvailableDt first.
		case eLISTSORT.RARITY_HIGH:
			items.Sort(delegate(infoItem a, infoItem b)
			{
				int result = this.iSortItemRareAsc(b, a);
				if (result == 0)
				{
					result = this.iSortItemRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortItemObtainingAsc(b, a);
				}
				return result;
			});
			break;
		// Same keys as RARITY_HIGH, but lowest rarity first.
		case eLISTSORT.RARITY_LOW:
			items.Sort(delegate(infoItem a, infoItem b)
			{
				int result = this.iSortItemRareAsc(a, b);
				if (result == 0)
				{
					result = this.iSortItemRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortItemObtainingAsc(b, a);
				}
				return result;
			});
			break;
		// Newest first, then higher rarity, then reference book order.
		case eLISTSORT.DATE:
			items.Sort(delegate(infoItem a, infoItem b)
			{
				int result = this.iSortItemObtainingAsc(b, a);
				if (result == 0)
				{
					result = this.iSortItemRareAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortItemRBAsc(a, b);
				}
				return result;
			});
			break;
		// Reference book order first with unnumbered entries last, then higher rarity, then
		// newest.
		case eLISTSORT.DEX_NO_REF:
			items.Sort(delegate(infoItem a, infoItem b)
			{
				int result = this.iSortItemRBAsc(a, b);
				if (result == 0)
				{
					result = this.iSortItemRareAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortItemObtainingAsc(b, a);
				}
				return result;
			});
			break;
		// Largest held amount first; ties fall back to rarity, reference book order and date.
		case eLISTSORT.MATERIAL_COUNT_DESC:
			items.Sort(delegate(infoItem a, infoItem b)
			{
				int result = this.iSortItemHaveCntAsc(b, a);
				if (result == 0)
				{
					result = this.iSortItemRareAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortItemRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortItemObtainingAsc(b, a);
				}
				return result;
			});
			break;
		// Smallest held amount first, with the same fallbacks.
		case eLISTSORT.MATERIAL_COUNT_ASC:
			items.Sort(delegate(infoItem a, infoItem b)
			{
				int result = this.iSortItemHaveCntAsc(a, b);
				if (result == 0)
				{
					result = this.iSortItemRareAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortItemRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortItemObtainingAsc(b, a);
				}
				return result;
			});
			break;
		}
	}

	public int iSortItemRareAsc(infoItem a, infoItem b)
	{
		return a.mItem.rare - b.mItem.rare;
	}

	private int iSortItemObtainingAsc(infoItem a, infoItem b)
	{
		return this.CompareLong(a.lastAvailableDt, b.lastAvailableDt);
	}

	/// <summary>
	/// Ascending by reference book number, where 0 means no number and sorts after every numbered
	/// entry. Example: numbers 12, 0 and 3 come out as 3, 12, 0.
	/// </summary>
	private int iSortItemRBAsc(infoItem a, infoItem b)
	{
		if (a.mItem.referenceBookNo != 0 && b.mItem.referenceBookNo != 0)
		{
			return a.mItem.referenceBookNo - b.mItem.referenceBookNo;
		}
		if (a.mItem.referenceBookNo == 0)
		{
			if (b.mItem.referenceBookNo == 0)
			{
				return 0;
			}
			return 1;
		}
		else
		{
			if (b.mItem.referenceBookNo == 0)
			{
				return -1;
			}
			return 0;
		}
	}

	private int iSortItemHaveCntAsc(infoItem a, infoItem b)
	{
		return a.num - b.num;
	}

	/// <summary>
	/// Returns null when the user or the category list is missing; otherwise it returns a new list
	/// that callers may reorder. With a sort, rarity minus one is the filter index and the sort's
	/// rule sets the order. Without a sort, every item is kept and ordered by RARITY_HIGH.
	/// </summary>
	public List<infoItem> GetItems(eITEMCATEGORY category, infoSort sort = null)
	{
		entityUser user = this.GetUser();
		if (user != null && user.itemCategorys.ContainsKey((int)category))
		{
			List<infoItem> list = new List<infoItem>();
			foreach (infoItem item in user.itemCategorys[(int)category])
			{
				if (sort != null)
				{
					if (!sort.GetFilter((eITEMSORTFILTER)(item.mItem.rare - 1)))
					{
						continue;
					}
				}
				list.Add(item);
			}
			if (sort != null)
			{
				this.iSortItems(list, sort.GetSortRule());
			}
			else
			{
				this.iSortItems(list, eLISTSORT.RARITY_HIGH);
			}
			return list;
		}
		return null;
	}

	public infoItem GetItem(string id)
	{
		entityUser user = this.GetUser();
		if (user != null && !string.IsNullOrEmpty(id) && user.items.ContainsKey(id))
		{
			return user.items[id];
		}
		return null;
	}

	/// <summary>
	/// An item used up to 0 keeps its entry and so does not count as new; empty ids give false.
	/// </summary>
	public bool IsNewItem(string itemId)
	{
		entityUser user = this.GetUser();
		return user != null && !string.IsNullOrEmpty(itemId) && !user.items.ContainsKey(itemId);
	}

	/// <summary>
	/// Each baggage change is written both to the user and to the matching index of SessionMng's
	/// persistent arrays, keeping the two in step. Out-of-range slots and a missing user are
	/// ignored.
	/// </summary>
	public void ClrBaggageItem(int slot)
	{
		entityUser user = this.GetUser();
		if (user == null)
		{
			return;
		}
		if (slot < 0 || user.baggageItems.Length <= slot)
		{
			return;
		}
		user.baggageItems[slot] = null;
		SingletonMonoBehaviour<SessionMng>.instance.persistentData.baggageItemIds[slot] = null;
		SingletonMonoBehaviour<SessionMng>.instance.persistentData.baggageItemCnts[slot] = 0;
	}

	/// <summary>
	/// Ignores bad slots, ids unknown to the item master and non-positive amounts. The persisted
	/// count is cast to byte, which wraps above 255, so 300 is stored as 44.
	/// </summary>
	public void SetBaggageItem(int slot, string itemId, int itemNum)
	{
		entityUser user = this.GetUser();
		if (user == null)
		{
			return;
		}
		if (slot < 0 || user.baggageItems.Length <= slot)
		{
			return;
		}
		if (!SingletonMonoBehaviour<dbItem>.instance.Is(itemId))
		{
			return;
		}
		if (itemNum <= 0)
		{
			return;
		}
		user.baggageItems[slot] = new infoItem(itemId, itemNum, null);
		SingletonMonoBehaviour<SessionMng>.instance.persistentData.baggageItemIds[slot] = itemId;
		SingletonMonoBehaviour<SessionMng>.instance.persistentData.baggageItemCnts[slot] = (byte)itemNum;
	}

	public infoItem GetBaggageItem(int slot)
	{
		entityUser user = this.GetUser();
		if (user == null)
		{
			return null;
		}
		if (slot < 0 || user.baggageItems.Length <= slot)
		{
			return null;
		}
		return user.baggageItems[slot];
	}

	/// <summary>
	/// Unlike baggage items, the food slot lives only on the user with no persistent copy; there is
	/// also no null check for the user here.
	/// </summary>
	public void ClrBaggageFood()
	{
		entityUser user = this.GetUser();
		user.baggageFood = null;
	}

	public void SetBaggageFood(string itemId, int itemNum)
	{
		entityUser user = this.GetUser();
		if (user == null)
		{
			return;
		}
		if (!SingletonMonoBehaviour<dbItem>.instance.Is(itemId))
		{
			return;
		}
		if (itemNum <= 0)
		{
			return;
		}
		user.baggageFood = new infoItem(itemId, itemNum, null);
	}

	public infoItem GetBaggageFood()
	{
		entityUser user = this.GetUser();
		if (user == null)
		{
			return null;
		}
		return user.baggageFood;
	}

	/// <summary>
	/// These three helpers always read from the current user's entity. The Init call comes first
	/// because the next line indexes the per-code dictionary directly, and a missing key would
	/// throw KeyNotFoundException. The returned dictionary is the stored table itself, so callers
	/// that add to it or remove from it change the user's data.
	/// </summary>
	private Dictionary<long, infoSkillOrb> GetUserSkillOrbs(string userCode, eSKILL_CATEGORY category)
	{
		userCode = this.GetUserCode(userCode);
		entityUser user = this.GetUser();
		user.InitSkillOrbFromUserCode(userCode);
		return user.skillOrbs[userCode][(int)category];
	}

	private Dictionary<long, infoEquipmentUnique> GetUserEquipWeapons(string userCode, eEQUIPMENT_PART part)
	{
		userCode = this.GetUserCode(userCode);
		entityUser user = this.GetUser();
		user.InitEquipmentWeaponFromUserCode(userCode);
		return user.equipmentWeapons[userCode][(int)part];
	}

	private Dictionary<long, infoEquipmentUnique> GetUserEquipProtectors(string userCode, eEQUIPMENT_PART part)
	{
		userCode = this.GetUserCode(userCode);
		entityUser user = this.GetUser();
		user.InitEquipmentProtectorsFromUserCode(userCode);
		return user.equipmentProtectors[userCode][(int)part];
	}

	/// <summary>
	/// A sort with priority set and a non-null cbFunc makes the callback the primary key. Every
	/// rule ends with uniqueId ascending, so orbs with distinct ids never tie and the unstable sort
	/// still gives a fixed order. Unlisted rules leave the list as it was.
	/// </summary>
	public void iSortSkillOrb(List<infoSkillOrb> items, infoSort sort, dbUser.CallbackSortSkillOrb cbFunc)
	{
		switch (sort.GetSortRule())
		{
		// Highest skill rank first, then reference book order, then newest, then lowest unique id.
		case eLISTSORT.EQUIP_LIST_RANK_HIGH:
			items.Sort(delegate(infoSkillOrb a, infoSkillOrb b)
			{
				int result = 0;
				if (sort.GetSortPriority() && cbFunc != null)
				{
					result = cbFunc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbRankAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbObtainingAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		case eLISTSORT.EQUIP_LIST_RANK_LOW:
			items.Sort(delegate(infoSkillOrb a, infoSkillOrb b)
			{
				int result = 0;
				if (sort.GetSortPriority() && cbFunc != null)
				{
					result = cbFunc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbRankAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbObtainingAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		// Highest level first, then highest rank.
		case eLISTSORT.EQUIP_LIST_LEVEL_HIGH:
			items.Sort(delegate(infoSkillOrb a, infoSkillOrb b)
			{
				int result = 0;
				if (sort.GetSortPriority() && cbFunc != null)
				{
					result = cbFunc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbLvAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbRankAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbObtainingAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		// Lowest level first, while ties still take the highest rank first.
		case eLISTSORT.EQUIP_LIST_LEVEL_LOW:
			items.Sort(delegate(infoSkillOrb a, infoSkillOrb b)
			{
				int result = 0;
				if (sort.GetSortPriority() && cbFunc != null)
				{
					result = cbFunc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbLvAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbRankAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbObtainingAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		case eLISTSORT.DATE:
			items.Sort(delegate(infoSkillOrb a, infoSkillOrb b)
			{
				int result = 0;
				if (sort.GetSortPriority() && cbFunc != null)
				{
					result = cbFunc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbObtainingAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbRankAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		case eLISTSORT.DEX_NO_REF:
			items.Sort(delegate(infoSkillOrb a, infoSkillOrb b)
			{
				int result = 0;
				if (sort.GetSortPriority() && cbFunc != null)
				{
					result = cbFunc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbRankAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbObtainingAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortSkillOrbUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		}
	}

	/// <summary>
	/// Rank comes from the trigger skill master for orbs with isWeapon set and from the passive
	/// master otherwise, so mixed pairs still compare by rank number.
	/// </summary>
	public int iSortSkillOrbRankAsc(infoSkillOrb a, infoSkillOrb b)
	{
		if (a.isWeapon && b.isWeapon)
		{
			return a.mTriggerSkill.skillRank - b.mTriggerSkill.skillRank;
		}
		if (!a.isWeapon && !b.isWeapon)
		{
			return a.mPassiveSkill.skillRank - b.mPassiveSkill.skillRank;
		}
		if (a.isWeapon && !b.isWeapon)
		{
			return a.mTriggerSkill.skillRank - b.mPassiveSkill.skillRank;
		}
		if (!a.isWeapon && b.isWeapon)
		{
			return a.mPassiveSkill.skillRank - b.mTriggerSkill.skillRank;
		}
		return 0;
	}

	public int iSortSkillOrbLvAsc(infoSkillOrb a, infoSkillOrb b)
	{
		return a.level - b.level;
	}

	private int iSortSkillOrbObtainingAsc(infoSkillOrb a, infoSkillOrb b)
	{
		return this.CompareLong(a.lastAvailableDt, b.lastAvailableDt);
	}

	private int iSortSkillOrbUniqueIdAsc(infoSkillOrb a, infoSkillOrb b)
	{
		return this.CompareLong(a.uniqueId, b.uniqueId);
	}

	/// <summary>
	/// Like iSortItemRBAsc, but the reference book number comes from the item master entry under
	/// the orb's skillId; if either lookup fails, the pair counts as tied.
	/// </summary>
	private int iSortSkillOrbRBAsc(infoSkillOrb a, infoSkillOrb b)
	{
		entityItem itemA = SingletonMonoBehaviour<dbItem>.instance.Get(a.skillId);
		entityItem itemB = SingletonMonoBehaviour<dbItem>.instance.Get(b.skillId);
		if (itemA != null && itemB != null)
		{
			if (itemA.referenceBookNo != 0 && itemB.referenceBookNo != 0)
			{
				return itemA.referenceBookNo - itemB.referenceBookNo;
			}
			if (itemA.referenceBookNo == 0)
			{
				if (itemB.referenceBookNo == 0)
				{
					return 0;
				}
				return 1;
			}
			else
			{
				if (itemB.referenceBookNo == 0)
				{
					return -1;
				}
				return 0;
			}
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Builds a new list from the per-code table. Orbs whose trigger or passive master has skillOrb
	/// 0 are always left out, and with a sort the skill rank itself, not rank minus one as for
	/// items, is the filter index. An orb with neither master set passes unfiltered. The list is
	/// sorted only when a sort is given; otherwise it follows dictionary enumeration order.
	/// </summary>
	public List<infoSkillOrb> GetSkillOrbs(string userCode, eSKILL_CATEGORY category, infoSort sort = null, dbUser.CallbackSortSkillOrb cb = null)
	{
		userCode = this.GetUserCode(userCode);
		List<infoSkillOrb> list = new List<infoSkillOrb>();
		foreach (infoSkillOrb skillOrb in this.GetUserSkillOrbs(userCode, category).Values)
		{
			if (skillOrb.mTriggerSkill != null)
			{
				if (skillOrb.mTriggerSkill.skillOrb == 0)
				{
					continue;
				}
				if (sort != null && !sort.GetFilter((eITEMSORTFILTER)skillOrb.mTriggerSkill.skillRank))
				{
					continue;
				}
			}
			else if (skillOrb.mPassiveSkill != null)
			{
				if (skillOrb.mPassiveSkill.skillOrb == 0)
				{
					continue;
				}
				if (sort != null && !sort.GetFilter((eITEMSORTFILTER)skillOrb.mPassiveSkill.skillRank))
				{
					continue;
				}
			}
			list.Add(skillOrb);
		}
		if (sort != null)
		{
			this.iSortSkillOrb(list, sort, cb);
		}
		return list;
	}

	/// <summary>
	/// Ids of 0 or below mean an empty slot and give null before any table is read;
	/// UpdSkillOrbEquip relies on this to skip empty slots when equipment is cleared.
	/// </summary>
	public infoSkillOrb GetSkillOrb(string userCode, eSKILL_CATEGORY category, long num)
	{
		if (num <= 0L)
		{
			return null;
		}
		userCode = this.GetUserCode(userCode);
		Dictionary<long, infoSkillOrb> userSkillOrbs = this.GetUserSkillOrbs(userCode, category);
		if (userSkillOrbs != null && userSkillOrbs.ContainsKey(num))
		{
			return userSkillOrbs[num];
		}
		return null;
	}

	/// <summary>
	/// Weapon orbs may sit in any of the four trigger tables, searched head, upper, lower, then
	/// arm, and the first hit wins; non-weapon orbs are looked up only in the passive table.
	/// </summary>
	public infoSkillOrb GetSkillOrb(string userCode, bool isWeapon, long num)
	{
		if (num <= 0L)
		{
			return null;
		}
		userCode = this.GetUserCode(userCode);
		if (isWeapon)
		{
			Dictionary<long, infoSkillOrb> userSkillOrbs = this.GetUserSkillOrbs(userCode, eSKILL_CATEGORY.TRIGGER_HEAD);
			if (userSkillOrbs != null && userSkillOrbs.ContainsKey(num))
			{
				return userSkillOrbs[num];
			}
			userSkillOrbs = this.GetUserSkillOrbs(userCode, eSKILL_CATEGORY.TRIGGER_UPPER);
			if (userSkillOrbs != null && userSkillOrbs.ContainsKey(num))
			{
				return userSkillOrbs[num];
			}
			userSkillOrbs = this.GetUserSkillOrbs(userCode, eSKILL_CATEGORY.TRIGGER_LOWER);
			if (userSkillOrbs != null && userSkillOrbs.ContainsKey(num))
			{
				return userSkillOrbs[num];
			}
			userSkillOrbs = this.GetUserSkillOrbs(userCode, eSKILL_CATEGORY.TRIGGER_ARM);
			if (userSkillOrbs != null && userSkillOrbs.ContainsKey(num))
			{
				return userSkillOrbs[num];
			}
		}
		else
		{
			Dictionary<long, infoSkillOrb> passiveSkillOrbs = this.GetUserSkillOrbs(userCode, eSKILL_CATEGORY.PASSIVE);
			if (passiveSkillOrbs != null && passiveSkillOrbs.ContainsKey(num))
			{
				return passiveSkillOrbs[num];
			}
		}
		return null;
	}

	/// <summary>
	/// The target table is picked by the new orb's own uniqueCategory as set by its constructor. A
	/// duplicate uniqueId returns the orb already stored and drops the new one, so the passed
	/// fields are ignored. The reference book is only updated when the resolved code equals the
	/// current user's own code, not when a temporary code redirected the call.
	/// </summary>
	public infoSkillOrb AddSkillOrb(string userCode, long uniqueId, string skillId, int exp, int favorite, long lastAvailableDt)
	{
		userCode = this.GetUserCode(userCode);
		infoSkillOrb skillOrb = new infoSkillOrb(uniqueId, skillId, exp, favorite, lastAvailableDt);
		Dictionary<long, infoSkillOrb> userSkillOrbs = this.GetUserSkillOrbs(userCode, skillOrb.uniqueCategory);
		if (!userSkillOrbs.ContainsKey(skillOrb.uniqueId))
		{
			userSkillOrbs.Add(skillOrb.uniqueId, skillOrb);
			if (userCode == this.m_currentUser.userCode)
			{
				entityUser user = this.GetUser();
				if (skillOrb.isWeapon)
				{
					user.AddReferenceBookSkillOrbA(skillOrb.mTriggerSkill, ReferenceBook.eSTATE.DISCOVERY);
				}
				else
				{
					user.AddReferenceBookSkillOrbP(skillOrb.mPassiveSkill, ReferenceBook.eSTATE.DISCOVERY);
				}
			}
		}
		else
		{
			return userSkillOrbs[skillOrb.uniqueId];
		}
		return skillOrb;
	}

	/// <summary>
	/// Gives the orb a fresh local id from CreateUniqueId, zero exp and favorite, and 0 as
	/// lastAvailableDt.
	/// </summary>
	public infoSkillOrb AddSkillOrb(string userCode, string skillId)
	{
		return this.AddSkillOrb(userCode, (long)this.CreateUniqueId(), skillId, 0, 0, 0L);
	}

	public infoSkillOrb AddSkillOrb(string skillId)
	{
		return this.AddSkillOrb(null, skillId);
	}

	/// <summary>
	/// Does nothing when the orb is not found or uniqueId is 0 or less.
	/// </summary>
	public void UpdSkillOrbExp(string userCode, eSKILL_CATEGORY category, long uniqueId, int addExp)
	{
		infoSkillOrb skillOrb = this.GetSkillOrb(userCode, category, uniqueId);
		if (skillOrb != null)
		{
			skillOrb.AddExp(addExp);
		}
	}

	public void UpdSkillOrbFavorite(string userCode, eSKILL_CATEGORY category, long uniqueId, int favorite)
	{
		infoSkillOrb skillOrb = this.GetSkillOrb(userCode, category, uniqueId);
		if (skillOrb != null)
		{
			skillOrb.favorite = favorite;
		}
	}

	/// <summary>
	/// The equipment methods detach an orb by passing 0 as equipNum.
	/// </summary>
	public void UpdSkillOrbEquip(string userCode, eSKILL_CATEGORY uniqueCategory, long uniqueNum, eEQUIPMENT_PART equipPart, long equipNum)
	{
		infoSkillOrb skillOrb = this.GetSkillOrb(userCode, uniqueCategory, uniqueNum);
		if (skillOrb != null)
		{
			skillOrb.SetEquip(equipPart, equipNum);
		}
	}

	/// <summary>
	/// Only removes the orb from its table; any equipment slot that still names its id is left as
	/// it is.
	/// </summary>
	public void DelSkillOrb(string userCode, eSKILL_CATEGORY uniqueCategory, long uniqueNum)
	{
		userCode = this.GetUserCode(userCode);
		Dictionary<long, infoSkillOrb> userSkillOrbs = this.GetUserSkillOrbs(userCode, uniqueCategory);
		if (userSkillOrbs != null && userSkillOrbs.ContainsKey(uniqueNum))
		{
			userSkillOrbs.Remove(uniqueNum);
		}
	}

	/// <summary>
	/// Same chaining as iSortItems; every rule ends with unique id ascending, so distinct uniques
	/// never tie. Unlisted rules leave the list unchanged.
	/// </summary>
	public void iSortEquipment(List<infoEquipmentUnique> items, eLISTSORT sort)
	{
		switch (sort)
		{
		// Highest attack first. The attack and defence helpers give 0 for mixed weapon and
		// protector pairs, so those pairs fall through to rarity.
		case eLISTSORT.EQUIP_LIST_ATTACK_HIGH:
			items.Sort(delegate(infoEquipmentUnique a, infoEquipmentUnique b)
			{
				int result = this.iSortEquipmentAtkAsc(b, a);
				if (result == 0)
				{
					result = this.iSortEquipmentRareAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentObtainingAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		case eLISTSORT.EQUIP_LIST_DEFFENCE_HIGH:
			items.Sort(delegate(infoEquipmentUnique a, infoEquipmentUnique b)
			{
				int result = this.iSortEquipmentDefAsc(b, a);
				if (result == 0)
				{
					result = this.iSortEquipmentRareAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentObtainingAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		// After rarity and reference book order, the third key depends on a alone: attack if a is
		// a weapon, defence otherwise.
		case eLISTSORT.RARITY_HIGH:
			items.Sort(delegate(infoEquipmentUnique a, infoEquipmentUnique b)
			{
				int result = this.iSortEquipmentRareAsc(b, a);
				if (result == 0)
				{
					result = this.iSortEquipmentRBAsc(a, b);
				}
				if (result == 0)
				{
					if (a.isWeapon)
					{
						result = this.iSortEquipmentAtkAsc(b, a);
					}
					else
					{
						result = this.iSortEquipmentDefAsc(b, a);
					}
				}
				if (result == 0)
				{
					result = this.iSortEquipmentObtainingAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		case eLISTSORT.RARITY_LOW:
			items.Sort(delegate(infoEquipmentUnique a, infoEquipmentUnique b)
			{
				int result = this.iSortEquipmentRareAsc(a, b);
				if (result == 0)
				{
					result = this.iSortEquipmentRBAsc(a, b);
				}
				if (result == 0)
				{
					if (a.isWeapon)
					{
						result = this.iSortEquipmentAtkAsc(b, a);
					}
					else
					{
						result = this.iSortEquipmentDefAsc(b, a);
					}
				}
				if (result == 0)
				{
					result = this.iSortEquipmentObtainingAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		// Highest main skill level first through the Desc helper, so equipment without a slot-0
		// orb (level 0) comes last.
		case eLISTSORT.EQUIP_LIST_LEVEL_HIGH:
			items.Sort(delegate(infoEquipmentUnique a, infoEquipmentUnique b)
			{
				int result = this.iSortEquipmentMainSkillLvDesc(a, b);
				if (result == 0)
				{
					result = this.iSortEquipmentRareAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentObtainingAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		// Lowest main skill level first, while the Asc helper still places level 0 last.
		case eLISTSORT.EQUIP_LIST_LEVEL_LOW:
			items.Sort(delegate(infoEquipmentUnique a, infoEquipmentUnique b)
			{
				int result = this.iSortEquipmentMainSkillLvAsc(a, b);
				if (result == 0)
				{
					result = this.iSortEquipmentRareAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentObtainingAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		// Highest buildup first, then the usual rarity, reference book, date and id keys.
		case eLISTSORT.EQUIP_LIST_LEVEL5_HIGH:
			items.Sort(delegate(infoEquipmentUnique a, infoEquipmentUnique b)
			{
				int result = this.iSortEquipmentBuildupAsc(b, a);
				if (result == 0)
				{
					result = this.iSortEquipmentRareAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentObtainingAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		case eLISTSORT.EQUIP_LIST_LEVEL5_LOW:
			items.Sort(delegate(infoEquipmentUnique a, infoEquipmentUnique b)
			{
				int result = this.iSortEquipmentBuildupAsc(a, b);
				if (result == 0)
				{
					result = this.iSortEquipmentRareAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentObtainingAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		// Oldest first; DATE below orders newest first.
		case eLISTSORT.DATE_OLD:
			items.Sort(delegate(infoEquipmentUnique a, infoEquipmentUnique b)
			{
				int result = this.iSortEquipmentObtainingAsc(a, b);
				if (result == 0)
				{
					result = this.iSortEquipmentRareAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		case eLISTSORT.DATE:
			items.Sort(delegate(infoEquipmentUnique a, infoEquipmentUnique b)
			{
				int result = this.iSortEquipmentObtainingAsc(b, a);
				if (result == 0)
				{
					result = this.iSortEquipmentRareAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentRBAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		// Reference book order, then higher rarity, then oldest first, unlike the item and orb
		// DEX_NO_REF rules, which take newest first.
		case eLISTSORT.DEX_NO_REF:
			items.Sort(delegate(infoEquipmentUnique a, infoEquipmentUnique b)
			{
				int result = this.iSortEquipmentRBAsc(a, b);
				if (result == 0)
				{
					result = this.iSortEquipmentRareAsc(b, a);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentObtainingAsc(a, b);
				}
				if (result == 0)
				{
					result = this.iSortEquipmentUniqueIdAsc(a, b);
				}
				return result;
			});
			break;
		}
	}

	/// <summary>
	/// Compares only weapon pairs; any other pair gives 0.
	/// </summary>
	private int iSortEquipmentAtkAsc(infoEquipmentUnique a, infoEquipmentUnique b)
	{
		if (a.isWeapon && b.isWeapon)
		{
			return a.CalcLevelAtk() - b.CalcLevelAtk();
		}
		return 0;
	}

	private int iSortEquipmentDefAsc(infoEquipmentUnique a, infoEquipmentUnique b)
	{
		if (!a.isWeapon && !b.isWeapon)
		{
			return a.CalcLevelDef() - b.CalcLevelDef();
		}
		return 0;
	}

	/// <summary>
	/// Rarity is read from the weapon master or the protector master, according to each side's
	/// isWeapon.
	/// </summary>
	private int iSortEquipmentRareAsc(infoEquipmentUnique a, infoEquipmentUnique b)
	{
		int rareA = 0;
		int rareB = 0;
		if (a.isWeapon)
		{
			rareA = a.mEquipmentWeapon.rare;
		}
		else
		{
			rareA = a.mEquipmentProtector.rare;
		}
		if (b.isWeapon)
		{
			rareB = b.mEquipmentWeapon.rare;
		}
		else
		{
			rareB = b.mEquipmentProtector.rare;
		}
		return rareA - rareB;
	}

	private int iSortEquipmentMainSkillLvDesc(infoEquipmentUnique a, infoEquipmentUnique b)
	{
		return this.GetLevelEquipmentMainSkill(b) - this.GetLevelEquipmentMainSkill(a);
	}

	/// <summary>
	/// Treats 0 as no main skill and puts it after any real level. Example: levels 0, 3 and 1 come
	/// out as 1, 3, 0.
	/// </summary>
	private int iSortEquipmentMainSkillLvAsc(infoEquipmentUnique a, infoEquipmentUnique b)
	{
		int levelA = this.GetLevelEquipmentMainSkill(a);
		int levelB = this.GetLevelEquipmentMainSkill(b);
		if (levelB == 0 && levelA == 0)
		{
			return 0;
		}
		if (levelB == 0)
		{
			return -1;
		}
		if (levelA == 0)
		{
			return 1;
		}
		return levelA - levelB;
	}

	/// <summary>
	/// The main skill is the orb in slot 0; with no orb there, the level reads as 0.
	/// </summary>
	private int GetLevelEquipmentMainSkill(infoEquipmentUnique equip)
	{
		infoSkillOrb skill = equip.GetSkill(null, 0);
		if (skill != null)
		{
			return skill.level;
		}
		return 0;
	}

	private int iSortEquipmentBuildupAsc(infoEquipmentUnique a, infoEquipmentUnique b)
	{
		return a.buildup - b.buildup;
	}

	private int iSortEquipmentObtainingAsc(infoEquipmentUnique a, infoEquipmentUnique b)
	{
		return this.CompareLong(a.lastAvailableDt, b.lastAvailableDt);
	}

	private int iSortEquipmentUniqueIdAsc(infoEquipmentUnique a, infoEquipmentUnique b)
	{
		return this.CompareLong(a.uniqueId, b.uniqueId);
	}

	/// <summary>
	/// The reference book number comes from the item master entry for the equipment's id; a failed
	/// lookup counts as a tie.
	/// </summary>
	private int iSortEquipmentRBAsc(infoEquipmentUnique a, infoEquipmentUnique b)
	{
		entityItem itemA = SingletonMonoBehaviour<dbItem>.instance.Get(a.mEquipment.id);
		entityItem itemB = SingletonMonoBehaviour<dbItem>.instance.Get(b.mEquipment.id);
		if (itemA != null && itemB != null)
		{
			if (itemA.referenceBookNo != 0 && itemB.referenceBookNo != 0)
			{
				return itemA.referenceBookNo - itemB.referenceBookNo;
			}
			if (itemA.referenceBookNo == 0)
			{
				if (itemB.referenceBookNo == 0)
				{
					return 0;
				}
				return 1;
			}
			else
			{
				if (itemB.referenceBookNo == 0)
				{
					return -1;
				}
				return 0;
			}
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Returns a new list of the code's weapons. Null entries and entries with equipment category
	/// 21 are skipped, and with a sort the weapon rarity minus one is the filter index. Without a
	/// sort the output follows dictionary order.
	/// </summary>
	public List<infoEquipmentUnique> GetEquipmentWeapons(string userCode, infoSort sort = null)
	{
		userCode = this.GetUserCode(userCode);
		List<infoEquipmentUnique> list = new List<infoEquipmentUnique>();
		foreach (infoEquipmentUnique weapon in this.GetUserEquipWeapons(userCode, eEQUIPMENT_PART.EQUIPMENT_WEAPON).Values)
		{
			if (weapon != null)
			{
				if (weapon.mEquipment.category == 21)
				{
					continue;
				}
				if (sort != null)
				{
					if (!sort.GetFilter((eITEMSORTFILTER)(weapon.mEquipmentWeapon.rare - 1)))
					{
						continue;
					}
				}
				list.Add(weapon);
			}
		}
		if (sort != null)
		{
			this.iSortEquipment(list, sort.GetSortRule());
		}
		return list;
	}

	/// <summary>
	/// A uniqueId that Equip.IsNone treats as empty yields Equip's placeholder unique instead of
	/// null; an id missing from the table yields null.
	/// </summary>
	public infoEquipmentUnique GetEquipmentWeapon(string userCode, long uniqueId)
	{
		userCode = this.GetUserCode(userCode);
		if (Equip.IsNone(eEQUIPMENT_PART.EQUIPMENT_WEAPON, uniqueId))
		{
			return Equip.GetNoneUnique(eEQUIPMENT_PART.EQUIPMENT_WEAPON);
		}
		Dictionary<long, infoEquipmentUnique> userEquipWeapons = this.GetUserEquipWeapons(userCode, eEQUIPMENT_PART.EQUIPMENT_WEAPON);
		if (userEquipWeapons != null && userEquipWeapons.ContainsKey(uniqueId))
		{
			return userEquipWeapons[uniqueId];
		}
		return null;
	}

	/// <summary>
	/// A code other than the one GetUserCode(null) resolves to forces addSkill, so equipment stored
	/// for another code always gets its initial skills. Returns null when the weapon master is
	/// missing or the unique id is already taken.
	/// </summary>
	public infoEquipmentUnique AddEquipmentWeapon(string userCode, long uniqueId, string weaponId, int exp, int favorite, long lastAvailableDt, bool addSkill = false)
	{
		userCode = this.GetUserCode(userCode);
		if (userCode != this.GetUserCode(null))
		{
			addSkill = true;
		}
		infoEquipmentUnique weapon = new infoEquipmentUnique(true, uniqueId, weaponId, eEQUIPMENT_PART.EQUIPMENT_WEAPON, exp, favorite, 0L, 0L, 0L, 0L, 0L, 0L, lastAvailableDt);
		if (weapon.mEquipmentWeapon == null)
		{
			return null;
		}
		// Each non-empty initialSkillId slot gets a new orb at its listed level, and weapon and
		// orb are linked both ways: slot i names the orb, and the orb records the weapon's part
		// and id.
		if (addSkill)
		{
			int initialSkillCount = weapon.mEquipmentWeapon.initialSkillId.Length;
			for (int i = 0; i < initialSkillCount; i++)
			{
				if (!string.IsNullOrEmpty(weapon.mEquipmentWeapon.initialSkillId[i]))
				{
					infoSkillOrb skillOrb = this.AddSkillOrb(userCode, weapon.mEquipmentWeapon.initialSkillId[i]);
					skillOrb.SetLevel(weapon.mEquipmentWeapon.initialSkillLevel[i]);
					weapon.SetSkillOrb(i, skillOrb.uniqueCategory, skillOrb.uniqueId);
					skillOrb.SetEquip(weapon.uniquePart, weapon.uniqueId);
				}
			}
		}
		Dictionary<long, infoEquipmentUnique> userEquipWeapons = this.GetUserEquipWeapons(userCode, weapon.uniquePart);
		if (!userEquipWeapons.ContainsKey(weapon.uniqueId))
		{
			userEquipWeapons.Add(weapon.uniqueId, weapon);
		}
		else
		{
			// A duplicate id writes a text file under the external path with the code, part,
			// unique id, weapon id, the current stack trace and the session log, then returns null
			// without touching the stored weapon.
			string path = ExternalUtil.CreateFullpath("scatterEffectErr", eLOAD_PATH.EXTERNAL, false);
			string errorLog = string.Concat(new object[]
			{
				"userCode[",
				userCode,
				"]へ 装備部位[",
				weapon.uniquePart,
				"] UniqueId[",
				weapon.uniqueId,
				"] weaponId[",
				weaponId,
				"]が多重に追加されています。"
			});
			errorLog += "■STACKTRACE■\n";
			errorLog += System.Environment.StackTrace;
			errorLog += "\n";
			errorLog += "//---------------------------------------------\n■SESSION LOG■\n";
			errorLog += SingletonMonoBehaviour<SessionMng>.instance.GetOutputText();
			SystemUtil.CreateTextFile(path, errorLog, FileMode.OpenOrCreate);
			return null;
		}
		// UI counts follow the active code, including a temporary one, while reference book
		// entries follow only the current user's own code.
		if (userCode == this.GetUserCode(null))
		{
			this.OnChangeItemCount(weaponId, this.CountItem(weaponId), eITEMCATEGORY.STANDARD_WEAPON);
		}
		if (userCode == this.m_currentUser.userCode)
		{
			entityUser user = this.GetUser();
			user.AddReferenceBookEquipment(weapon.mEquipment, ReferenceBook.eSTATE.DISCOVERY);
		}
		return weapon;
	}

	/// <summary>
	/// Uses a fresh local id and the current Unix time.
	/// </summary>
	public infoEquipmentUnique AddEquipmentWeapon(string userCode, string weaponId, bool addSkill = false)
	{
		return this.AddEquipmentWeapon(userCode, (long)this.CreateUniqueId(), weaponId, 0, 0, EarthUtil.NowUnixTime(), addSkill);
	}

	public infoEquipmentUnique AddEquipmentWeapon(string weaponId, bool addSkill = false)
	{
		return this.AddEquipmentWeapon(null, weaponId, addSkill);
	}

	/// <summary>
	/// buildup is applied only when positive, and only after the weapon was added.
	/// </summary>
	public infoEquipmentUnique AddEquipmentWeapon(string weaponId, int buildup, bool addSkill = false)
	{
		infoEquipmentUnique weapon = this.AddEquipmentWeapon(weaponId, addSkill);
		if (weapon == null)
		{
			return null;
		}
		if (0 < buildup)
		{
			weapon.SetBuildup(buildup);
		}
		return weapon;
	}

	/// <summary>
	/// Ids that Equip.IsNone treats as empty only log a warning, and unknown ids do nothing.
	/// </summary>
	public void UpdEquipmentWeaponExp(string userCode, long uniqueId, int addExp)
	{
		infoEquipmentUnique equipmentWeapon = this.GetEquipmentWeapon(userCode, uniqueId);
		if (Equip.IsNone(eEQUIPMENT_PART.EQUIPMENT_WEAPON, uniqueId))
		{
			Equip.OutputWarning();
			return;
		}
		if (equipmentWeapon != null)
		{
			equipmentWeapon.AddExp(addExp);
		}
	}

	public void UpdEquipmentWeaponFavorite(string userCode, long uniqueId, int favorite)
	{
		infoEquipmentUnique equipmentWeapon = this.GetEquipmentWeapon(userCode, uniqueId);
		if (Equip.IsNone(eEQUIPMENT_PART.EQUIPMENT_WEAPON, uniqueId))
		{
			Equip.OutputWarning();
			return;
		}
		if (equipmentWeapon != null)
		{
			equipmentWeapon.favorite = favorite;
		}
	}

	/// <summary>
	/// Detaches first, then attaches. An orb already in the slot has its equip cleared and the slot
	/// emptied; a positive skillUniqueId is then placed in the slot and marked as equipped on this
	/// weapon. Passing 0 just empties the slot. slot indexes skillOrbIds without a range check, so
	/// it must be valid there.
	/// </summary>
	public void UpdEquipmentWeaponSkillOrb(string userCode, long uniqueId, int slot, eSKILL_CATEGORY skillUniqueCategory, long skillUniqueId)
	{
		userCode = this.GetUserCode(userCode);
		if (Equip.IsNone(eEQUIPMENT_PART.EQUIPMENT_WEAPON, uniqueId))
		{
			Equip.OutputWarning();
			return;
		}
		infoEquipmentUnique equipmentWeapon = this.GetEquipmentWeapon(userCode, uniqueId);
		if (equipmentWeapon != null)
		{
			if (equipmentWeapon.skillOrbIds[slot] > 0L)
			{
				this.UpdSkillOrbEquip(userCode, equipmentWeapon.skillOrbCategorys[slot], equipmentWeapon.skillOrbIds[slot], eEQUIPMENT_PART.EQUIPMENT_WEAPON, 0L);
				equipmentWeapon.SetSkillOrb(slot, eSKILL_CATEGORY.NONE, 0L);
			}
			if (skillUniqueId > 0L)
			{
				equipmentWeapon.SetSkillOrb(slot, skillUniqueCategory, skillUniqueId);
				this.UpdSkillOrbEquip(userCode, skillUniqueCategory, skillUniqueId, eEQUIPMENT_PART.EQUIPMENT_WEAPON, uniqueId);
			}
		}
	}

	public void UpdEquipmentWeaponSkillOrb(long uniqueId, int slot, eSKILL_CATEGORY skillUniqueCategory, long skillUniqueId)
	{
		this.UpdEquipmentWeaponSkillOrb(null, uniqueId, slot, skillUniqueCategory, skillUniqueId);
	}

	/// <summary>
	/// Before removal, every slot's orb is marked unequipped. Empty slots are harmless because
	/// GetSkillOrb returns null for ids of 0 or less. The orbs themselves stay in their tables.
	/// </summary>
	public void DelEquipmentWeapon(string userCode, long uniqueId)
	{
		userCode = this.GetUserCode(userCode);
		if (Equip.IsNone(eEQUIPMENT_PART.EQUIPMENT_WEAPON, uniqueId))
		{
			Equip.OutputWarning();
			return;
		}
		Dictionary<long, infoEquipmentUnique> userEquipWeapons = this.GetUserEquipWeapons(userCode, eEQUIPMENT_PART.EQUIPMENT_WEAPON);
		if (userEquipWeapons != null && userEquipWeapons.ContainsKey(uniqueId))
		{
			infoEquipmentUnique weapon = userEquipWeapons[uniqueId];
			if (weapon != null)
			{
				int slotCount = weapon.skillOrbCategorys.Length;
				for (int i = 0; i < slotCount; i++)
				{
					this.UpdSkillOrbEquip(userCode, weapon.skillOrbCategorys[i], weapon.skillOrbIds[i], eEQUIPMENT_PART.EQUIPMENT_WEAPON, 0L);
				}
			}
			userEquipWeapons.Remove(uniqueId);
		}
	}

	public void DelEquipmentWeapon(long uniqueId)
	{
		this.DelEquipmentWeapon(null, uniqueId);
	}

	/// <summary>
	/// Same as GetEquipmentWeapons but for one protector part, filtering on protector rarity minus
	/// one.
	/// </summary>
	public List<infoEquipmentUnique> GetEquipmentProtectors(string userCode, eEQUIPMENT_PART part, infoSort sort = null)
	{
		userCode = this.GetUserCode(userCode);
		List<infoEquipmentUnique> list = new List<infoEquipmentUnique>();
		foreach (infoEquipmentUnique protector in this.GetUserEquipProtectors(userCode, part).Values)
		{
			if (protector != null)
			{
				if (protector.mEquipment.category == 21)
				{
					continue;
				}
				if (sort != null)
				{
					if (!sort.GetFilter((eITEMSORTFILTER)(protector.mEquipmentProtector.rare - 1)))
					{
						continue;
					}
				}
				list.Add(protector);
			}
		}
		if (sort != null)
		{
			this.iSortEquipment(list, sort.GetSortRule());
		}
		return list;
	}

	/// <summary>
	/// Mirrors GetEquipmentWeapon: empty ids give Equip's placeholder for the part, and unknown ids
	/// give null.
	/// </summary>
	public infoEquipmentUnique GetEquipmentProtector(string userCode, eEQUIPMENT_PART uniquePart, long uniqueId)
	{
		userCode = this.GetUserCode(userCode);
		if (Equip.IsNone(uniquePart, uniqueId))
		{
			return Equip.GetNoneUnique(uniquePart);
		}
		Dictionary<long, infoEquipmentUnique> userEquipProtectors = this.GetUserEquipProtectors(userCode, uniquePart);
		if (userEquipProtectors != null && userEquipProtectors.ContainsKey(uniqueId))
		{
			return userEquipProtectors[uniqueId];
		}
		return null;
	}

	/// <summary>
	/// Same flow as the full AddEquipmentWeapon, but protectors carry at most two initial skills,
	/// placed in slots 0 and 1. The UI notice passes STANDARD_WEAPON as the category for protectors
	/// too.
	/// </summary>
	public infoEquipmentUnique AddEquipmentProtector(string userCode, long uniqueId, string protectorId, eEQUIPMENT_PART part, int exp, int favorite, long lastAvailableDt, bool addSkill = false)
	{
		userCode = this.GetUserCode(userCode);
		if (userCode != this.GetUserCode(null))
		{
			addSkill = true;
		}
		infoEquipmentUnique protector = new infoEquipmentUnique(false, uniqueId, protectorId, part, exp, favorite, 0L, 0L, 0L, 0L, 0L, 0L, lastAvailableDt);
		if (protector.mEquipmentProtector == null)
		{
			return null;
		}
		if (addSkill)
		{
			if (!string.IsNullOrEmpty(protector.mEquipmentProtector.initialSkillId))
			{
				infoSkillOrb skillOrb = this.AddSkillOrb(userCode, protector.mEquipmentProtector.initialSkillId);
				skillOrb.SetLevel(protector.mEquipmentProtector.initialSkillLevel);
				protector.SetSkillOrb(0, skillOrb.uniqueCategory, skillOrb.uniqueId);
				skillOrb.SetEquip(protector.uniquePart, protector.uniqueId);
			}
			if (!string.IsNullOrEmpty(protector.mEquipmentProtector.initialSkillId2))
			{
				infoSkillOrb skillOrb = this.AddSkillOrb(userCode, protector.mEquipmentProtector.initialSkillId2);
				skillOrb.SetLevel(protector.mEquipmentProtector.initialSkillLevel2);
				protector.SetSkillOrb(1, skillOrb.uniqueCategory, skillOrb.uniqueId);
				skillOrb.SetEquip(protector.uniquePart, protector.uniqueId);
			}
		}
		Dictionary<long, infoEquipmentUnique> userEquipProtectors = this.GetUserEquipProtectors(userCode, protector.uniquePart);
		if (!userEquipProtectors.ContainsKey(protector.uniqueId))
		{
			userEquipProtectors.Add(protector.uniqueId, protector);
		}
		else
		{
			// A duplicate id logs the code, part, unique id, protector id, stack trace and session
			// log to the same file name as the weapon path, then returns null.
			string path = ExternalUtil.CreateFullpath("scatterEffectErr", eLOAD_PATH.EXTERNAL, false);
			string errorLog = string.Concat(new object[]
			{
				"userCode[",
				userCode,
				"]へ 装備部位[",
				protector.uniquePart,
				"] UniqueId[",
				protector.uniqueId,
				"] protectorId[",
				protectorId,
				"] が多重に追加されています。"
			});
			errorLog += "■STACKTRACE■\n";
			errorLog += System.Environment.StackTrace;
			errorLog += "\n";
			errorLog += "//---------------------------------------------\n■SESSION LOG■\n";
			errorLog += SingletonMonoBehaviour<SessionMng>.instance.GetOutputText();
			SystemUtil.CreateTextFile(path, errorLog, FileMode.OpenOrCreate);
			return null;
		}
		if (userCode == this.GetUserCode(null))
		{
			this.OnChangeItemCount(protectorId, this.CountItem(protectorId), eITEMCATEGORY.STANDARD_WEAPON);
		}
		if (userCode == this.m_currentUser.userCode)
		{
			entityUser user = this.GetUser();
			user.AddReferenceBookEquipment(protector.mEquipment, ReferenceBook.eSTATE.DISCOVERY);
		}
		return protector;
	}

	public infoEquipmentUnique AddEquipmentProtector(string userCode, string protectorId, eEQUIPMENT_PART part, bool addSkill = false)
	{
		return this.AddEquipmentProtector(userCode, (long)this.CreateUniqueId(), protectorId, part, 0, 0, EarthUtil.NowUnixTime(), addSkill);
	}

	public infoEquipmentUnique AddEquipmentProtector(string protectorId, eEQUIPMENT_PART part, bool addSkill = false)
	{
		return this.AddEquipmentProtector(null, protectorId, part, addSkill);
	}

	/// <summary>
	/// Goes through the singleton accessor rather than this; buildup is applied only when positive.
	/// </summary>
	public infoEquipmentUnique AddEquipmentProtector(string protectorId, eEQUIPMENT_PART part, int buildup, bool addSkill = false)
	{
		infoEquipmentUnique protector = SingletonMonoBehaviour<dbUser>.instance.AddEquipmentProtector(protectorId, part, addSkill);
		if (protector == null)
		{
			return null;
		}
		if (0 < buildup)
		{
			protector.SetBuildup(buildup);
		}
		return protector;
	}

	public void UpdEquipmentProtectorExp(string userCode, eEQUIPMENT_PART uniquePart, long uniqueId, int addExp)
	{
		infoEquipmentUnique equipmentProtector = this.GetEquipmentProtector(userCode, uniquePart, uniqueId);
		if (Equip.IsNone(uniquePart, uniqueId))
		{
			Equip.OutputWarning();
			return;
		}
		if (equipmentProtector != null)
		{
			equipmentProtector.AddExp(addExp);
		}
	}

	public void UpdEquipmentProtectorFavorite(string userCode, eEQUIPMENT_PART uniquePart, long uniqueId, int favorite)
	{
		infoEquipmentUnique equipmentProtector = this.GetEquipmentProtector(userCode, uniquePart, uniqueId);
		if (Equip.IsNone(uniquePart, uniqueId))
		{
			Equip.OutputWarning();
			return;
		}
		if (equipmentProtector != null)
		{
			equipmentProtector.favorite = favorite;
		}
	}

	/// <summary>
	/// Same detach-then-attach order as the weapon version, with uniquePart recorded on the orb.
	/// </summary>
	public void UpdEquipmentProtectorSkillOrb(string userCode, eEQUIPMENT_PART uniquePart, long uniqueId, int slot, eSKILL_CATEGORY skillUniqueCategory, long skillUniqueId)
	{
		userCode = this.GetUserCode(userCode);
		if (Equip.IsNone(uniquePart, uniqueId))
		{
			Equip.OutputWarning();
			return;
		}
		infoEquipmentUnique equipmentProtector = this.GetEquipmentProtector(userCode, uniquePart, uniqueId);
		if (equipmentProtector != null)
		{
			if (equipmentProtector.skillOrbIds[slot] > 0L)
			{
				this.UpdSkillOrbEquip(userCode, equipmentProtector.skillOrbCategorys[slot], equipmentProtector.skillOrbIds[slot], uniquePart, 0L);
				equipmentProtector.SetSkillOrb(slot, eSKILL_CATEGORY.NONE, 0L);
			}
			if (skillUniqueId > 0L)
			{
				equipmentProtector.SetSkillOrb(slot, skillUniqueCategory, skillUniqueId);
				this.UpdSkillOrbEquip(userCode, skillUniqueCategory, skillUniqueId, uniquePart, uniqueId);
			}
		}
	}

	public void UpdEquipmentProtectorSkillOrb(eEQUIPMENT_PART uniquePart, long uniqueId, int slot, eSKILL_CATEGORY skillUniqueCategory, long skillUniqueId)
	{
		this.UpdEquipmentProtectorSkillOrb(null, uniquePart, uniqueId, slot, skillUniqueCategory, skillUniqueId);
	}

	/// <summary>
	/// Marks every slot's orb unequipped under the protector's own part, then removes the
	/// protector; the orbs stay in their tables.
	/// </summary>
	public void DelEquipmentProtector(string userCode, eEQUIPMENT_PART uniquePart, long uniqueId)
	{
		userCode = this.GetUserCode(userCode);
		if (Equip.IsNone(uniquePart, uniqueId))
		{
			Equip.OutputWarning();
			return;
		}
		Dictionary<long, infoEquipmentUnique> userEquipProtectors = this.GetUserEquipProtectors(userCode, uniquePart);
		if (userEquipProtectors != null && userEquipProtectors.ContainsKey(uniqueId))
		{
			infoEquipmentUnique protector = userEquipProtectors[uniqueId];
			if (protector != null)
			{
				int slotCount = protector.skillOrbCategorys.Length;
				for (int i = 0; i < slotCount; i++)
				{
					this.UpdSkillOrbEquip(userCode, protector.skillOrbCategorys[i], protector.skillOrbIds[i], protector.uniquePart, 0L);
				}
			}
			userEquipProtectors.Remove(uniqueId);
		}
	}

	/// <summary>
	/// Dispatches by part to the weapon or protector getter; waist and any other value give null.
	/// </summary>
	public infoEquipmentUnique GetEquipment(string userCode, eEQUIPMENT_PART part, long uniqueId)
	{
		switch (part)
		{
		case eEQUIPMENT_PART.EQUIPMENT_WEAPON:
			return SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(userCode, uniqueId);
		case eEQUIPMENT_PART.EQUIPMENT_PROTECTOR_HEAD:
		case eEQUIPMENT_PART.EQUIPMENT_PROTECTOR_UPPER:
		case eEQUIPMENT_PART.EQUIPMENT_PROTECTOR_ARM:
		case eEQUIPMENT_PART.EQUIPMENT_PROTECTOR_LOWER:
		case eEQUIPMENT_PART.EQUIPMENT_PROTECTOR_LEG:
			return SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(userCode, part, uniqueId);
		default:
			return null;
		}
	}

	/// <summary>
	/// For every cached entity, removes the weapon, protector and orb tables of every code except
	/// the current user's own. Keys are gathered first and removed after each loop, because
	/// removing from a Dictionary during foreach throws InvalidOperationException. Clearing each
	/// value list inside the loop is allowed, since it does not change the dictionary itself.
	/// </summary>
	public void ClearOthersData()
	{
		string userCode = this.m_currentUser.userCode;
		foreach (var cacheEntry in this.m_cache)
		{
			Dictionary<string, List<Dictionary<long, infoEquipmentUnique>>> equipmentWeapons = cacheEntry.Value.equipmentWeapons;
			List<string> otherWeaponCodes = new List<string>();
			foreach (var weaponEntry in equipmentWeapons)
			{
				if (weaponEntry.Key != userCode)
				{
					otherWeaponCodes.Add(weaponEntry.Key);
					weaponEntry.Value.Clear();
				}
			}
			int otherWeaponCodeCount = otherWeaponCodes.Count;
			for (int i = 0; i < otherWeaponCodeCount; i++)
			{
				equipmentWeapons.Remove(otherWeaponCodes[i]);
			}
			Dictionary<string, List<Dictionary<long, infoEquipmentUnique>>> equipmentProtectors = cacheEntry.Value.equipmentProtectors;
			List<string> otherProtectorCodes = new List<string>();
			foreach (var protectorEntry in equipmentProtectors)
			{
				if (protectorEntry.Key != userCode)
				{
					otherProtectorCodes.Add(protectorEntry.Key);
					protectorEntry.Value.Clear();
				}
			}
			int otherProtectorCodeCount = otherProtectorCodes.Count;
			for (int j = 0; j < otherProtectorCodeCount; j++)
			{
				equipmentProtectors.Remove(otherProtectorCodes[j]);
			}
			Dictionary<string, List<Dictionary<long, infoSkillOrb>>> skillOrbs = cacheEntry.Value.skillOrbs;
			List<string> otherSkillOrbCodes = new List<string>();
			foreach (var skillOrbEntry in skillOrbs)
			{
				if (skillOrbEntry.Key != userCode)
				{
					otherSkillOrbCodes.Add(skillOrbEntry.Key);
					skillOrbEntry.Value.Clear();
				}
			}
			int otherSkillOrbCodeCount = otherSkillOrbCodes.Count;
			for (int k = 0; k < otherSkillOrbCodeCount; k++)
			{
				skillOrbs.Remove(otherSkillOrbCodes[k]);
			}
		}
	}

	/// <summary>
	/// Rank is derived from the held rank points on each call rather than stored.
	/// </summary>
	public entityRank GetRank()
	{
		return SingletonMonoBehaviour<dbRank>.instance.GetRank(this.GetRankPoint());
	}

	/// <summary>
	/// When no rank matches, this reads as rank 1.
	/// </summary>
	public int GetRankNum()
	{
		entityRank rank = this.GetRank();
		return (rank == null) ? 1 : rank.rank;
	}

	public int GetRankPoint()
	{
		return this.CountItemItems("ITMG0004");
	}

	/// <summary>
	/// Points still needed: the next_point of the current rank's entry minus the points held.
	/// Example: next_point 500 with 420 held gives 80. Returns 0 when either lookup fails.
	/// </summary>
	public int GetNextRankPoint()
	{
		entityRank rank = this.GetRank();
		if (rank == null)
		{
			return 0;
		}
		entityRank rankByNum = SingletonMonoBehaviour<dbRank>.instance.GetRank2(rank.rank);
		if (rankByNum == null)
		{
			return 0;
		}
		return rankByNum.next_point - this.GetRankPoint();
	}

	/// <summary>
	/// False when no rank matches.
	/// </summary>
	public bool IsRankMax()
	{
		entityRank rank = this.GetRank();
		return rank != null && rank.rank == SingletonMonoBehaviour<dbRank>.instance.MAX_VALUE;
	}

	/// <summary>
	/// Always false at max rank; otherwise true when addPoint reaches the remaining gap, so adding
	/// exactly the gap counts as a rank up.
	/// </summary>
	public bool IsRankUpWhenAdded(int addPoint)
	{
		return !this.IsRankMax() && addPoint >= this.GetNextRankPoint();
	}

	public int GetStaminaMax()
	{
		entityRank rank = this.GetRank();
		return (rank == null) ? 0 : rank.staminaMax;
	}

	/// <summary>
	/// Clamps an addition so the total stops at the top rank's point value. Example: top rank at
	/// 10000 with 9900 held; adding 500 gives totalPoint 10400, so 500 + 10000 - 10400 = 100.
	/// </summary>
	public int AddableRankPoint(int add_point)
	{
		// If the total still falls in a lower rank, add_point comes back unchanged.
		int totalPoint = add_point + this.GetRankPoint();
		entityRank rank = SingletonMonoBehaviour<dbRank>.instance.GetRank(totalPoint);
		if (rank != null && rank.rank == SingletonMonoBehaviour<dbRank>.instance.MAX_VALUE)
		{
			add_point = add_point + rank.point - totalPoint;
		}
		return add_point;
	}

	/// <summary>
	/// An empty text fills defaults. Otherwise the text is split at userFlags.NesLen(): the first
	/// part goes to the flags and the rest to the works, the same order SaveGeneralText writes
	/// them.
	/// </summary>
	public void LoadGeneralText(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			// All flags are turned off first, then the listed ones are turned on.
			this.userFlags.FlagAll(false);
			this.userFlags.Set(eFLAGID.CONFIG_GOOGLEPLAY, true);
			this.userFlags.Set(eFLAGID.CONFIG_PUSH_STAMINA, true);
			this.userFlags.Set(eFLAGID.CONFIG_PUSH_PRODUCT, true);
			this.userFlags.Set(eFLAGID.CONFIG_PUSH_EVENT, true);
			this.userFlags.Set(eFLAGID.CONFIG_PUSH_KIRAKIRA, true);
			this.userFlags.Set(eFLAGID.RABBIT_GROWTREE, true);
			this.userFlags.Set(eFLAGID.SORTSCENE_BREAKUP_WEAPON, true);
			this.userFlags.Set(eFLAGID.SORTSCENE_BREAKUP_PROTECTOR, true);
			this.userFlags.Set(eFLAGID.SORTSCENE_SKILL_BASE_WEAPON, true);
			this.userFlags.Set(eFLAGID.SORTSCENE_SKILL_BASE_PROTECTOR, true);
			this.userFlags.Set(eFLAGID.SORTSCENE_SKILL_SET_WEAPON, true);
			// Turns on offsets 1 to 5 in each of 28 blocks of 7 flags after
			// SORTSCENE_HOME_EQUIP_WEAPON. Block 0 sets offsets 1 to 5 and block 1 sets offsets 8
			// to 12; offsets 0 and 6 of every block stay off.
			for (int i = 0; i < 28; i++)
			{
				for (int j = 1; j <= 5; j++)
				{
					this.userFlags.Set(eFLAGID.SORTSCENE_HOME_EQUIP_WEAPON + 7 * i + j, true);
				}
			}
			this.userFlags.Set(eFLAGID.HELP_DEF_MISSION, true);
			this.userFlags.Set(eFLAGID.HALT_CARD_REFLESH, true);
			this.userFlags.Set(eFLAGID.SPED_TEXT_SKIP, true);
			// All works start at 0, then both volume works are set to 255.
			this.userWorks.FlagAll(0);
			this.userWorks.Set(eWORKID.CONFIG_VOLUME_BGM, 255);
			this.userWorks.Set(eWORKID.CONFIG_VOLUME_SE, 255);
			entityHardWare hardWare = SingletonMonoBehaviour<dbHardWare>.instance.Get();
			// A negative initGraphicsLevel makes the code pick a level from the core count and the
			// maximum CPU clock.
			if (hardWare.initGraphicsLevel < 0)
			{
				bool readFailed = false;
				float cpuClockGHz = 0f;
				// The Linux cpufreq file gives the maximum frequency in kHz; multiplying by 0.001
				// twice turns it into GHz, so 2000000 becomes 2.0. Any failure to open, read or
				// parse sets readFailed.
				FileInfo fileInfo = new FileInfo("/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq");
				try
				{
					using (StreamReader streamReader = new StreamReader(fileInfo.OpenRead()))
					{
						string maxFreqText = streamReader.ReadToEnd();
						cpuClockGHz = (float)int.Parse(maxFreqText) * 0.001f * 0.001f;
					}
				}
				catch (Exception)
				{
					readFailed = true;
				}
				if (!readFailed)
				{
					// Two cores or fewer give level 0 below the C2 threshold and level 1
					// otherwise. Up to four cores give 2, 1 or 0 by the C4 thresholds. More cores
					// give 2 at or above the C8 threshold and 1 otherwise. Thresholds missing from
					// the master read as 0, which yields the top level of each branch.
					if (SystemInfo.processorCount <= 2)
					{
						if (cpuClockGHz < SingletonMonoBehaviour<dbVariableMast>.instance.GetFloat("GRAPHICS_LV1_THRESHOLD_CPU_CLOCK_C2", 0f))
						{
							this.userWorks.Set(eWORKID.CONFIG_GRAPHICS_LEVEL, 0);
						}
						else
						{
							this.userWorks.Set(eWORKID.CONFIG_GRAPHICS_LEVEL, 1);
						}
					}
					else if (SystemInfo.processorCount <= 4)
					{
						if (cpuClockGHz >= SingletonMonoBehaviour<dbVariableMast>.instance.GetFloat("GRAPHICS_LV2_THRESHOLD_CPU_CLOCK_C4", 0f))
						{
							this.userWorks.Set(eWORKID.CONFIG_GRAPHICS_LEVEL, 2);
						}
						else if (cpuClockGHz >= SingletonMonoBehaviour<dbVariableMast>.instance.GetFloat("GRAPHICS_LV1_THRESHOLD_CPU_CLOCK_C4", 0f))
						{
							this.userWorks.Set(eWORKID.CONFIG_GRAPHICS_LEVEL, 1);
						}
						else
						{
							this.userWorks.Set(eWORKID.CONFIG_GRAPHICS_LEVEL, 0);
						}
					}
					else if (cpuClockGHz >= SingletonMonoBehaviour<dbVariableMast>.instance.GetFloat("GRAPHICS_LV2_THRESHOLD_CPU_CLOCK_C8", 0f))
					{
						this.userWorks.Set(eWORKID.CONFIG_GRAPHICS_LEVEL, 2);
					}
					else
					{
						this.userWorks.Set(eWORKID.CONFIG_GRAPHICS_LEVEL, 1);
					}
				}
				else if (SystemInfo.processorCount <= 2)
				{
					this.userWorks.Set(eWORKID.CONFIG_GRAPHICS_LEVEL, 0);
				}
				else
				{
					this.userWorks.Set(eWORKID.CONFIG_GRAPHICS_LEVEL, 1);
				}
			}
			else
			{
				this.userWorks.Set(eWORKID.CONFIG_GRAPHICS_LEVEL, hardWare.initGraphicsLevel);
			}
			this.userWorks.Set(eWORKID.SORTSCENE_HOME_EQUIP_WEAPON, 8);
			this.userWorks.Set(eWORKID.SORTSCENE_HOME_EQUIP_PROTECTOR, 9);
			this.userWorks.Set(eWORKID.SORTSCENE_TOOL_WEAPON, 8);
			this.userWorks.Set(eWORKID.SORTSCENE_TOOL_PROTECTOR, 9);
			this.userWorks.Set(eWORKID.SORTSCENE_TOOL_SKILL, 7);
			this.userWorks.Set(eWORKID.SORTSCENE_TOOL_TOOL, 6);
			this.userWorks.Set(eWORKID.SORTSCENE_BUILDUP_WEAPON_BASE, 8);
			this.userWorks.Set(eWORKID.SORTSCENE_BUILDUP_WEAPON_MATERIAL, 8);
			this.userWorks.Set(eWORKID.SORTSCENE_BUILDUP_PROTECTOR_BASE, 9);
			this.userWorks.Set(eWORKID.SORTSCENE_BUILDUP_PROTECTOR_MATERIAL, 9);
			this.userWorks.Set(eWORKID.SORTSCENE_BREAKUP_WEAPON, 8);
			this.userWorks.Set(eWORKID.SORTSCENE_BREAKUP_PROTECTOR, 9);
			this.userWorks.Set(eWORKID.SORTSCENE_SKILL_BASE_WEAPON, 8);
			this.userWorks.Set(eWORKID.SORTSCENE_SKILL_BASE_PROTECTOR, 9);
			this.userWorks.Set(eWORKID.SORTSCENE_SKILL_BASE_SKILL, 7);
			this.userWorks.Set(eWORKID.SORTSCENE_SKILL_SET, 7);
			this.userWorks.Set(eWORKID.SORTSCENE_SKILL_SET_WEAPON, 8);
			this.userWorks.Set(eWORKID.SORTSCENE_SKILL_MATERIAL, 7);
			this.userWorks.Set(eWORKID.SORTSCENE_EVOLVE_BASE_WEAPON, 8);
			this.userWorks.Set(eWORKID.SORTSCENE_EVOLVE_BASE_PROTECTOR, 9);
			this.userWorks.Set(eWORKID.SORTSCENE_EVOLVE_MATERIAL_WEAPON, 8);
			this.userWorks.Set(eWORKID.SORTSCENE_EVOLVE_MATERIAL_PROTECTOR, 9);
			this.userWorks.Set(eWORKID.SORTSCENE_SELL_WEAPON, 8);
			this.userWorks.Set(eWORKID.SORTSCENE_SELL_PROTECTOR, 9);
			this.userWorks.Set(eWORKID.SORTSCENE_SELL_SKILL, 7);
			this.userWorks.Set(eWORKID.SORTSCENE_SELL_TOOL, 6);
			this.userWorks.Set(eWORKID.SORTSCENE_MISSION_TOOL, 6);
			this.userWorks.Set(eWORKID.SORTSCENE_MISSION_FOOD, 6);
		}
		else
		{
			// Substring throws ArgumentOutOfRangeException when the text is shorter than NesLen(),
			// so a non-empty text must hold at least the full flag part.
			this.userFlags.Setup(text.Substring(0, this.userFlags.NesLen()));
			this.userWorks.Setup(text.Substring(this.userFlags.NesLen()));
		}
	}

	/// <summary>
	/// Writes only when flags or works changed. The change markers are reset before the hex strings
	/// are built and handed to SessionMng, flags first and works second.
	/// </summary>
	public void SaveGeneralText()
	{
		if (this.userFlags.IsChange() || this.userWorks.IsChange())
		{
			this.userFlags.ResetChange();
			this.userWorks.ResetChange();
			string text = this.userFlags.ToHexString();
			text += this.userWorks.ToHexString();
			SingletonMonoBehaviour<SessionMng>.instance.UserSaveGeneralText(text);
		}
	}

	/// <summary>
	/// Does nothing until the nguiMng singleton exists and reports isInit. ITMG0006 refreshes the
	/// stamina display and ITMG0008 calls Kirakira.Update. ITMG0001, ITMG0002 and ITMG0004 push
	/// count to the GOLD, GEM and RANK counters with true as the last argument. Other ids touch no
	/// UI.
	/// </summary>
	private void OnChangeItemCount(string id, int count, eITEMCATEGORY category)
	{
		if (!nguiMng.IsNULL && SingletonMonoBehaviour<nguiMng>.IsInstance() && SingletonMonoBehaviour<nguiMng>.instance.isInit)
		{
			if (id == "ITMG0006")
			{
				euiTopStamina scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStamina>();
				if (scene != null)
				{
					scene.SyncValue(true);
					return;
				}
			}
			else if (id == "ITMG0008")
			{
				Earth.TopUI.Kirakira.Update();
				return;
			}
			else if (id == "ITMG0001")
			{
				euiTopStatus statusScene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
				if (statusScene != null)
				{
					statusScene.ChangeCount(euiScatterEffect.eTYPE.GOLD, count, true);
					return;
				}
			}
			else if (id == "ITMG0002")
			{
				euiTopStatus statusScene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
				if (statusScene != null)
				{
					statusScene.ChangeCount(euiScatterEffect.eTYPE.GEM, count, true);
					return;
				}
			}
			else if (id == "ITMG0004")
			{
				euiTopStatus statusScene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
				if (statusScene != null)
				{
					statusScene.ChangeCount(euiScatterEffect.eTYPE.RANK, count, true);
				}
			}
		}
	}

	/// <summary>
	/// Routes each server item by its master category. Standard weapons go to the weapon or
	/// protector import in SessionAPI.Util, and skill orbs are stored under the server's id with
	/// zero exp and favorite. Everything else becomes an AddItem delta of cnt stamped with the
	/// current time. The master lookup uses Item.GetItemId(itemId), and a null result throws when
	/// its category is read, so every entry must resolve.
	/// </summary>
	public void AddIdList(List<commUniqueItem> idList)
	{
		foreach (commUniqueItem uniqueItem in idList)
		{
			entityItem itemEntity = SingletonMonoBehaviour<dbItem>.instance.Get(Item.GetItemId(uniqueItem.itemId));
			switch ((eITEMCATEGORY)itemEntity.category)
			{
			case eITEMCATEGORY.STANDARD_WEAPON:
				if (SessionAPI.Util.IsWeapon(uniqueItem))
				{
					SessionAPI.Util.AddLocalItemFromCommUniqueItemWeapon(uniqueItem);
				}
				else
				{
					SessionAPI.Util.AddLocalItemFromCommUniqueItemProtector(uniqueItem);
				}
				break;
			case eITEMCATEGORY.SKILL_ORB:
				// Skill orbs keep the raw itemId as skillId rather than the GetItemId form used
				// for the master lookup; a uniqueId that is already stored returns the existing
				// orb unchanged.
				this.AddSkillOrb(null, uniqueItem.id, uniqueItem.itemId, 0, 0, uniqueItem.lastAvailableDt);
				break;
			default:
				this.AddItem(itemEntity.id, uniqueItem.cnt, 0L);
				break;
			}
		}
	}

	/// <summary>
	/// Single-entry form of AddIdList with the same routing and the same need for the id to resolve
	/// in the item master.
	/// </summary>
	public void AddIdList(commUniqueItem uniqueItem)
	{
		entityItem itemEntity = SingletonMonoBehaviour<dbItem>.instance.Get(Item.GetItemId(uniqueItem.itemId));
		switch ((eITEMCATEGORY)itemEntity.category)
		{
		case eITEMCATEGORY.STANDARD_WEAPON:
			if (SessionAPI.Util.IsWeapon(uniqueItem))
			{
				SessionAPI.Util.AddLocalItemFromCommUniqueItemWeapon(uniqueItem);
			}
			else
			{
				SessionAPI.Util.AddLocalItemFromCommUniqueItemProtector(uniqueItem);
			}
			break;
		case eITEMCATEGORY.SKILL_ORB:
			this.AddSkillOrb(null, uniqueItem.id, uniqueItem.itemId, 0, 0, uniqueItem.lastAvailableDt);
			break;
		default:
			this.AddItem(itemEntity.id, uniqueItem.cnt, 0L);
			break;
		}
	}
}
