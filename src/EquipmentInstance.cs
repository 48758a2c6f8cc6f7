/*
 * Holds one equipment piece, either a weapon or a protector, together with its skill slots, and
 * copies it into the user data store. InitDefaultData fills the id, level and default skills from
 * the weapon or protector table. AddToUnique, a coroutine that can also issue session calls, and
 * AddToUniqueNoSession then create or look up the user's unique record. They adjust its experience
 * toward level, register custom skills as skill orbs and attach them to the matching slots, and
 * finally keep the record in infoUnique.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class EquipmentInstance : BuildupItemInstance
{
	/// <summary>
	/// One entry per skill slot; a null entry means the slot has no skill.
	/// </summary>
	public SkillInstance[]	skills;
	public bool					isWeapon;
	public bool					isEmpty		= true;			//装備なし
	public infoEquipmentUnique	infoUnique;							//アドバンスドモードのユニーク情報(適用時に保管する)

	/// <summary>
	/// The copy gets a new skills array, filled with each entry's Duplicate(); null entries stay
	/// null in the copy.
	/// </summary>
	public EquipmentInstance Duplicate()
	{
		var result			= new EquipmentInstance();
		result.isWeapon		= isWeapon;
		result.id			= id;
		result.level		= level;
		result.isEmpty		= isEmpty;
		result.infoUnique	= infoUnique;

		if ( skills != null )
		{
			var skillNum	= skills.Length;
			result.skills	= new SkillInstance[skillNum];
			for ( int idx = 0; idx < skillNum; ++idx )
			{
				if ( skills[idx] == null ) continue;
				result.skills[idx]	= skills[idx].Duplicate();
			}
		}
		return result;
	}

	public void InitDefaultData( string equipmentId, bool isWeapon )
	{
		this.isWeapon	= isWeapon;
		id				= equipmentId;
		infoUnique		= null;
		
		// When the id counts as no equipment, the method returns with skills and level left as
		// they were.
		isEmpty = Earth.Equip.IsNone( equipmentId );
		if ( isEmpty )
		{
			return;
		}

		if ( isWeapon )
		{
			//装備品
			skills = new SkillInstance[ GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX ];
			// For each slot whose table entry has no skill id, the method walks down the
			// buildupUnderId chain and takes the first lower stage that defines a skill in that
			// slot. For example, if stage B is built from A and B's slot 1 is empty while A's slot
			// 1 holds a skill, slot 1 receives A's skill and level. If no stage in the chain has
			// one, the slot stays null.
			entityEquipmentWeapon weaponInfo = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get( equipmentId );
			if ( weaponInfo != null )
			{
				level = weaponInfo.initialBuildup;
				for ( int skillIndex = 0; skillIndex < skills.Length; ++skillIndex )
				{
					if ( !System.String.IsNullOrEmpty( weaponInfo.initialSkillId[ skillIndex ] ) )
					{
						skills[skillIndex]	= new SkillInstance( weaponInfo.initialSkillId[ skillIndex ], weaponInfo.initialSkillLevel[ skillIndex ], false, 0 );
					}else{
						entityEquipmentWeapon mid = weaponInfo;
						while(!System.String.IsNullOrEmpty(mid.buildupUnderId) ){
							mid = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get( mid.buildupUnderId );
							
							if ( !System.String.IsNullOrEmpty( mid.initialSkillId[ skillIndex ] ) )
							{
								skills[skillIndex]	= new SkillInstance( mid.initialSkillId[ skillIndex ], mid.initialSkillLevel[ skillIndex ], false, 0 );
								break;	//みつけた
							}
						}
					}
				}
			}
		}
		else
		{
			//防具
			skills = new SkillInstance[ GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX ];
			eEQUIPMENT_PART protectorPart	= SingletonMonoBehaviour<dbEquipmentProtectors>.instance.GetPart( equipmentId );
			entityEquipmentProtectors protectorInfo	= SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get( equipmentId, protectorPart );
			if ( protectorInfo != null )
			{
				level	= protectorInfo.initialBuildup;
				// Protectors define only two skills, so the loop below fills at most slots 0 and
				// 1; any further slots stay null.
				string[] initialSkillId			= { protectorInfo.initialSkillId, protectorInfo.initialSkillId2 };
				int[] initialSkillLevel	= { protectorInfo.initialSkillLevel, protectorInfo.initialSkillLevel2 };

				for ( int skillIndex = 0, skillNum = initialSkillId.Length; skillIndex < skillNum; ++skillIndex )
				{
					if ( !System.String.IsNullOrEmpty( initialSkillId[ skillIndex ] ) )
					{
						skills[skillIndex]	= new SkillInstance( initialSkillId[ skillIndex ], initialSkillLevel[ skillIndex ], false, 0 );
					}else{
						entityEquipmentProtectors mid = protectorInfo;
						while(!System.String.IsNullOrEmpty(mid.buildupUnderId) ){
							mid = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get( mid.buildupUnderId, protectorPart );
							
							string[] initialSkillIdA			= { mid.initialSkillId, mid.initialSkillId2 };
							int[] initialSkillLevelA	= { mid.initialSkillLevel, mid.initialSkillLevel2 };
							
							
							if ( !System.String.IsNullOrEmpty( initialSkillIdA[ skillIndex ] ) )
							{
								skills[skillIndex]	= new SkillInstance( initialSkillIdA[ skillIndex ], initialSkillLevelA[ skillIndex ], false, 0 );
								break;	//みつけた
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// userId: 個体のサーバユーザーIDを指定
	/// </summary>
	public IEnumerator	AddToUnique( string userId, bool isLocalOnly=false )
	{
		if ( isEmpty )
		{
			//装備なし
			yield break;
		}

		// Equipment belonging to another user is always written only to local data.
		bool isMyself = ( userId == dbUser.instance.GetUserCode() );
		if ( !isMyself )
		{
			isLocalOnly = true;
		}

		infoEquipmentUnique  unique    = null;
		if ( isWeapon )
		{
			if ( isLocalOnly )
			{
				unique	= dbUser.instance.AddEquipmentWeapon( userId, id, false );
				// A negative level skips the adjustment. Otherwise CalcLevelOffsetExp turns the
				// gap between the record's buildup and this instance's level into an experience
				// offset.
				if ( ( unique != null ) && ( level >= 0 ) )
				{
					dbUser.instance.UpdEquipmentWeaponExp( userId, unique.uniqueId,	EarthUtil.CalcLevelOffsetExp( unique.buildup, level, unique.exp, unique.mExp ) );
				}
			}
		}
		else
		{
			if ( isLocalOnly )
			{
				unique	= dbUser.instance.AddEquipmentProtector( userId, id, SingletonMonoBehaviour<dbEquipmentProtectors>.instance.GetPart( id ), false );
				if ( ( unique != null ) && ( level >= 0 ) )
				{
					dbUser.instance.UpdEquipmentProtectorExp( userId, unique.uniquePart, unique.uniqueId,	EarthUtil.CalcLevelOffsetExp( unique.buildup, level, unique.exp, unique.mExp ) );
				}
			}
		}
		
		// When no unique record is available, nothing more is written and infoUnique keeps its
		// previous value.
		if ( unique == null )
		{
			yield break;
		}
		
		if ( skills != null )
		{
			int maxCount = skills.Length;
			for ( int idx = 0; idx < maxCount; ++idx )
			{
				SkillInstance skill = skills[idx];
				
				if ( skill != null )	//アドバンスドモードではスキル未装着もありえるため、スキル未装着のものはスキップ
				{
					// Only custom skills are registered as orbs; other non-null skills leave their
					// slot untouched.
					if ( !skill.isCustom )
					{
						continue;
					}
					infoSkillOrb uniqueSkill = null;
					if ( isLocalOnly )
					{
						// A uniqueId of zero or less creates a new orb from the skill id;
						// otherwise the orb is added under the given uniqueId. Either way, the
						// orb's experience is then shifted to match skill.level.
						if ( skill.uniqueId <= 0L )
						{
							uniqueSkill	= dbUser.instance.AddSkillOrb( userId, skill.id );
						}
						else
						{
							uniqueSkill	= dbUser.instance.AddSkillOrb( userId, skill.uniqueId, skill.id, 0, 0, 0L );
						}
						int offsetExp	= EarthUtil.CalcLevelOffsetExp( uniqueSkill.level, skill.level, uniqueSkill.exp, uniqueSkill.mExp );
						dbUser.instance.UpdSkillOrbExp( userId, uniqueSkill.uniqueCategory, uniqueSkill.uniqueId, offsetExp );
					}
					if ( isWeapon )
					{
						if ( isLocalOnly )
						{
							dbUser.instance.UpdEquipmentWeaponSkillOrb( userId, unique.uniqueId,
								idx, uniqueSkill.uniqueCategory, uniqueSkill.uniqueId );
						}
						else
						{
							// The session call numbers slots from 1, while the local updates use
							// the 0-based idx; index 0 is sent as slot 1.
							yield return SessionAPI.Regular.SetSkillOrb( unique.uniquePart, unique.uniqueId,
								idx + 1, uniqueSkill.uniqueCategory, uniqueSkill.uniqueId );
						}
					}
					else
					{
						if ( isLocalOnly )
						{
							dbUser.instance.UpdEquipmentProtectorSkillOrb( userId, unique.uniquePart, unique.uniqueId,
							                                              idx, uniqueSkill.uniqueCategory, uniqueSkill.uniqueId );
						}
						else
						{
							yield return SessionAPI.Regular.SetSkillOrb( unique.uniquePart, unique.uniqueId,
								idx + 1, uniqueSkill.uniqueCategory, uniqueSkill.uniqueId );
						}
					}
				}
				else
				{
					if(isLocalOnly)
					{
						// An empty slot in local-only mode unequips whatever orb the record holds
						// at that index and clears the slot.
						dbUser.instance.UpdSkillOrbEquip( userId, unique.skillOrbCategorys[idx], unique.skillOrbIds[idx], unique.uniquePart, 0 );
						unique.SetSkillOrb( idx, eSKILL_CATEGORY.NONE, 0 );
					}
				}
			}
		}

		infoUnique	= unique;
	}

	/// <summary>
	/// ネットワーク接続を行わないバージョン：userId: 個体のサーバユーザーIDを指定
	/// </summary>
	public void		AddToUniqueNoSession( string userId, bool isLocalOnly=false )
	{
		if ( isEmpty )
		{
			//装備なし
			return;
		}
		
		bool isMyself = ( userId == dbUser.instance.GetUserCode() );
		if ( !isMyself )
		{
			isLocalOnly = true;
		}
		
		infoEquipmentUnique  unique    = null;
		if ( isWeapon )
		{
			unique	= dbUser.instance.AddEquipmentWeapon( userId, id, false );
			if ( ( unique != null ) && ( level >= 0 ) )
			{
				dbUser.instance.UpdEquipmentWeaponExp( userId, unique.uniqueId,	EarthUtil.CalcLevelOffsetExp( unique.buildup, level, unique.exp, unique.mExp ) );
			}
		}
		else
		{
			unique	= dbUser.instance.AddEquipmentProtector( userId, id, SingletonMonoBehaviour<dbEquipmentProtectors>.instance.GetPart( id ), false );
			if ( ( unique != null ) && ( level >= 0 ) )
			{
				dbUser.instance.UpdEquipmentProtectorExp( userId, unique.uniquePart, unique.uniqueId,	EarthUtil.CalcLevelOffsetExp( unique.buildup, level, unique.exp, unique.mExp ) );
			}
		}
		
		if ( unique == null )
		{
			return;
		}
		
		if ( skills != null )
		{
			int maxCount = skills.Length;
			for ( int idx = 0; idx < maxCount; ++idx )
			{
				SkillInstance skill = skills[idx];
				if ( skill != null )	//アドバンスドモードではスキル未装着もありえるため、スキル未装着のものはスキップ
				{
					if ( !skill.isCustom )
					{
						continue;
					}
					infoSkillOrb uniqueSkill = null;
					if ( skill.uniqueId <= 0L )
					{
						uniqueSkill	= dbUser.instance.AddSkillOrb( userId, skill.id );
						
					}
					else
					{
						uniqueSkill	= dbUser.instance.AddSkillOrb( userId, skill.uniqueId, skill.id, 0, 0, 0L );
						
					}
					int offsetExp	= EarthUtil.CalcLevelOffsetExp( uniqueSkill.level, skill.level, uniqueSkill.exp, uniqueSkill.mExp );
					dbUser.instance.UpdSkillOrbExp( userId, uniqueSkill.uniqueCategory, uniqueSkill.uniqueId, offsetExp );
					if ( isWeapon )
					{
						dbUser.instance.UpdEquipmentWeaponSkillOrb( userId, unique.uniqueId,
						                                           idx, uniqueSkill.uniqueCategory, uniqueSkill.uniqueId );
					}
					else
					{
						dbUser.instance.UpdEquipmentProtectorSkillOrb( userId, unique.uniquePart, unique.uniqueId,
						                                              idx, uniqueSkill.uniqueCategory, uniqueSkill.uniqueId );
					}
				}
				else
				{
					if(false == Earth.Equip.IsNone( unique.uniquePart, unique.uniqueId ))
					{
						dbUser.instance.UpdSkillOrbEquip( userId, unique.skillOrbCategorys[idx], unique.skillOrbIds[idx], unique.uniquePart, 0 );
						unique.SetSkillOrb( idx, eSKILL_CATEGORY.NONE, 0 );
					}
				}
			}
		}
		
		infoUnique	= unique;
	}
}
