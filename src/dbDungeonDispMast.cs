/*
 * Holds time windows that control when a dungeon id and index are shown, loaded from a JSON or
 * MessagePack master and grouped by id. Each entity stores a date range, a daily start time with a
 * length in minutes, and per-weekday flags. A window matches only when all of these hold at once:
 * the index matches, the current unix time lies inside the date range, the current local time
 * falls in today's or yesterday's daily slot, and today's weekday flag is positive. The public
 * checks use the current time, and each checks every window under the id.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using UnityEngine;
using MiniJSON;

public class entityDungeonDispMast : ObjectBase
{
  public string id;
  public int index;
  public long startDt;
  public long endDt;
  public int startHour;
  public int startMinute;
  public int termMinute;
  /// <summary>
  /// Indexed by the integer value of System.DayOfWeek, so Sunday is 0 and Saturday is 6.
  /// </summary>
  public int[] days = new int[7];

  public void SetFromRaw(dungeon_disp_mast_raw raw)
  {
    id = raw.id;
    index = (int)raw.index;
    // Dates are kept at full long width.
    startDt = raw.startDt;
    endDt = raw.endDt;
    days[(int)System.DayOfWeek.Sunday] = (int)raw.sun;
    days[(int)System.DayOfWeek.Monday] = (int)raw.mon;
    days[(int)System.DayOfWeek.Tuesday] = (int)raw.tue;
    days[(int)System.DayOfWeek.Wednesday] = (int)raw.wed;
    days[(int)System.DayOfWeek.Thursday] = (int)raw.thu;
    days[(int)System.DayOfWeek.Friday] = (int)raw.fri;
    days[(int)System.DayOfWeek.Saturday] = (int)raw.sat;
    startHour = (int)raw.startHour;
    startMinute = (int)raw.startMinute;
    termMinute = (int)raw.termMinute;
  }

  private int DayOfWeek(System.DayOfWeek dayOfWeek)
  {
    switch (dayOfWeek)
    {
    case System.DayOfWeek.Sunday:
      return days[(int)System.DayOfWeek.Sunday];
    case System.DayOfWeek.Monday:
      return days[(int)System.DayOfWeek.Monday];
    case System.DayOfWeek.Tuesday:
      return days[(int)System.DayOfWeek.Tuesday];
    case System.DayOfWeek.Wednesday:
      return days[(int)System.DayOfWeek.Wednesday];
    case System.DayOfWeek.Thursday:
      return days[(int)System.DayOfWeek.Thursday];
    case System.DayOfWeek.Friday:
      return days[(int)System.DayOfWeek.Friday];
    case System.DayOfWeek.Saturday:
      return days[(int)System.DayOfWeek.Saturday];
    default:
      break;
    }
    // Only a value outside the seven defined weekdays reaches this point and returns -1.
    return -1;
  }
  public bool IsDayOfWeek(System.DayOfWeek dayOfWeek)
  {
    // Any positive value enables the day; 0 or a negative value disables it.
    return DayOfWeek(dayOfWeek) > 0;
  }
}
public class dbDungeonDispMast : SingletonMonoBehaviour<dbDungeonDispMast>
{
  public bool isInitialized { get; private set; }

  // ID配下に表示期間のリストがある構造
  private Dictionary<string, List<entityDungeonDispMast>> m_cache = new Dictionary<string, List<entityDungeonDispMast>>();

  private long GetNowTime()
  {
    return EarthUtil.NowUnixTime();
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

  public void Add(entityDungeonDispMast entity)
  {
    // A new id gets its own list. Windows with the same id are appended in load order, including
    // duplicates.
    if (entity.id != null && !m_cache.ContainsKey(entity.id))
    {
      List<entityDungeonDispMast> newList = new List<entityDungeonDispMast>();
      m_cache.Add(entity.id, newList);
    }
    m_cache[entity.id].Add(entity);
  }
  private void AddFromJson(string text)
  {
    IList rows = Json.Deserialize(text) as IList;
    int rowCount = rows.Count;
    for (int i = 0; i < rowCount; ++i)
    {
      Dictionary<string, System.Object> chunk = rows[i] as Dictionary<string, System.Object>;
      entityDungeonDispMast entity = new entityDungeonDispMast();
      entity.id = dbUtil.GetString(chunk, "id");
      entity.index = dbUtil.GetInt(chunk, "index");
      // In the JSON path, a missing startDt or endDt defaults to 1.
      entity.startDt = dbUtil.GetLong(chunk, "startDt", 1);
      entity.endDt = dbUtil.GetLong(chunk, "endDt", 1);
      entity.days[(int)System.DayOfWeek.Sunday] = dbUtil.GetInt(chunk, "sun");
      entity.days[(int)System.DayOfWeek.Monday] = dbUtil.GetInt(chunk, "mon");
      entity.days[(int)System.DayOfWeek.Tuesday] = dbUtil.GetInt(chunk, "tue");
      entity.days[(int)System.DayOfWeek.Wednesday] = dbUtil.GetInt(chunk, "wed");
      entity.days[(int)System.DayOfWeek.Thursday] = dbUtil.GetInt(chunk, "thu");
      entity.days[(int)System.DayOfWeek.Friday] = dbUtil.GetInt(chunk, "fri");
      entity.days[(int)System.DayOfWeek.Saturday] = dbUtil.GetInt(chunk, "sat");
      entity.startHour = dbUtil.GetInt(chunk, "startHour");
      entity.startMinute = dbUtil.GetInt(chunk, "startMinute");
      entity.termMinute = dbUtil.GetInt(chunk, "termMinute");
      Add(entity);
    }
  }

  public bool LoadCache(string filename)
  {
    // Unlike the binary loader, the cache is cleared, and isInitialized reset, even when the
    // file does not exist.
    Clear();
    // The JSON path resets isInitialized before checking for the file, so a missing file leaves
    // this flag false.
    isInitialized = false;
    string fullfile = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.eLOAD_PATH_RAW, false);
    TextReader reader = new TextReader(fullfile, filename);
    if (reader.Exist())
    {
      AddFromJson(reader.text);
      isInitialized = true;
      return true;
    }
    return false;
  }
  private void AddFromMsgPack(byte[] bytes)
  {
    MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();
    dungeon_disp_mast_raw[] rows = packer.Unpack<dungeon_disp_mast_raw[]>(bytes);
    for (int i = 0; i < rows.Length; ++i)
    {
      entityDungeonDispMast entity = new entityDungeonDispMast();
      entity.SetFromRaw(rows[i]);
      Add(entity);
    }
  }
  public bool LoadMessagePack(string filename)
  {
    CacheReader reader = new CacheReader();
    reader.Initialize(filename, eLOAD_PATH.eLOAD_PATH_RAW, true);
    if (reader.Exist())
    {
      Clear();
      AddFromMsgPack(reader.GetAllBytes());
      reader.Terminate();
      isInitialized = true;
      return true;
    }
    reader.Terminate();
    return false;
  }

  /// <summary>
  /// ダンジョン情報リストの取得
  /// </summary>
  /// <param name="id"></param>
  /// <returns></returns>
  public List<entityDungeonDispMast> Get(string id)
  {
    List<entityDungeonDispMast> output;
    // Returns the cached list itself, or null for an id with no windows.
    if (m_cache.ContainsKey(id))
    {
      output = m_cache[id];
    }
    else
    {
      output = null;
    }
    return output;
  }

  /// <summary>
  /// 指定されたIDが制限時間内のみの表示対象としてマスタ登録されているか
  /// </summary>
  public bool IsLimited(string id)
  {
    // This is true when any window is registered for the id, whatever the current time.
    return Get(id) != null;
  }
  /// <summary>
  /// 指定されたIDとIndexで登録されているか
  /// </summary>
  public bool IsLimited(string id, int index)
  {
    List<entityDungeonDispMast> entitys = Get(id);
    if (entitys != null)
    {
      for (int i = 0, count = entitys.Count; i < count; ++i)
      {
        entityDungeonDispMast entity = entitys[i];
        if (entity != null)
        {
          if (entity.index == index)
          {
            return true;
          }
        }
      }
    }
    return false;
  }

  /// <summary>
  /// 指定されたIDが制限時間内の表示対象となっているか
  /// </summary>
  public bool IsWithinThePeriod(string id, int index)
  {
    return IsWithinThePeriod(id, index, GetNowTime());
  }
  private bool IsWithinThePeriod(string id, int index, long nowUnixTime)
  {
    List<entityDungeonDispMast> entitys = Get(id);
    if (entitys == null)
    {
      return false;
    }
    // The result is true as soon as one window of the given index matches.
    for (int i = 0, count = entitys.Count; i < count; ++i)
    {
      entityDungeonDispMast entity = entitys[i];
      if (entity != null)
      {
        // The window check also compares the index, so only windows of that index can match.
        if (IsWithinThePeriod(nowUnixTime, index, entity))
        {
          return true;
        }
      }
    }

    return false;
  }

  /// <summary>
  /// 表示対象となっているデータの取得
  /// </summary>
  public List<entityDungeonDispMast> GetWithinThePeriodId(string id, int index)
  {
    return GetWithinThePeriodId(id, index, GetNowTime());
  }
  private List<entityDungeonDispMast> GetWithinThePeriodId(string id, int index, long nowUnixTime)
  {
    List<entityDungeonDispMast> output = null;
    List<entityDungeonDispMast> entitys = Get(id);
    if (entitys == null)
    {
      return null;
    }
    for (int i = 0, count = entitys.Count; i < count; ++i)
    {
      entityDungeonDispMast entity = entitys[i];
      if (entity != null)
      {
        if (IsWithinThePeriod(nowUnixTime, index, entity))
        {
          // The list is created only on the first match, so the caller gets null rather than an
          // empty list when nothing is in period.
          if (output == null)
          {
            output = new List<entityDungeonDispMast>();
          }
          output.Add(entity);
        }
      }
    }

    return output;
  }
  private bool IsWithinThePeriod(long nowUnixTime, int index, entityDungeonDispMast data)
  {
    if (data.index != index)
    {
      return false;
    }

    // 日付が期間内にあるか
    if (nowUnixTime < data.startDt || data.endDt < nowUnixTime)
    {
      return false;
    }

    // 時間判定
    System.DateTime nowLocalDateTime = EarthUtil.NowDateTime();
    // Today's slot runs from the start time up to, but not including, start plus termMinute. With
    // a termMinute of 0, that slot matches nothing.
    System.DateTime start = new System.DateTime(nowLocalDateTime.Year, nowLocalDateTime.Month, nowLocalDateTime.Day, data.startHour, data.startMinute, 0);
    System.DateTime end = start.AddMinutes(data.termMinute);

    // 深夜をまたぐ動作もさせるために、昨日の計算も含める
    System.DateTime yesterday = start.AddDays(-1);
    System.DateTime yesterdayEnd = end.AddDays(-1);

    // The check fails only when the time is outside both slots. For example, with a start of 23:00
    // and 120 minutes, at 00:30 today's slot begins at 23:00 tonight and does not match, but
    // yesterday's 23:00 to 01:00 slot does.
    if ((nowLocalDateTime < start || end <= nowLocalDateTime)
      && (nowLocalDateTime < yesterday || yesterdayEnd <= nowLocalDateTime))
    {
      return false;
    }

    // 曜日判定
    if (!data.IsDayOfWeek(nowLocalDateTime.DayOfWeek))
    {
      return false;
    }
    return true;
  }

}
