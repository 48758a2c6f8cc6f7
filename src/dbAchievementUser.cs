/*
 * Keeps the user's progress for every achievement in the master and rebuilds it in CoroutineSync.
 * The sync waits until dbAchievement is valid, creates one entry per master achievement at count
 * 0, and groups the entries by achievement type through AddIDList. It then applies server counts
 * per type and completes the listed IDs, after which GetDispEntityList picks one entry to show per
 * dbAchievement ID list and sorts them by listPos into dispList, which GetDispList returns without
 * rebuilding. Counts are kept per type, so AddCount and GetCount act on every entry sharing a
 * type. StartSyncSorcialAchievement separately runs a coroutine that reports 100% progress to the
 * social platform for achievements whose count has reached its clear number.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

public class dbAchievementUser : dbTemplate<dbAchievementUser, entityAchievementUser, dummy_mast_raw>
{
	public enum SORT_TYPE
	{
		DEFAULT,
		RANK,
		GOLD,
		GEM,
		MAX,
	}

	private SORT_TYPE				sortType;
	private List<entityAchievementUser>	dispList			= new List<entityAchievementUser>();
	/// <summary>
	/// Non-null while a social sync runs, so StartSyncSorcialAchievement cannot start a second one.
	/// </summary>
	private IEnumerator  coroutineSyncAchievement = null;
    public SORT_TYPE SortType { get { return sortType; } }

	public dbAchievementUser()
	{
		cacheFileName = "cacheAchievementUser";
		dispList.Clear ();
	}

	public override IEnumerator CoroutineSync(IDictionary res)
	{
		// Entries are built from dbAchievement's cache, so the sync waits one frame at a time
		// until that master is valid.
		while (!SingletonMonoBehaviour<dbAchievement>.instance.IsValid())
		{
			yield return null;
		}

		IList achievementStatusInfo = null;
		IList achievementInfo = null;

		Clear();
		
		// Every entry rebuilt below starts with these minimum values in its time fields.
		DateTime targetTime = DateTime.MinValue;
		TimeSpan accumulatedTime = TimeSpan.MinValue;

		Dictionary< string, entityAchievement > mast_list = SingletonMonoBehaviour<dbAchievement>.instance.GetCache();

		// 実績マスタから、リストを作り直す.
		foreach( string achievement_id in mast_list.Keys ) 
		{
			if (string.IsNullOrEmpty(achievement_id))
			{
				continue;
			}
			
			entityAchievement	achievement				= mast_list[ achievement_id ];
			// Created in DISABLE with count 0, then grouped under the type name that Scene derives
			// from the master's clear value.
			entityAchievementUser	user_achievement	= Add( new entityAchievementUser( achievement
																			, eACHIEVEMENT_PROGRESS.DISABLE
																			, 0
																			, targetTime
																			, accumulatedTime ) );
			//種類別のリスト
			SingletonMonoBehaviour<dbAchievementUser>.instance.AddIDList( user_achievement
							,	SingletonMonoBehaviour<Scene>.instance.GetAchievementType( (eACHIEVEMENT_TYPE)achievement.clear ) );

			// SetNum(0) moves the new entry out of DISABLE: to DISP when clearNum is above 0, or
			// to RECEIVE when clearNum is 0 or less.
			user_achievement.SetNum( 0 );
		}

		if (res != null)
		{
			// 実績の進捗情報.
			if (res.Contains("achievementStatusInfo")) {
				achievementStatusInfo = (IList)res["achievementStatusInfo"];


                // Each status row sets the count of every entry of that achievement type, and
                // SetNum recomputes their progress from it.
                foreach (IDictionary data in achievementStatusInfo)
                {
					string 	achievementType = dbUtil.GetString( data, "achievementType", null );
					int		currentData		= dbUtil.GetInt( data, "currentData", 0 );
					
                    SetCount(achievementType, currentData);
                }
			}
			
			// 完了した実績ID.
			if (res.Contains("achievementInfo")) {
				achievementInfo	= (IList)res["achievementInfo"];

				// Complete only advances entries that SetNum left in RECEIVE, so a listed ID whose
				// count is still below clearNum stays in DISP.
				foreach ( string achievementId in achievementInfo )
				{
					SetProgressComp(achievementId);
				}
			}
		}

		// キャッシュ先頭から、進捗状況に応じて共通のidでまとめる
		GetDispListUpdate();

		// すべて完了.

		m_bValid		= true;
		m_coroutineSync	= null;
	}

	/// <summary>
	///     実績の状況をソーシャルのサーバと同期
	/// </summary>
	public void StartSyncSorcialAchievement() 
	{
		if(this.coroutineSyncAchievement == null)
		{
			// The coroutine clears this field when it finishes, which allows the next run.
			this.coroutineSyncAchievement = this.SyncSorcialAchievement();
			StartCoroutine(this.coroutineSyncAchievement);
		}
	}

	private IEnumerator SyncSorcialAchievement() 
	{
		yield return new WaitForSeconds(2);

		Dictionary<string, IAchievement> achievements = null;

		if(SingletonMonoBehaviour<SocialMng>.instance.IsSignIn())
		{
			// 実績情報を取得
			SingletonMonoBehaviour<SocialMng>.instance.LoadAchievements(() => 
			{
				achievements = SingletonMonoBehaviour<SocialMng>.instance.GetAchievements();
			});
			// Polls once per frame until the load callback stores the loaded achievements.
			while(achievements == null)
			{
				yield return new WaitForEndOfFrame();
			}

		
			// 終了済みの実績でソーシャルに登録されていなければ登録する
			// google play は 100% 未満の進捗状況からの達成は出来ないので 100% を強制たたきつける
			IAchievement 					achievement;
			Dictionary< string, entityAchievement > 		achievemtns_mast 	= SingletonMonoBehaviour<dbAchievement>.instance.GetCache();

			foreach( entityAchievement entity in achievemtns_mast.Values )
			{
				string achi_id = entity.GetSorcialServiceId();

				if(string.IsNullOrEmpty(achi_id) == false)
				{
					// The user entry is looked up by master ID; CheckDiffSorcial compares the
					// social record with the local count and clear number.
					entityAchievementUser	entity_user	= SingletonMonoBehaviour<dbAchievementUser>.instance.Get(entity.id);

					if(achievements.TryGetValue(achi_id, out achievement) == true && 
					   SingletonMonoBehaviour<SocialMng>.instance.CheckDiffSorcial(achievement, entity_user.num, entity.clearNum))
					{
						//差分がある場合はソーシャルに反映
						ReportAchievement(achievement, entity, entity_user.num);
					}
				}
			}

			
			// 実績情報を再取得
			achievements = null;
			SingletonMonoBehaviour<SocialMng>.instance.LoadAchievements(() => 
			{
				achievements = SingletonMonoBehaviour<SocialMng>.instance.GetAchievements();
			});
			while(achievements == null)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		
		this.coroutineSyncAchievement = null;

		yield return null;
	}
	
	private void ReportAchievement(IAchievement achievement, entityAchievement entity, int num)
	{
		string 					sorcial_id 	= null;
		double 					percent		= 0;
		bool					isComp		= false;
		
		// The report goes to the Google-specific ID, while SyncSorcialAchievement matched the
		// social record through GetSorcialServiceId.
		sorcial_id 	= entity.achievementIdGoogle;

		// Only achievements whose count has reached clearNum are reported, and each at exactly
		// 100%; partial progress is never sent.
		if (entity.clearNum <= num)
		{
			percent = 100;
			isComp = true;
		}
		else
		{
			return;	//程良い変化ないので処理跳ばす
		}

		if(isComp)
		{
			//IAchievementのisComplete(MonoBehaviorの方)がPCで取得できないっぽいので%が設定されていれば処理を行う
			SingletonMonoBehaviour<SocialMng>.instance.ReportProgress(sorcial_id, percent, (bool success) => 
			{
				
			});
		}
	}
	
	private void SetCount(string achievement_type, int num)
	{
		// Every entry grouped under this type receives the same count; a null group is ignored.
		List< entityAchievementUser >		entity_list = GetIDList( achievement_type );
		
		if ( entity_list != null )
		{
			foreach( entityAchievementUser entity_user in entity_list )
			{
				if ( entity_user == null )
				{
					continue;
				}
				entity_user.SetNum( num );
			}
		}
	}
	
	/// <summary>
	/// Achievementへの数値の追加対応.
	/// </summary>
	public void AddCount( eACHIEVEMENT_TYPE achievement_type_no, int num )
	{
		AddCount( SingletonMonoBehaviour<Scene>.instance.GetAchievementType( achievement_type_no ), num );
	}

	/// <summary>
	/// Adds to every entry in the type's group; AddNum ignores entries not in DISP, so achieved or
	/// completed entries keep their capped count.
	/// </summary>
	private void AddCount(string achievement_type, int num)
	{
		List< entityAchievementUser >		entity_list = GetIDList( achievement_type );

		foreach( entityAchievementUser entity_user in entity_list )
		{
			if ( entity_user == null )
			{
				continue;
			}
			
			entity_user.AddNum( num );
		}
	}
	
	private void SetProgressComp( string achievement_id )
	{
		entityAchievementUser		entity	= Get( achievement_id ); 
		
		if ( entity == null )
		{
			return;
		}

		entity.Complete();
	}
	
	public int GetCount( eACHIEVEMENT_TYPE achievement_type_no ) {
	    return GetCount( SingletonMonoBehaviour<Scene>.instance.GetAchievementType( achievement_type_no ) );
	}

	/// <summary>
	/// Returns the largest count among the type's entries, or 0 when there are none; since ret
	/// starts at 0, negative counts also yield 0.
	/// </summary>
	private int GetCount( string achievement_type )
	{
		int		value	= 0;
		int		ret		= 0;
		List< entityAchievementUser >		entity_list = GetIDList( achievement_type );
		
		foreach( entityAchievementUser entity_user in entity_list )
		{
			if ( entity_user == null )
			{
				continue;
			}
			
			value	= entity_user.GetNum();

			if ( value > ret )
			{
				ret	= value;
			}
		}
		return ret;
	}
	
	public List< entityAchievementUser > GetDispList()
	{
		return dispList;
	}
	
	public List< entityAchievementUser > GetDispListUpdate ()
	{
		return  GetDispEntityList ();
	}
	
	/// <summary>
	/// Chooses the entry to show for one group and, as a side effect, promotes entries in NONE to
	/// DISP. The first entry becomes the candidate; a COMPLETE candidate is replaced by the next
	/// entry at DISP or beyond, while any other candidate is kept. For A COMPLETE, B DISP and C
	/// DISP the result is B.
	/// </summary>
	private entityAchievementUser GetDispEntity( string name_id )
	{
		List< entityAchievement >	list 	= SingletonMonoBehaviour<dbAchievement>.instance.GetIDList( name_id );

		entityAchievementUser		ret		= null;
		entityAchievementUser		entity	= null;
		
		if ( list != null )
		{
			foreach( entityAchievement id in list )
			{
				entity = SingletonMonoBehaviour<dbAchievementUser>.instance.Get( id.id );
				
				if ( entity == null )
				{
					continue;
				}
				
				if ( entity.progress == eACHIEVEMENT_PROGRESS.NONE )
				{
					entity.progress = eACHIEVEMENT_PROGRESS.DISP;
				}
				
				if ( ret == null )
				{
					ret = entity;
					continue;
				}
				else if ( ret.progress == eACHIEVEMENT_PROGRESS.COMPLETE )
				{
					if ( entity.progress >= eACHIEVEMENT_PROGRESS.DISP )
					{
						ret	= entity;
					}
					continue;
				}
			}
		}
		return ret;
	}

	private List< entityAchievementUser > GetDispEntityList()
	{
		dispList.Clear ();
		
		// One candidate per key of dbAchievement's ID-list map; keys whose group yields no user
		// entry are left out.
		Dictionary< string, List< entityAchievement > >		list 	= SingletonMonoBehaviour<dbAchievement>.instance.GetIDListArry();
		
		entityAchievementUser		id_entity;
		
		foreach( string name_id in list.Keys )
		{
			id_entity = GetDispEntity( name_id );
			if ( id_entity == null )
			{
				continue;
			}
			
			dispList.Add( id_entity );
		}

        // Ascending listPos from the master entry.
        dispList.Sort((entityAchievementUser a, entityAchievementUser b) =>
        {
            return a.mAchievement.listPos - b.mAchievement.listPos;
        });


		return dispList;
	}
	
	/// <summary>
	/// Only an entry in RECEIVE can be claimed; otherwise gem is 0 and nothing is sent. The entry
	/// is completed locally before the server call, and the social sync starts only from the
	/// server's callback.
	/// </summary>
	public void SetCompleted( entityAchievementUser entity, out int gem )
	{
		if ( entity.IsReceive() == false )
		{
			gem = 0;
			return;
		}

		gem = entity.mAchievement.rewardGem;
		
		entity.Complete();

		List< string >	idList	= new List< string >();

		idList.Add( entity.mAchievement.id );

		SingletonMonoBehaviour<SessionMng>.instance.AchievementGetClearAchievement( ( CommData cb ) =>
		{
			StartSyncSorcialAchievement();

		}, idList );
	}
	

	public int GetTotalNum()
	{
		return GetCache().Count;
	}
	
	/// <summary>
	/// Counts entries at RECEIVE or any later progress value.
	/// </summary>
	public int GetUnlockNum()
	{
		int unlockCount = 0;

		foreach(entityAchievementUser i in GetCache().Values)
		{
			if (i.progress >= eACHIEVEMENT_PROGRESS.RECEIVE)
			{
				unlockCount++;
			}
		}
		return unlockCount;
	}

	/// <summary>
	/// Unlike GetUnlockNum, counts only entries still waiting to be claimed.
	/// </summary>
	public int GetReceiveNum()
	{
		int receiveCount = 0;

		foreach(entityAchievementUser i in GetCache().Values)
		{
			if (i.progress == eACHIEVEMENT_PROGRESS.RECEIVE)
			{
				receiveCount++;
			}
		}
		return receiveCount;
	}

	public bool IsReceiving()
	{
		foreach(entityAchievementUser i in GetCache().Values)
		{
			if (i.progress == eACHIEVEMENT_PROGRESS.RECEIVE)
			{
				return true;
			}
		}
		return false;
	}
}
