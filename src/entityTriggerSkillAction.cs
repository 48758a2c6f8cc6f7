/*
 * Holds one trigger skill action's settings and answers questions about them. SetFromRaw fills it
 * from a MessagePack record, scaling percent fields to fractions and folding the after-style
 * ranges into a plain range plus timing 1, as the JSON loader in dbTriggerSkillAction does.
 * Level-dependent values come from passing a base value and its max-level counterpart to
 * EarthUtil.CalcSkillLevelVal. The status checks look up statusId in the dbStatusChange singleton
 * and classify the result by its param value.
 */
using UnityEngine;

//--------------------------------------------------

public class entityTriggerSkillAction
{
	public string			id;
	public eSKILL_RANGE		range;
	/// <summary>
	/// 0 for ordinary actions and 1 for those loaded with an after-style range; see SetFromRaw.
	/// </summary>
	public int				timing;
	public eSKILL_KIND		skillKind;
	public float           hitRate;
	public float           maxLvHitRate;
	public ePHENOTYPE       target;
	public eSKILL_CONTENT   content;
	public string			statusId;
	public float           valueRate;
	public float           maxLvValueRate;
	public float           valueAdd;
	public float           maxLvValueAdd;
	public float           normalValueRate;
	public float           normalMaxLvValueRate;
	public float           normalValueAdd;
	public float           normalMaxLvValueAdd;
	public eTOLERANCE       element;
	public float           Widt;
	public int             minValue;
	public int             maxValue;
	public int             drawMiss;

	/// <summary>
	/// Indexed by the integer value of range in GetRangeName; the table has twelve entries.
	/// </summary>
	private static readonly string[]	RangeName = {
		"自分のみ",
		"仲間1人",
		"仲間全員",
		"仲間のいずれか",
		"敵1体",
		"敵全体",
		"敵のいずれか",
		"バトル全体",
		"バトル中のいずれか",
		"自分のみ",
		"仲間全員",
		"敵全体",
	};

	/// <summary>
	/// Unlike the JSON loader, no defaults apply here, so a raw max-level field of 0 stays 0 rather
	/// than taking the base value.
	/// </summary>
	public void SetFromRaw(cacheTriggerSkillAction_raw raw)
	{
		id					= raw.id;
		skillKind			= (eSKILL_KIND)raw.skillKind;
		hitRate				= raw.hitRate / 100.0f;
		maxLvHitRate		= raw.maxLvHitRate / 100.0f;
		target				= (ePHENOTYPE)raw.target;
		content				= (eSKILL_CONTENT)raw.content;
		statusId			= raw.statusId;
		valueRate			= raw.valueRate / 100.0f;
		maxLvValueRate		= raw.maxLvValueRate / 100.0f;
		valueAdd			= raw.valueAdd;
		maxLvValueAdd		= raw.maxLvValueAdd;
		normalValueRate		= raw.normalValueRate / 100.0f;
		normalMaxLvValueRate= raw.normalMaxLvValueRate / 100.0f;
		normalValueAdd		= raw.normalValueAdd;
		normalMaxLvValueAdd	= raw.normalMaxLvValueAdd;
		element				= (eTOLERANCE)raw.element;
		Widt				= raw.Widt;
		minValue			= (int)raw.minValue;
		maxValue			= (int)raw.maxValue;
		drawMiss			= (int)raw.drawMiss;

		// バトル全体はtimingが違う
		if( raw.range == (byte)eSKILL_RANGE.afterMyself ) {
			range = eSKILL_RANGE.myself;
			timing = 1;
		} else if( raw.range == (byte)eSKILL_RANGE.afterAllFriend ) {
			range = eSKILL_RANGE.allFriend;
			timing = 1;
		} else if( raw.range == (byte)eSKILL_RANGE.afterAllEnemy ) {
			range = eSKILL_RANGE.allEnemy;
			timing = 1;
		} else {
			range = (eSKILL_RANGE)raw.range;
			timing = 0;
		}
	}

	/// <summary>
	/// Each WithLevel method pairs a base field with its max-level counterpart. A JSON row that
	/// lacks the max-level field passes two equal values.
	/// </summary>
	public float GetValueAddWithLevel(int lv, int maxLv)
	{
		return EarthUtil.CalcSkillLevelVal(lv, valueAdd, maxLvValueAdd, maxLv);
	}

	public float GetValueRateWithLevel(int lv, int maxLv)
	{
		return EarthUtil.CalcSkillLevelVal(lv, valueRate, maxLvValueRate, maxLv);
	}

	public float GetNormalValueAddWithLevel(int lv, int maxLv)
	{
		return EarthUtil.CalcSkillLevelVal(lv, normalValueAdd, normalMaxLvValueAdd, maxLv);
	}

	public float GetNormalValueRateWithLevel(int lv, int maxLv)
	{
		return EarthUtil.CalcSkillLevelVal(lv, normalValueRate, normalMaxLvValueRate, maxLv);
	}

	public float GetHitRateWithLevel(int lv, int maxLv)
	{
		return EarthUtil.CalcSkillLevelVal(lv, hitRate, maxLvHitRate, maxLv);
	}

	// ダメージ技か
	public bool IsDamage()
	{
		// The placeholder action never counts as a damage action, whatever its skillKind.
		if( id == dbTriggerSkillAction.NoneID ) {
			return false;
		}

		if( skillKind == eSKILL_KIND.attack ) {
			return true;
		}

		if( skillKind == eSKILL_KIND.magic ) {
			return true;
		}

		if( skillKind == eSKILL_KIND.breath ) {
			return true;
		}

		return false;
	}

	// 回復技か
	public bool IsHeal()
	{
		if( skillKind == eSKILL_KIND.heal ) {
			return true;
		}

		if( skillKind == eSKILL_KIND.healItem ) {
			return true;
		}

		return false;
	}

	// 支援技か
	public bool IsSupport()
	{
		if( skillKind == eSKILL_KIND.support ) {
			return true;
		}

		if( skillKind == eSKILL_KIND.supportItem ) {
			return true;
		}

		return false;
	}

	// 効果ありのステータス変化か
	public bool IsEffectiveParam(bool up)
	{
		if( content == eSKILL_CONTENT.status ) {
			var entityStatusChange = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusId);
			if( entityStatusChange.param < 40 ) {
				if( valueAdd > 0.0f && up ) {
					return true;
				} else if( valueAdd < 0.0f && !up ) {
					return true;
				}
			}
		}

		return false;
	}

	// 効果ありのステータス変化か
	public bool IsEffectiveParam()
	{
		if( content == eSKILL_CONTENT.status ) {
			var entityStatusChange = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusId);
			if( entityStatusChange.param < 40 ) {
				return true;
			}
		}

		return false;
	}

	// 効果ありの行動妨害か
	public bool IsEffectiveAction()
	{
		if( content == eSKILL_CONTENT.status ) {
			var entityStatusChange = SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusId);
			// Params 40 to 48 inclusive count here, while IsEffectiveParam accepts only params
			// below 40, so the two checks never both hold for one status.
			if( entityStatusChange.param >= 40 && entityStatusChange.param <= 48 ) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Also accepts afterMyself and afterAllFriend, although entities built by the loaders shown
	/// store those as myself and allFriend.
	/// </summary>
	public bool IsRangeFriend()
	{
		if( range == eSKILL_RANGE.myself ){ return true; }
		if( range == eSKILL_RANGE.friend ){ return true; }
		if( range == eSKILL_RANGE.allFriend ){ return true; }
		if( range == eSKILL_RANGE.randFriend ){ return true; }
		if( range == eSKILL_RANGE.afterMyself ){ return true; }
		if( range == eSKILL_RANGE.afterAllFriend ){ return true; }

		return false;
	}

	public bool IsRangeEnemy()
	{
		if( range == eSKILL_RANGE.enemy ){ return true; }
		if( range == eSKILL_RANGE.allEnemy ){ return true; }
		if( range == eSKILL_RANGE.randEnemy ){ return true; }
		if( range == eSKILL_RANGE.afterAllEnemy ){ return true; }

		return false;
	}

	/// <summary>
	/// allEnemy and allFriend count as well as all, so a folded after-style range still passes this
	/// check.
	/// </summary>
	public bool IsRangeAll()
	{
		if( range == eSKILL_RANGE.all ){ return true; }
		if( range == eSKILL_RANGE.allEnemy ){ return true; }
		if( range == eSKILL_RANGE.allFriend ){ return true; }
		if( range == eSKILL_RANGE.afterAllFriend ){ return true; }
		if( range == eSKILL_RANGE.afterAllEnemy ){ return true; }

		return false;
	}

	public string GetRangeName()
	{
		// A range whose integer value is outside 0 to 11 throws IndexOutOfRangeException.
		return RangeName[(int)range];
	}
}
