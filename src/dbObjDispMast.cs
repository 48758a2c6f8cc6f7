/*
 * Holds time-window rows keyed by object id and answers whether an object is open now and when it
 * next opens or closes. Both loaders clear the same dictionary and refill it through Add:
 * LoadCache reads a JSON file, and LoadMessagePack reads a MessagePack cache. Each row has an
 * overall span from startDt to endDt, a daily window that starts at startHour:startMinute and
 * lasts termMinute minutes, and a flag for each weekday. GetChangeValidityTime turns one row into
 * its next open or close instant, IsEventTimeNow keeps the earliest such instant across a list of
 * rows, and UpdateEventTimeLabel shows the remaining time as days, hours or minutes. Several
 * checks also use a sub-category found through the quest and chapter singletons.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using MsgPack;

public class dbObjDispMast : SingletonMonoBehaviour<dbObjDispMast>
{
	/// <summary>
	/// One id can have several rows, so each key holds a list. Add appends rather than replaces, so
	/// loading again without Clear would duplicate rows.
	/// </summary>
	private Dictionary<string, List<entityObjDispMast>> m_cache = new Dictionary<string, List<entityObjDispMast>>();
	public Dictionary<string, List<entityObjDispMast>> m_dict { get { return m_cache; } }
	public bool isInitialized { get; private set; }
	
	long GetNowTime()
	{
		return EarthUtil.NowUnixTime();	// 現在のunix時間を返却
	}

	public void Clear()
	{
		m_cache.Clear();
	}

	protected override void Awake()
	{
		base.Awake();
		Clear();
	}

	/// <summary>
	/// Creates the list the first time an id is seen, then appends the entity to it.
	/// </summary>
	public void Add(entityObjDispMast entity)
	{
		// リストがなければ追加
		if (entity.id != null && !m_cache.ContainsKey(entity.id))
		{
			var ent = new List<entityObjDispMast>();
			m_cache.Add(entity.id, ent);
		}
		m_cache[entity.id].Add(entity);
	}

	/// <summary>
	/// Expects a JSON array of objects. A missing field takes the default given to it: 1 for the
	/// two date bounds and 0 for every other field.
	/// </summary>
	private void AddFromJson(string text)
	{
		// JSONデシリアライズ
		var list = MiniJSON.Json.Deserialize(text) as IList;
		var n = list.Count;
		for (var i = 0; i < n; ++i)
		{
			var data = list[i] as Dictionary<string, object>;
			// エンティティに変換
			var ent = new entityObjDispMast();
			ent.id        = dbUtil.GetString(data, "id");
			ent.startDt   = dbUtil.GetLong(data, "startDt", 1);
			ent.endDt     = dbUtil.GetLong(data, "endDt",   1);
			ent.days[0]   = dbUtil.GetInt(data, "sun", 0);
			ent.days[1]   = dbUtil.GetInt(data, "mon", 0);
			ent.days[2]   = dbUtil.GetInt(data, "tue", 0);
			ent.days[3]   = dbUtil.GetInt(data, "wed", 0);
			ent.days[4]   = dbUtil.GetInt(data, "thu", 0);
			ent.days[5]   = dbUtil.GetInt(data, "fri", 0);
			ent.days[6]   = dbUtil.GetInt(data, "sat", 0);
			ent.startHour   = dbUtil.GetInt(data, "startHour", 0);
			ent.startMinute = dbUtil.GetInt(data, "startMinute", 0);
			ent.termMinute  = dbUtil.GetInt(data, "termMinute", 0);
			ent.beBack      = dbUtil.GetInt(data, "beBack", 0);
			ent.random	   = dbUtil.GetInt(data, "random", 0);

			// 最終日の日付を修正
			DateTime endDT = EarthUtil.FromUnixTime(ent.endDt);
			// Pulls endDt back to the end of the last day's window when that is earlier. Example:
			// endDt at 23:59, start 10:00, termMinute 120 gives 12:00 on that day, so endDt
			// becomes 12:00. A window that runs past midnight ends later than endDt, so endDt is
			// kept.
			endDT = new DateTime(endDT.Year, endDT.Month, endDT.Day, ent.startHour, ent.startMinute, 0);
			endDT = endDT.AddMinutes(ent.termMinute);
			if(ent.endDt > EarthUtil.ToUnixTime(endDT)){
				ent.endDt = EarthUtil.ToUnixTime(endDT);
			}

			// 曜日が全部無効の場合は弾いておく
			bool bFlagOff = true;	// 全部0かどうか
			// days holds sun..sat at indexes 0..6, the same order as System.DayOfWeek. Rows with
			// no weekday above 0 are never added.
			for(int j=0; j<ent.days.Length; ++j){
				if(ent.days[j] > 0){
					bFlagOff = false;
					break;
				}
			}
			if(bFlagOff) continue;

			// 追加
			Add(ent);
		}
	}

	/// <summary>
	/// Clears the cache first, so a missing file leaves it empty and isInitialized false.
	/// </summary>
	public bool LoadCache(string filename)
	{
		Clear();
		isInitialized = false;

		var endpoint = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.DOC);
		var reader = new TextReader(endpoint, filename);
		if (reader.Exist())
		{
			// Json形式からリストを作る
			AddFromJson(reader.text);
			isInitialized = true;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Each row comes straight from SetFromRaw; this path applies neither the weekday filter nor
	/// the endDt adjustment.
	/// </summary>
	private void AddFromMsgPack(byte[] bytes)
	{
		// MsgPackのデコード
		var po = new ObjectPacker();
		var raws = po.Unpack<obj_disp_mast_raw[]>(bytes);
		var n = raws.Length;
		for (var i = 0; i < n; ++i)
		{
			// エンティティに変換
			var ent = new entityObjDispMast();
			ent.SetFromRaw(raws[i]);

			Add(ent);
		}
	}

	/// <summary>
	/// Unlike LoadCache, this leaves the cache and isInitialized untouched when the file is
	/// missing, so earlier data survives a failed load. The reader is terminated on both paths.
	/// </summary>
	public bool LoadMessagePack(string filename)
	{
		var cr = new CacheReader();
		cr.Initialize(filename, eLOAD_PATH.DOC, true);
		if (cr.Exist())
		{
			Clear();
			// MessagePackを使ったバイナリ形式からリストを作る
			AddFromMsgPack(cr.GetAllBytes());

			cr.Terminate();
			isInitialized = true;
			return true;
		}
		cr.Terminate();
		return false;
	}

	// IDに紐づく施設の時間情報を取得
	public List<entityObjDispMast> Get(string id)
	{
		// Returns the stored list itself, or null when the id has no rows.
		List<entityObjDispMast> result = null;
		if (m_cache.TryGetValue(id, out result))
		{
			return result;
		}
		return null;
	}

	// エリアに該当施設情報をリストで渡す
	public List<string> GetFromAreaId(string areaId)
	{
		// Resolves each row's id through dbObjMap and collects map ids whose areaid matches,
		// without duplicates. Returns null rather than an empty list when nothing matches.
		List<string> resultIdList = null;
		foreach (var item in m_cache)
		{
			if( item.Value == null ){
				continue;
			}
			foreach (var filterList in item.Value)
			{
				var objmap = SingletonMonoBehaviour<dbObjMap>.instance.Get(filterList.id);
				if(objmap != null && string.Equals(areaId, objmap.areaid))
				{
					if(resultIdList == null || !resultIdList.Contains(objmap.id))
					{
						// エリアIDリストに入っていないので追加
						if(resultIdList == null ){
							resultIdList = new List<string>();
						}
						resultIdList.Add(objmap.id);
					}
				}
			}
		}
		return resultIdList;
	}

	// 時間制限設定がされているとtrueが取得できる
	public bool IsLimited(string id)
	{
		// 時間情報があれば制限がかかっている
		var data = Get(id);
		return (data != null);
	}

	// 制限のある施設が表示中ならtrue
	// あくまで「時間制限」のdbである点を忘れずに
	public bool IsWithinThePeriod(string id, bool isCanPlay = false)
	{
		// まず、時間情報がなければ制限はかかっていない
		var tDataList = Get(id);
		// An id with no rows counts as always open.
		if (tDataList == null) return true;

		// 時間情報があれば、まず現在時刻を確認
		var now = EarthUtil.NowDateTime();
		var nowUT = EarthUtil.NowUnixTime();

		for( int d=0; d<tDataList.Count; ++d )
		{
			entityObjDispMast tData = tDataList[d];
			// Returns true on the first row that passes.
			if( nowUT < tData.startDt || tData.endDt < nowUT ) continue;	// 期間外は棄却

			// プレイ可能、またはサブカテゴリが2以上なら当日の時間制限もチェックする
			if (isCanPlay || this.GetEventSubCategory(id) >= 2)
			{
				// This check runs only when isCanPlay is set or the sub-category is 2 or more;
				// otherwise the overall span alone decides.
				var tStart = this.iGetDateTime(now, tData.startHour, tData.startMinute);
				var tEnd = tStart.AddMinutes(tData.termMinute);

				// Yesterday's window is also tried so that a window running past midnight still
				// counts. Example: start 22:00, termMinute 240, now 01:00. Today's 22:00–02:00
				// misses, but yesterday's 22:00 to today's 02:00 contains now.
				var beforEventTime = tStart.AddDays(-1);
				var beforEndTime = tEnd.AddDays(-1);

				// 当日と前日からの継続のどちらの時間帯にも入っていなければ弾く
				if ((now < tStart || tEnd <= now) && (now < beforEventTime || beforEndTime <= now))
				{
					continue;
				}

				// さらに曜日制限で弾かれる場合は、進まない
				if (tData.IsDayOfWeek(now.DayOfWeek) == false) continue;
			}

			return true;
		}

		return false;
	}

	public List<entityObjDispMast> GetWithinThePeriodId(string id)
	{
		// Reads the clock once, so every row is judged against the same instant.
		return this.GetWithinThePeriodId(id, this.GetNowTime());
	}
	private List<entityObjDispMast> GetWithinThePeriodId(string id, long nowUnixTime)
	{
		// Collects the rows whose span, daily window and weekday all match. Returns null when none
		// match or the id is unknown.
		List<entityObjDispMast> result = null;
		var tDataList = Get(id);
		if (tDataList == null)
			return null;
		int eventSubCategory = GetEventSubCategory(id);
		var count = tDataList.Count;
		var nowDT = EarthUtil.FromUnixTime(nowUnixTime);
		for (var i = 0; i < count; ++i)
		{
			var tData = tDataList[i];
			if (tData != null && this.IsWithinThePeriod(nowUnixTime, tData, nowDT, eventSubCategory))
			{
				if (result == null)
				{
					result = new List<entityObjDispMast>();
				}
				result.Add(tData);
			}
		}

		return result;
	}

	/// <summary>
	/// Keeps dt's date and sets the time to hour:minute:00. The DateTime constructor throws for an
	/// hour above 23 or a minute above 59.
	/// </summary>
	private DateTime iGetDateTime(DateTime dt, int hour, int minute)
	{
		return new DateTime(dt.Year, dt.Month, dt.Day, hour, minute, 0);
	}

	/// <summary>
	/// Stricter than the public overload: the span, today's or yesterday's window, and the weekday
	/// must all hold.
	/// </summary>
	bool IsWithinThePeriod(long nowUnixTime, entityObjDispMast data, DateTime nowDT, int eventSubCategory = 0)
	{
		long nowUT = nowUnixTime;

		// まず基本期間をチェック
		if (nowUT < data.startDt || data.endDt < nowUT)
		{
			return false;
		}

		// 次に、当日の時間制限をチェック
		var tStart = this.iGetDateTime(nowDT, data.startHour, data.startMinute);
		var tEnd = tStart.AddMinutes(data.termMinute);

		var beforEventTime = tStart.AddDays(-1);
		var beforEndTime = tEnd.AddDays(-1);

		// 当日と前日からの継続のどちらの時間帯にも入っていなければ対象外
		if ((nowDT < tStart || tEnd <= nowDT) && (nowDT < beforEventTime || beforEndTime <= nowDT))
		{
			return false;
		}

		// 曜日制限もチェック
		if (data.IsDayOfWeek(nowDT.DayOfWeek) == false) return false;

		// ここまで来たら対象
		return true;
	}
	/// <summary>
	/// Follows the object id to its quest and then to the chapter master. Returns 0 when any link
	/// is missing.
	/// </summary>
	public int GetEventSubCategory(string objId)
	{
		if (objId == null) return 0;
		entityQuest tQuestData = SingletonMonoBehaviour<dbQuest>.instance.GetFromObjectId(objId);
		if (tQuestData == null) return 0;

		entityChapterMast tMastData = SingletonMonoBehaviour<dbChapterMast>.instance.Get(tQuestData.category, tQuestData.chapter);
		if (tMastData == null) return 0;

		if( tMastData.subCategory < 1 ) return 0;	// subCategory はサーバーから送られてこなかったらnullエラーになるので注意。なので1未満で判定。
		return tMastData.subCategory;
	}
	/// <summary>
	/// Returns 1 while counting down to an opening, 2 while counting down to a close, or 0 after
	/// clearing the label. Only sub-category 1 ever shows text, because IsEventTimeNow returns 0
	/// for any other value.
	/// </summary>
	public int UpdateEventTimeLabel(EarthUILabel label, List<entityObjDispMast> data, int eventSubCategory)
	{
		if (label == null) return 0;

		// ラベルのメッセージを初期化しておく
		string tMsgID = null;
		string tTimeMsgID = null;
		// データ指定なしならメッセージを消去
		if (data == null || eventSubCategory < 1 || eventSubCategory == 3)
		{
			uiUtil.SetLabelMsg(label, null);
			return 0;
		}

		long tTime = 0;
		// 時間情報があれば、まず現在時刻を確認
		int isEventTime = this.IsEventTimeNow(data, eventSubCategory, out tTime);

		if (isEventTime < 1)
		{
			uiUtil.SetLabelMsg(label, null);
			return 0;
		}

		// When counting to an opening, the days are measured from midnight to midnight. Example:
		// now 23:00 and the opening 25 hours later (00:00 two days on) gives 2 days, not 1.
		if (tTime >= 86400) // 24時間以上は日で表記する
		{
			if (isEventTime < 2)
			{
				tTime = this.GetUnixTimeAM0(EarthUtil.NowUnixTime() + tTime) - this.GetUnixTimeAM0(EarthUtil.NowUnixTime());
			}
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("d", (int)(tTime / 86400));
			tTimeMsgID = "SYS_RETIME_7";
		}
		else if (tTime > 3600) // 1時間以上は時間(切り上げ)で表記する
		{
			// Rounds up: 3601 seconds gives (3601+3599)/3600 = 2 hours. Exactly 3600 seconds goes
			// to the minute branch and shows 60 minutes.
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("h", (int)((tTime + 3599) / 3600));
			tTimeMsgID = "SYS_RETIME_5";
		}
		else // 1時間以下は分(切り上げ)で表記する
		{
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("m", (int)((tTime + 59) / 60));
			tTimeMsgID = "SYS_RETIME_3";
		}

		if (eventSubCategory == 1)
		{
			if (isEventTime == 1)
			{
				tMsgID = "SYS_OBJ_EVENT_TIME_OPEN";
			}
			if (isEventTime == 2)
			{
				tMsgID = "SYS_OBJ_EVENT_TIME_CLOSE";
			}
		}
		else if (isEventTime == 2)
		{
			tMsgID = "SYS_OBJ_EVENT_TIME_CLOSE";
		}

		if (tMsgID == null)
		{
			uiUtil.SetLabelMsg(label, null);
			return 0;
		}

		// The unit phrase id is inserted under "num" after its d, h or m value, and the main
		// message is set on the label last.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", tTimeMsgID, eMsgKind.SYSTEM);
		uiUtil.SetLabelMsg(label, tMsgID);

		return isEventTime;
	}
	/// <summary>
	/// Across all rows, keeps the earliest instant from GetChangeValidityTime and its kind.
	/// insertTime comes back as seconds from now.
	/// </summary>
	private int IsEventTimeNow(List<entityObjDispMast> data, int eventSubCategory, out long insertTime)
	{
		int result = 0;	// 0:イベント対象外 1:イベント外 2:イベント内
		insertTime = -1;

		if (eventSubCategory != 1) return result;

		long nowUT = EarthUtil.NowUnixTime();
		DateTime nowDT = EarthUtil.NowDateTime();

		int cnt = 0;
		long checkTime = 1;
		foreach (var tData in data)
		{
			// イベント時間が有効であるかチェック
			cnt = this.GetChangeValidityTime(tData, nowDT, nowUT, out checkTime);
			if (cnt == 0 || checkTime < 0) continue;
			if (checkTime < insertTime || insertTime < 0)
			{
				insertTime = checkTime;
				result = cnt;
			}
		}
		// If the chosen instant is already past, the result is no event: -1 and 0.
		if (insertTime >= nowUT)
		{
			insertTime = insertTime - nowUT;
		}
		else
		{
			insertTime = -1;
			result = 0;
		}

		return result;
	}

	public int GetChangeValidityTime(entityObjDispMast ent, out long eventUnixTime)
	{
		return this.GetChangeValidityTime(ent, EarthUtil.NowDateTime(), EarthUtil.NowUnixTime(), out eventUnixTime);
	}
	/// <summary>
	/// Returns 0 outside the span. Returns 2 inside the current window, with eventUnixTime at its
	/// end. Otherwise returns 1, with eventUnixTime at the next start.
	/// </summary>
	public int GetChangeValidityTime(entityObjDispMast ent, DateTime nowDT, long nowUT, out long eventUnixTime)
	{
		eventUnixTime = -1;

		if (nowUT < ent.startDt || ent.endDt < nowUT)
		{
			// 有効期限終了
			return 0;
		}

		int ret = 0;  // 圏外からだった場合は↓の処理で正しい値が入る

		// 通常のイベント時間制限判定
		DateTime tStart = this.iGetDateTime(nowDT, ent.startHour, ent.startMinute);
		DateTime tEnd = tStart.AddMinutes(ent.termMinute);
		// 連続日数
		int days = this.GetValidityDaysOfConsecutive(ent, nowDT);

		// 月日の算出(月を跨がない場合)
		if (ent.IsDayOfWeek(nowDT.DayOfWeek))
		{
			// 繋がっているか
			if (tStart.AddDays(-1).AddMinutes(ent.termMinute) >= nowDT)
			{
				tStart = this.iGetDateTime(nowDT.AddDays(-1), ent.startHour, ent.startMinute);
				tEnd = tStart.AddMinutes(ent.termMinute);
			}

			// The start is exclusive and the end inclusive.
			if (tStart < nowDT && nowDT <= tEnd)
			{
				//引き続きなのでイベント終了時刻を設定
				ret = 2;
				// A window of 1440 minutes or more covers whole days, so the close is at today's
				// midnight + (days-1) days + start + term. Example: days 3, start 10:00, term 1440
				// gives 10:00 three days ahead. A run of 7 means every weekday is active, so
				// endDt's day is used instead.
				if (ent.termMinute >= 1440) // 翌日も開催
				{
					if (days < 7)
					{
						eventUnixTime = this.PlusUnixTime(this.GetUnixTimeAM0(nowUT), days - 1, ent.startHour, ent.startMinute + ent.termMinute);
					}
					else
					{
						eventUnixTime = this.PlusUnixTime(this.GetUnixTimeAM0(ent.endDt), 0, ent.startHour, ent.startMinute + ent.termMinute);
					}
				}
				else
				{
					// 月を跨ぐかを判定
					if (days <= 1 && (tEnd.Day > nowDT.Day || tEnd.Month > nowDT.Month || tEnd.Year > nowDT.Year))
					{
						eventUnixTime = this.PlusUnixTime(this.GetUnixTimeAM0(nowUT), 1, 0, 0);
					}
					else
					{
						eventUnixTime = EarthUtil.ToUnixTime(tEnd);
					}
				}
			}
			else
			{
				// イベント開始時刻を設定
				ret = 1;
				// Before today's start, the opening is today. After today's window, it is tomorrow
				// if tomorrow is active (days > 1).
				if (nowDT < tStart)
				{
					eventUnixTime = this.PlusUnixTime(this.GetUnixTimeAM0(nowUT), 0, ent.startHour, ent.startMinute);
				}
				else if (days > 1)
				{
					eventUnixTime = this.PlusUnixTime(this.GetUnixTimeAM0(nowUT), 1, ent.startHour, ent.startMinute);
				}
				else
				{
					// Otherwise the inactive run after today is skipped. Example: tomorrow and the
					// day after are inactive, so the run is 2, checkDay is 3, and the opening
					// falls three days ahead.
					int checkDay = 1 + this.GetValidityDaysOfConsecutive(ent, (int)nowDT.DayOfWeek + 1);
					eventUnixTime = this.PlusUnixTime(this.GetUnixTimeAM0(nowUT), checkDay, ent.startHour, ent.startMinute);
				}
			}
		}
		else
		{
			// イベント開始時刻を設定
			ret = 1;
			// 月を跨ぐかを判定
			if (days <= 1 && (tEnd.Day > nowDT.Day || tEnd.Month > nowDT.Month || tEnd.Year > nowDT.Year))
			{
				// Today is inactive. With a one-day run and a window that would end on a later
				// date, the next midnight is used.
				eventUnixTime = this.PlusUnixTime(this.GetUnixTimeAM0(nowUT), 1, 0, 0);
			}
			else
			{
				// days is the length of the inactive run starting today. Example: today and
				// tomorrow inactive gives the start time two days ahead.
				eventUnixTime = this.PlusUnixTime(this.GetUnixTimeAM0(nowUT), days, ent.startHour, ent.startMinute);
			}
		}

		// 結果値のチェック
		if (eventUnixTime > ent.endDt)
		{
			// A close past endDt is clamped to endDt. An opening past endDt makes the row invalid.
			if (ret == 2)
			{
				eventUnixTime = ent.endDt; // 次のイベントが無いので、このイベント終了時刻
			}
			else
			{
				// 開始時刻がイベント終了より後になる場合はイベントが無効
				eventUnixTime = -1;
				return 0;
			}
		}

		return ret;
	}

	/// <summary>
	/// Adds plain seconds, so minutes above 59 carry over. Example: hour 10, min 1500 adds 36000 +
	/// 90000 seconds.
	/// </summary>
	private long PlusUnixTime(long baseUT, int day = 0, int hour = 0, int min = 0)
	{
		baseUT += (day * 24 * 60 * 60);
		baseUT += (hour * 60 * 60);
		baseUT += (min * 60);

		return baseUT;
	}

	private int GetValidityDaysOfConsecutive(entityObjDispMast ent, DateTime nowDT)
	{
		return this.GetValidityDaysOfConsecutive(ent, (int)nowDT.DayOfWeek);
	}
	/// <summary>
	/// Counts days forward from nowWeek that share nowWeek's active state, up to 7. The modulo lets
	/// callers pass 7. Example: sun and mon active, tue inactive, nowWeek 0 gives 2.
	/// </summary>
	private int GetValidityDaysOfConsecutive(entityObjDispMast ent, int nowWeek)
	{
		nowWeek = nowWeek % 7;
		int chkWeek = nowWeek;
		bool isNowCheck = ent.IsDayOfWeek((DayOfWeek)nowWeek);
		int result = 0;
		for (int i = chkWeek; i < chkWeek + 7; i++)
		{
			if (ent.IsDayOfWeek((DayOfWeek)(i % 7)) == isNowCheck)
			{
				result++;
			}
			else
			{
				break;
			}
		}
		return result;
	}

	private long GetUnixTimeAM0(DateTime timeDT)
	{
		return this.GetUnixTimeAM0(EarthUtil.ToUnixTime(timeDT));
	}
	/// <summary>
	/// Midnight of the day in UTC+9; e.g. 86400 gives 86400 - 32400 = 54000, which is 00:00 at
	/// UTC+9 on that date.
	/// </summary>
	private long GetUnixTimeAM0(long timeUT)
	{
		return timeUT - (timeUT + 32400) % 86400;
	}
}
