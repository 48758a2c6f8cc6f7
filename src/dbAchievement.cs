/*
 * Turns achievement rows, read either from JSON-style dictionaries or from raw records, into
 * entityAchievement objects and records each one's id through AddIDList.
 * GetEntityArrayFromClearType then scans the inherited m_cache to pick entries by their clear
 * value.
 */
using System.Collections.Generic;

// ==============================
//! dbAchievement管理.
public class dbAchievement
: dbTemplate<dbAchievement, entityAchievement, achievement_mast_raw>
{
	public dbAchievement()
	{
		cacheFileName = "cacheAchievement";
	}

	protected override void SetEntity(entityAchievement entity, Dictionary<string, object> dict)
	{
		entity.id = dbUtil.GetString(dict, "id");
		entity.listPos = dbUtil.GetInt(dict, "listPos");
		entity.clear = dbUtil.GetInt(dict, "clear");
		// Passes 1 as the fallback, so a row lacking clearNum still gets 1.
		entity.clearNum = dbUtil.GetInt(dict, "clearNum", 1);
		entity.rewardGem = dbUtil.GetInt(dict, "rewardGem");
		entity.achievementIdApple = dbUtil.GetString(dict, "achievementIdApple");
		entity.achievementIdGoogle = dbUtil.GetString(dict, "achievementIdGoogle");
		AddIDList(entity, entity.id);
	}

	protected override void SetEntityFromRaw(entityAchievement entity, achievement_mast_raw raw)
	{
		entity.SetFromRaw(raw);
		AddIDList(entity, entity.id);
	}

	protected override void AfterProc()
	{
	}

	/*
	=================================
	TypeからIDリストを取得
	=================================
	*/
	public entityAchievement[] GetEntityArrayFromClearType(eACHIEVEMENT_TYPE type )
	{
		// Collects every entry whose clear field equals the enum's integer value and skips null
		// cache values; when nothing matches, an empty array is returned rather than null.
		List<entityAchievement> ca = new List<entityAchievement>();

		foreach( KeyValuePair<string, entityAchievement> p in m_cache )
		{
			if( p.Value != null && p.Value.clear == (int)type) ca.Add( p.Value );
		}

		return ca.ToArray();
	}

}
