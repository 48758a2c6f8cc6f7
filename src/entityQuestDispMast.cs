/*
 * Stores time windows that limit when quests are shown, and keeps quest flags in step with the
 * current time from EarthUtil. Each entityQuestDispMast gives a Unix-time date range, a daily
 * start time with a duration in minutes, and per-weekday switches. dbQuestDispMast groups these
 * entries by quest ID, so a quest can have several windows and counts as in period when any one
 * matches. DataSettingToDBQuest needs dbQuest to be valid already, since its Get returns null
 * otherwise. It marks each matching quest as limited, sets its in-period flag and starts a
 * coroutine that keeps rechecking these flags one quest per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using MsgPack;
using MsgPack.Serialization;

//====================================================================================================
/*!
 * @brief 依頼日時指定データ
 */
//====================================================================================================
public class entityQuestDispMast : ObjectBase
{
	public string id;		///< 依頼ID
	public long startDt;	///< 期間指定・開始日時
	public long endDt;		///< 期間指定・終了日時
	public int[] days = new int[7];	///< 曜日指定
	public int startHour;	///< 指定時間・開始時間
	public int startMinute;	///< 指定時間・開始分
	public int termMinute;	///< 指定時間・継続時間

	public entityQuestDispMast() {}

	public void SetFromRaw(quest_disp_mast_raw raw)
	{
		id = raw.id;
		// The values are kept at full 64-bit width in the long fields.
		startDt = (long) raw.startDt;
		endDt = (long) raw.endDt;
		// days is indexed like System.DayOfWeek, Sunday at 0 through Saturday at 6, and a value
		// above 0 enables that day.
		days[0] = (int) raw.sun;
		days[1] = (int) raw.mon;
		days[2] = (int) raw.tue;
		days[3] = (int) raw.wed;
		days[4] = (int) raw.thu;
		days[5] = (int) raw.fri;
		days[6] = (int) raw.sat;
		startHour = (int) raw.startHour;
		startMinute = (int) raw.startMinute;
		termMinute = (int) raw.termMinute;
	}

	private int DayOfWeek(System.DayOfWeek dayOfWeek)
	{
		switch(dayOfWeek) {
		case System.DayOfWeek.Sunday:		return this.days[0];
		case System.DayOfWeek.Monday:		return this.days[1];
		case System.DayOfWeek.Tuesday:		return this.days[2];
		case System.DayOfWeek.Wednesday:	return this.days[3];
		case System.DayOfWeek.Thursday:		return this.days[4];
		case System.DayOfWeek.Friday:		return this.days[5];
		case System.DayOfWeek.Saturday:		return this.days[6];
		}
		// -1 covers values outside the seven named days and reads as not enabled in IsDayOfWeek.
		return -1;
	}

	public bool IsDayOfWeek(System.DayOfWeek dayOfWeek)
	{
		return (this.DayOfWeek(dayOfWeek) > 0);
	}
}



//====================================================================================================
/*!
 * @brief 依頼日時指定ﾃｰﾌﾞﾙ
 */
//====================================================================================================
public class dbQuestDispMast : SingletonMonoBehaviour<dbQuestDispMast>
{
	#region コンストラクタ
	public dbQuestDispMast() {}
	#endregion

	#region フラグ制御
	/// <summary>
	/// 初期化フラグ制御
	/// </summary>
	public bool isInitialized { get; private set;}

	/// <summary>
	/// 現在日時取得
	/// </summary>
	private long GetNowTime()
	{
		return EarthUtil.NowUnixTime(); ///< サーバー時間を使用
	}
	#endregion


	/// <summary>
	/// Each quest ID maps to every window loaded for it, in load order.
	/// </summary>
	private Dictionary<string, List<entityQuestDispMast> > m_cache = new Dictionary<string, List<entityQuestDispMast> >();

	public void Clear()
	{
		m_cache.Clear();
	}

	protected override void Awake()
	{
		base.Awake();
		this.Clear();
	}

	/// <summary>
	/// DBの特定に情報を加える
	/// </summary>
	public void DataSettingToDBQuest()
	{
		var list = this.m_cache;
		if(list == null) {
			return;
		}

		// 制限付きデータにフラグを立てる
		foreach(var data in list) {
			var entQuest = dbQuest.instance.Get(data.Key);
			if(entQuest == null) {
				continue;
			}

			// isLimited is set before isWithinThePeriod because that setter does nothing while
			// limited is 0.
			entQuest.isLimited = true;
			entQuest.isWithinThePeriod = this.IsWithinThePeriod(entQuest.id);
		}


        // コルーチン開始
        base.StartCoroutine(this.CoroutineUpdate());
    }

    /// <summary>
	/// 毎フレームDBのフラグ確認・更新を行います
	/// </summary>
	private IEnumerator CoroutineUpdate()
	{
        // 初期化に時間がかかるので、初期化終了を待つ
        while (!dbQuestUser.instance.IsValid())
        {
            // Waits frame by frame until the user quest table is valid before collecting quests.
            yield return null;
        }

		// A quest with several windows is added once per window, so it is checked that many times
		// in each pass.
		var dispList = new List<entityQuest>();
		var ls = this.m_cache.GetEnumerator();
		while(ls.MoveNext()) {
			var list = ls.Current.Value;
			if(list == null) {
				continue;
			}

			int ct = list.Count;
			for(int n=0; n<ct; ++n ) {
				var entQuest = dbQuest.instance.Get(list[n].id);
				if(entQuest != null) {
                    dispList.Add(entQuest);
				}
			}
		}
		ls.Dispose();

		int maxCount = dispList.Count;
		// With no matching quests the coroutine ends instead of looping forever.
		if(dispList.Count <= 0) {
			dispList.Clear();
			yield break;
		}

        while (true)
        {
			for(int i=0; i<maxCount; ++i) {
				var quest = dispList[i];
				if(quest == null) {
					continue;
				}
				// Actions fire only on a change of state: entering the period calls QuestMng,
				// leaving it removes the display through dbQuestUser, and an unchanged state does
				// nothing.
				if(this.IsWithinThePeriod(quest.id)){
					if(!quest.isWithinThePeriod){
						quest.isWithinThePeriod = true;
						QuestMng.instance.iChangeProgressDisp(quest);
					}
				} else {
					if(quest.isWithinThePeriod){
						quest.isWithinThePeriod = false;
						var uQuest = dbQuestUser.instance.Get(quest.id);
						if(uQuest != null) {
							dbQuestUser.instance.SubDisp(uQuest);
						}
					}
				}
				// One quest is checked per frame, plus one extra frame per pass, so a pass over n
				// entries takes n + 1 frames.
				yield return null;
			}
            yield return null;
        }
    }

    /// <summary>
    /// 追加
    /// </summary>
    public void Add(entityQuestDispMast entity)
	{
		// Creates the list for a new ID on first use; later entries with the same ID are appended
		// to it.
		if(entity.id != null) {
			if (!this.m_cache.ContainsKey(entity.id))
			{
				var entList = new List<entityQuestDispMast>();
				this.m_cache.Add(entity.id, entList);
			}
		}
		this.m_cache[entity.id].Add(entity);
	}
	private void AddFromJson(string text)
	{
		var root = MiniJSON.Json.Deserialize(text) as IList;
		int ct = root.Count;
		for(int n=0; n<ct; ++n ) {
			var line = root[n] as Dictionary<string,object>;
			var entity = new entityQuestDispMast();
			entity.id			= dbUtil.GetString(line, "id", null);
			// Missing date fields default to 1, and missing weekday and time fields default to 0,
			// which leaves every weekday disabled.
			entity.startDt		= dbUtil.GetLong(line, "startDt", 1);
			entity.endDt		= dbUtil.GetLong(line, "endDt", 1);
			entity.days[0]		= dbUtil.GetInt(line, "sun", 0);
			entity.days[1]		= dbUtil.GetInt(line, "mon", 0);
			entity.days[2]		= dbUtil.GetInt(line, "tue", 0);
			entity.days[3]		= dbUtil.GetInt(line, "wed", 0);
			entity.days[4]		= dbUtil.GetInt(line, "thu", 0);
			entity.days[5]		= dbUtil.GetInt(line, "fri", 0);
			entity.days[6]		= dbUtil.GetInt(line, "sat", 0);
			entity.startHour	= dbUtil.GetInt(line, "startHour", 0);
			entity.startMinute	= dbUtil.GetInt(line, "startMinute", 0);
			entity.termMinute	= dbUtil.GetInt(line, "termMinute", 0);
			this.Add(entity);
		}
	}

	public bool LoadCache(string filename)
	{
		// Unlike LoadMessagePack, the cache is emptied even when the file is missing, and
		// isInitialized is set only on success.
		this.Clear();

		var path = ExternalUtil.CreateFullpath(filename);
        var F = new TextReader(path, filename);
        if (F.Exist())
        {
            this.AddFromJson(F.text);
			this.isInitialized = true;
            return true;
        }
        return false;
	}

	private void AddFromMsgPack(byte[] bytes)
	{
		MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();
		quest_disp_mast_raw[] raws = packer.Unpack<quest_disp_mast_raw[]>(bytes);
		for (int i = 0; i < raws.Length; i++)
        {
            var entity = new entityQuestDispMast();

            entity.SetFromRaw(raws[i]);
            this.Add(entity);
		}
	}

	public bool LoadMessagePack(string filename)
	{
		CacheReader F = new CacheReader();
		F.Initialize(
			filename,						//< キャッシュ名
			eLOAD_PATH.eLOAD_PATH_Cache,	//< キャッシュ先はCacheフォルダ
			true							//< 必須
		);

		if (F.Exist())
		{
			this.Clear();
			var bytes = F.GetAllBytes();
			this.AddFromMsgPack(bytes);
			F.Terminate();
			this.isInitialized = true;
			return true;
		}
		F.Terminate();
		return false;
	}

	/// <summary>
	/// 取得
	/// </summary>
	public List<entityQuestDispMast> Get(string id)
	{
		// Returns the stored list itself, or null for an unknown ID.
		var list = (this.m_cache.ContainsKey(id)) ? this.m_cache[id] : null;
		return list;
	}

	/// <summary>
	/// 依頼ID指定があるか取得
	/// </summary>
	public bool IsLimited(string id)
	{
		var list = this.Get(id);
		return (list != null);
	}

	/// <summary>
	/// 現在が有効時間内か取得
	/// </summary>
	public bool IsWithinThePeriod(string id)
	{
		return this.IsWithinThePeriod(id, this.GetNowTime());
	}

	/// <summary>
	/// 有効時間内か取得
	/// </summary>
	private bool IsWithinThePeriod(string id, long nowUnixTime)
	{
		var list = this.Get(id);
		if(list == null) {
			return false;
		}

		int ct = list.Count;
		var nowDT = EarthUtil.FromUnixTime(nowUnixTime);
		// Any one matching window is enough; null entries are skipped.
		for(int i=0; i<ct; ++i) {
			var entity = list[i];
			if(entity == null) {
				continue;
			}
			if(this.IsWithinThePeriod(nowUnixTime, entity, nowDT)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 指定IDの有効時間内の要素を取得
	/// </summary>
	public List<entityQuestDispMast> GetWithinThePeriodId(string id)
	{
		return this.GetWithinThePeriodId(id, this.GetNowTime());
	}

	private List<entityQuestDispMast> GetWithinThePeriodId(string id, long nowUnixTime)
	{
		List<entityQuestDispMast> dispList = null;

		var list = this.Get(id);
		if(list == null) {
			return null;
		}

		var nowDT = EarthUtil.FromUnixTime(nowUnixTime);

		int ct = list.Count;
		for(int i=0; i<ct; ++i) {
			var entity = list[i];
			if(entity == null) {
				continue;
			}
			if(this.IsWithinThePeriod(nowUnixTime, entity, nowDT)) {
				// The list is created only when a window matches, so no match returns null rather
				// than an empty list.
				if(dispList == null){
					dispList = new List<entityQuestDispMast>();
				}
				dispList.Add(entity);
			}
		}

		return dispList;
	}

	/// <summary>
	/// 有効時間内か取得
	/// </summary>
	private bool IsWithinThePeriod(long nowUnixTime, entityQuestDispMast data, DateTime nowDT)
	{
		// The date range is checked first, in Unix time and inclusive at both ends.
		if(nowUnixTime < data.startDt || data.endDt < nowUnixTime) {
			return false;
		}

		// Builds today's daily window and the same window shifted back a day, so a window crossing
		// midnight still matches after it; for example a start of 23:00 with 120 minutes covers
		// 23:00 to 01:00, and at 00:30 today's window fails but yesterday's 23:00 to 01:00
		// matches. The end time is exclusive.
		var startDT = new DateTime(nowDT.Year, nowDT.Month, nowDT.Day, data.startHour, data.startMinute, 0);
		var endDT   = startDT.AddMinutes(data.termMinute);
		var startDT_Previous = startDT.AddDays(-1);
		var endDT_Previous   = endDT.AddDays(-1);
		if((nowDT < startDT || endDT <= nowDT) && (nowDT < startDT_Previous || endDT_Previous <= nowDT)){
			return false;
		}

		// The weekday comes from the current date, not from the day the matched window began.
		if(data.IsDayOfWeek(nowDT.DayOfWeek)) {
			return true;
		}

		return false;
	}

}
