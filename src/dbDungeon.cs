/*
 * Builds an in-memory table of dungeon missions, grouped by objectId, from a JSON or MessagePack
 * master file, and keeps the highest cleared index per objectId. Each loaded row is filled, passed
 * to SetupWork to derive enemies, expected time and battle counts, and then added to the cache.
 * Lookups filter the cached lists: by time-limited status, by index, or by the start point of the
 * route. A load clears the mission cache and the clear records together, so clear data has to be
 * synced or set after the master is loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using UnityEngine;
using MiniJSON;

public class dbDungeon : SingletonMonoBehaviour<dbDungeon>
{
  // 原因が設定されているObjectIDに応じたミッションの配列
  private Dictionary<string, List<entityDungeon>>   m_cache = new Dictionary<string, List<entityDungeon>>();
  // それぞれの原因毎のクリア情報
  private Dictionary<string, int>      m_dungeonClears = new Dictionary<string, int>();

  public class Missions
  {
    // Values of entityDungeon.missionTargetsProgress: 0 not reached, 1 newly cleared (reward not
    // yet shown, see euiBattleResultTarget), 2 cleared.
    public enum eProgress
    {
      CLEAR = 2,
    }
  }
  

  public void Clear()
  {
    // Both tables are emptied here, so LoadCache and LoadMessagePack also drop clear records that
    // were synced before them.
    m_cache.Clear();
    m_dungeonClears.Clear();
  }

  protected override void Awake()
  {
    base.Awake();
    Clear();
  }

  public bool Is(string id)
  {
    return m_cache.ContainsKey(id);
  }
  public void Add(entityDungeon entity)
  {
    // Groups entities by objectId and creates the list the first time an id is seen; adding a
    // duplicate entity appends it again.
    if (m_cache.ContainsKey(entity.objectId))
    {
      m_cache[entity.objectId].Add(entity);
    }
    else
    {
      m_cache.Add(entity.objectId, new List<entityDungeon>());
      m_cache[entity.objectId].Add(entity);
    }
  }
  /// <summary>
  /// 指定されたIDに紐付くミッション配列を返す(0番は除外してあるので注意)
  /// </summary>
  /// <param name="id">オブジェクトID</param>
  /// <param name="excludeWithinThePeriod">期間中を除外するか</param>
  /// <returns></returns>
  public List<entityDungeon> Get(string id, bool excludeWithinThePeriod = true)
  {
    // A null or empty id, or an id that is not cached, yields null rather than an empty list.
    if (string.IsNullOrEmpty(id))
    {
      return null;
    }
    List<entityDungeon> list = null;
    if (m_cache.TryGetValue(id, out list))
    {
      // With the flag set, the caller gets a filtered copy. Without it, the caller gets the cached
      // list itself, so any change made to that list changes the cache.
      if (excludeWithinThePeriod)
      {
        // 期間中データを除く
        List<entityDungeon> removed = new List<entityDungeon>(list);
        // The loop runs backwards so that RemoveAt does not shift entries that are still to be
        // checked. It drops only entries that are limited and not within their period; null
        // entries are kept.
        for (int i = removed.Count - 1; i >= 0; --i)
        {
          entityDungeon entity = removed[i];
          if (entity != null)
          {
            if (entity.isLimited)
            {
              if (entity.isWithinThePeriod == false)
              {
                // 期間外限定
                removed.RemoveAt(i);
              }
            }
          }
        }
        return removed;
      }
      else
      {
        return list;
      }
    }
    return null;
  }
  /// <summary>
  /// 指定されたIDに紐付くミッション情報を返す(0番は除外してあるので注意)
  /// </summary>
  public entityDungeon Get(string id, int index)
  {
    // A positive index is matched exactly against entity.index. Any other index falls through to
    // the first entity that is not a daily mission, or that is a challenge.
    if (index > 0)
    {
      List<entityDungeon> dungeons = Get(id, false);
      if (dungeons != null)
      {
        // The search runs over the unfiltered list, so limited missions outside their period can
        // still be found here.
        foreach (entityDungeon entity in dungeons)
        {
          if (entity.index == index)
          {
            return entity;
          }
        }
      }
    }
    else
    {
      // 第1番Indexは自宅から始まるもの以外を探す
      List<entityDungeon> dungeons = Get(id, false);
      if (dungeons != null)
      {
        foreach (entityDungeon entity in dungeons)
        {
          if( entity.dailyMission == 0 || entity.IsChallenge() )  // ただしデイリーミッションは除く(チャレンジは含む)
          {
            return entity;
          }
        }
      }
    }

    return null;
  }
  /// <summary>
  /// 始点部分がｎオブジェクトIDのものをリストアップして返す
  /// </summary>
  public List<entityDungeon> GetFromStartObjectId(string startObjectId, bool excludeWithinThePeriod = true)
  {
    // Scans every cached list, so the cost grows with the total number of missions. The result is
    // a new list and is empty when nothing matches.
    if (string.IsNullOrEmpty(startObjectId))
    {
      return null;
    }
    List<entityDungeon> findLst = new List<entityDungeon>();
    foreach (List<entityDungeon> lst in m_cache.Values)
    {
      foreach (entityDungeon entity in lst)
      {
        if (entity.routeObjectIdS == startObjectId)
        {
          // When the flag is set, entities whose isWithinThePeriod is true are skipped.
          if(excludeWithinThePeriod)
          {
            if(entity.isWithinThePeriod)
            {
              continue;
            }
          }
          findLst.Add(entity);
        }
      }
    }
    return findLst;
  }

  public Dictionary<string, List<entityDungeon>>.ValueCollection GetAllItems()
  {
    // This is a live view of the cache, so loads, Add and Del change it.
    return m_cache.Values;
  }

  /// <summary>
  /// コレクションを返す
  /// </summary>
  public Dictionary<string, List<entityDungeon>> Gets()
  {
    // Returns the dictionary itself, not a copy.
    return m_cache;
  }

  /// <summary>
  /// 登録済みのIDなら配列ごと削除
  /// </summary>
  public void Del(string id)
  {
    // Removes every mission under the id at once; an unknown id is ignored.
    if (m_cache.ContainsKey(id))
    {
      m_cache.Remove(id);
    }
  }

  // 作業用のデータ登録処理
  private void SetupWork(entityDungeon entity)
  {
    // GetExpectedValue turns the encounter ids into id/value pairs. The fill-in below reads only
    // the first two of them.
    List<entityIdFloat> encounters = SingletonMonoBehaviour<dbEncounterEnemy>.instance.GetExpectedValue(entity.encounters, null);

    // 敵が登録されていない場合は、DBから取得した情報を設定する
    int encounterCount = encounters.Count;
    // Enemy slots are taken from the encounter data only when slot 0 has no id and the first value
    // is positive. Up to two slots are written, and values are truncated to int. For example,
    // values 2.7 and 0.4 give enemy[0] the value 2 and leave enemy[1] unchanged, because 0.4
    // truncates to 0.
    if(encounterCount > 0 && string.IsNullOrEmpty(entity.enemy[0].id) && (int)encounters[0].val > 0)
    {
      for(int ix=0; ix<2; ++ix)
      {
        if(ix < encounterCount && (int)encounters[ix].val > 0)
        {
          entity.enemy[ix].id = encounters[ix].id;
          entity.enemy[ix].val = (int)encounters[ix].val;
        }
      }
    }

    // ダンジョン作業用データ
    entity.enable = false;                  // コード上で進捗管理をするダンジョンを有効化 true: 有効 false: 無効
    // For non-moving missions, one extra unit is added to the expected time for the return quest.
    // For example, a total interval of 5 becomes 6.
    entity.necessary_time = entity.GetTotalInterval();  // 終了までにかかる想定時間(インターバル、エンカウント等の積算値)
    // 拠点移動以外の場合は帰還一クエスト分を足しておく
    if (entity.type != eMISSION_TYPE.MOVING_POINT)
    {
      ++entity.necessary_time;
    }
    entity.battleCnt = 0;                   // 戦闘発生回数
    entity.tuboCnt = 0;                     // ツボ発生回数
    // Here ix holds the encounter count and enableCnt is the position. Each encounter that is a
    // group counts as a battle, and each other non-empty encounter counts as a tubo. Blank entries
    // count as neither.
    for (int ix = entity.encounters.Count, enableCnt=0; enableCnt<ix; ++enableCnt)
    {
      if (dbEncounterEnemy.instance.IsGroup(entity.encounters[enableCnt]))
      {
        entity.battleCnt++;
      }
      else if (!string.IsNullOrEmpty(entity.encounters[enableCnt]))
      {
        entity.tuboCnt++;
      }
    }
    // All bosses together count as a single extra battle. For example, two group encounters, one
    // other encounter and a boss in boss2 give battleCnt 3 and tuboCnt 1.
    if (!string.IsNullOrEmpty(entity.boss1) || !string.IsNullOrEmpty(entity.boss2) || !string.IsNullOrEmpty(entity.boss3))
    {
      entity.battleCnt++;
    }
  }
  /// <summary>
  /// Assumes the text is a JSON array of objects; a non-array result makes rows null and throws.
  /// SharedString reuses identical strings across entries.
  /// </summary>
  private void AddFromJson(string text)
  {
    SharedString share = new SharedString();
    //Json -> Dungeon
    IList rows = Json.Deserialize(text) as IList;
    // Each row has to deserialize to a string-keyed dictionary; chunk is used without a null
    // check.
    int rowCount = rows.Count;
    for (int i = 0; i < rowCount; ++i)
    {
      Dictionary<string, System.Object> chunk = rows[i] as Dictionary<string, System.Object>;
      entityDungeon entity = new entityDungeon();

      entity.objectId = share.Get(dbUtil.GetString(chunk, "objectId"));
      entity.index = dbUtil.GetInt(chunk, "index");
      entity.caption = share.Get(dbUtil.GetString(chunk, "caption"));
      entity.description = share.Get(dbUtil.GetString(chunk, "description"));
      entity.type = (eMISSION_TYPE)dbUtil.GetInt(chunk, "type");
      entity.routeObjectIdS = share.Get(dbUtil.GetString(chunk, "routeObjectIdS"));
      entity.routeObjectIdE = share.Get(dbUtil.GetString(chunk, "routeObjectIdE"));
      entity.vehicleId = share.Get(dbUtil.GetString(chunk, "vehicleId"));
      entity.vehicleMaterial = dbUtil.GetInt(chunk, "vehicleMaterial");
      entity.vehicleDBId = share.Get(dbUtil.GetString(chunk, "vehicleDBId"));
      entity.difficulty = dbUtil.GetInt(chunk, "difficulty", 1);  // dbUtil.GetIntは0が返ってくるので1を指定する
      entity.rank = dbUtil.GetInt(chunk, "rank", 1);              // dbUtil.GetIntは0が返ってくるので1を指定する
      entity.stamina = dbUtil.GetInt(chunk, "stamina");
      entity.itemId = share.Get(dbUtil.GetString(chunk, "itemId"));
      entity.itemCnt = dbUtil.GetInt(chunk, "itemCnt");
      entity.bg = share.Get(dbUtil.GetString(chunk, "bg"));
      entity.enemy = new List<entityIdVal>();
      // This loop always creates MISSION_MONSTER_NUM enemy slots, even when they are empty.
      // SetupWork indexes enemy[0] and enemy[1] on that basis.
      for (int j = 1; j <= GAMEDEFINE.MISSION_MONSTER_NUM; ++j)
      {
        string id = share.Get(dbUtil.GetString(chunk, "enemyId" + j));
        int val = dbUtil.GetInt(chunk, "enemyNum" + j);
        entity.enemy.Add(new entityIdVal(id, val));
      }
      entity.intervals = new List<int>();
      entity.encounters = new List<string>();
      entity.appearTypes = new List<eENEMY_APPEAR_TYPE>();
      entity.appearNodeIds = new List<int>();
      entity.effectFilenames = new List<string>();
      // Only non-empty encounter slots add entries, and they add them to the five parallel lists
      // together, so the lists stay aligned by position. A position may not equal its slot number:
      // if only encounter1 and encounter3 are set, the second entry holds slot 3's interval,
      // appearType and effect.
      for (int ix = 1; ix <= 10; ++ix)
      {
        string encounter = dbUtil.GetString(chunk, "encounter" + ix);
        if (!string.IsNullOrEmpty(encounter))
        {
          if (entity.type == eMISSION_TYPE.FIELD)
          {
            entity.intervals.Add(dbUtil.GetInt(chunk, "interval" + ix, GAMEDEFINE.FLOOR_MARGIN)); // フィールドミッションでDBから割合の設定がされていなかった場合のガードを入れておく(タップの反応速度問題の回避)
          }
          else
          {
            entity.intervals.Add(dbUtil.GetInt(chunk, "interval" + ix));
          }
          entity.appearTypes.Add((eENEMY_APPEAR_TYPE)dbUtil.GetInt(chunk, "appearType" + ix));
          entity.appearNodeIds.Add(dbUtil.GetInt(chunk, "appearNodeId" + ix));
          entity.effectFilenames.Add(share.Get(dbUtil.GetString(chunk, "effectFilename" + ix)));
          entity.encounters.Add(encounter);
        }
      }
      entity.boss1 = share.Get(dbUtil.GetString(chunk, "boss1"));
      entity.boss2 = share.Get(dbUtil.GetString(chunk, "boss2"));
      entity.boss3 = share.Get(dbUtil.GetString(chunk, "boss3"));
      // When any boss is present, the interval from interval11 is appended after the encounter
      // intervals. The intervals list then holds one more entry than encounters.
      if (!string.IsNullOrEmpty(entity.boss1) ||
          !string.IsNullOrEmpty(entity.boss2) ||
          !string.IsNullOrEmpty(entity.boss3))
      {
        if (entity.type == eMISSION_TYPE.FIELD)
        {
          int interval = dbUtil.GetInt(chunk, "interval11", GAMEDEFINE.FLOOR_MARGIN);
          // For field missions, a stored 0 is also replaced by FLOOR_MARGIN here, not only a
          // missing key.
          entity.intervals.Add(interval != 0 ? interval : GAMEDEFINE.FLOOR_MARGIN); // フィールドミッションでDBから割合の設定がされていなかった場合のガードを入れておく(タップの反応速度問題の回避)
        }
        else
        {
          entity.intervals.Add(dbUtil.GetInt(chunk, "interval11"));
        }
        entity.isExistBoss = true;
      }

      entity.bossHp1 = dbUtil.GetByte(chunk, "bossHp1");
      entity.bossHp2 = dbUtil.GetByte(chunk, "bossHp2");
      entity.bossHp3 = dbUtil.GetByte(chunk, "bossHp3");
      entity.bossFinishKind = dbUtil.GetByte(chunk, "bossFinishKind");
      entity.dropProb = dbUtil.GetInt(chunk, "dropProb");
      entity.dropGroupId = share.Get(dbUtil.GetString(chunk, "dropGroupId"));
      entity.rewardExp = dbUtil.GetInt(chunk, "rewardExp");
      entity.firstBox = new List<byte>();
      entity.firstItemId = new List<string>();
      entity.firstItemNum = new List<int>();
      // The first-clear and replay loops each add exactly four entries per list, and empty slots
      // are kept as 0 or empty values.
      for (int ix = 1; ix < 5; ++ix)
      {
        byte firstBox = dbUtil.GetByte(chunk, "firstBox" + ix);
        string firstItemId = share.Get(dbUtil.GetString(chunk, "firstItemId" + ix));
        int firstItemNum = dbUtil.GetInt(chunk, "firstItemNum" + ix);
        entity.firstBox.Add(firstBox);
        entity.firstItemId.Add(firstItemId);
        entity.firstItemNum.Add(firstItemNum);
      }
      entity.replayBox = new List<byte>();
      entity.replayItemId = new List<string>();
      entity.replayItemNum = new List<int>();
      for (int ix = 1; ix < 5; ++ix)
      {
        byte replayBox = dbUtil.GetByte(chunk, "replayBox" + ix);
        string replayItemId = share.Get(dbUtil.GetString(chunk, "replayItemId" + ix));
        int replayItemNum = dbUtil.GetInt(chunk, "replayItemNum" + ix);
        entity.replayBox.Add(replayBox);
        entity.replayItemId.Add(replayItemId);
        entity.replayItemNum.Add(replayItemNum);
      }
      entity.missionTargets = new List<string>();
      entity.targetRewardItemId = new List<string>();
      entity.targetRewardItemCnt = new List<int>();
      // missionTargets, the two reward lists and missionTargetsProgress all get MISSION_TARGET_NUM
      // entries, so one position refers to the same target in each of them.
      for (int ix = 1; ix < GAMEDEFINE.MISSION_TARGET_NUM + 1; ++ix)
      {
        entity.missionTargets.Add(share.Get(dbUtil.GetString(chunk, "missionTarget" + ix)));
        entity.targetRewardItemId.Add(share.Get(dbUtil.GetString(chunk, "targetRewardItemId" + ix)));
        entity.targetRewardItemCnt.Add(dbUtil.GetInt(chunk, "targetRewardItemCnt" + ix));
      }
      entity.targetCompleteItemId = share.Get(dbUtil.GetString(chunk, "targetCompleteItemId"));
      entity.targetCompleteItemCnt = dbUtil.GetInt(chunk, "targetCompleteItemCnt");
      entity.bgmMission = share.Get(dbUtil.GetString(chunk, "bgmMission"));
      entity.bgmBattleEnemy = share.Get(dbUtil.GetString(chunk, "bgmBattleEnemy"));
      entity.bgmBattleBoss = share.Get(dbUtil.GetString(chunk, "bgmBattleBoss"));
      // When bgmResult is missing, the result music falls back to the mission music that was just
      // read.
      entity.bgmResult = share.Get(dbUtil.GetString(chunk, "bgmResult", entity.bgmMission));
      entity.dailyMission = dbUtil.GetByte(chunk, "dailyMission");
      entity.multiPlay = dbUtil.GetByte(chunk, "multiPlay");
      entity.multiBonusGroupId = share.Get(dbUtil.GetString(chunk, "multiBonusGroupId"));
      // ダンジョン作業用データ
      entity.bossBattleDt = 0;                // ボスと戦った日時(UNIXTIME)(小数誤差を抑えるため整数値)
      entity.lastClearedDt = 0;               // ラスト周回をクリアした日時(UNIXTIME)
      entity.clear_count = 0;                 // ダンジョンのクリア回数
      entity.notice = 1;                      // お知らせ通知対象
      entity.missionTargetsProgress = new List<int>();
      for (int ix = 1; ix < GAMEDEFINE.MISSION_TARGET_NUM + 1; ++ix)
      {
        entity.missionTargetsProgress.Add(0);
      }

      // SetupWork runs after the entity is fully filled, because it reads enemy, encounters, the
      // intervals behind GetTotalInterval, type and the bosses.
      SetupWork(entity);
      Add(entity);
    }
  }

  public bool LoadCache(string filename)
  {
    string fullfile = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.eLOAD_PATH_RAW, false);
    TextReader reader = new TextReader(fullfile, filename);
    // The cache is cleared only when the file exists, so a failed load keeps the previous data and
    // returns false.
    if (reader.Exist())
    {
      Clear();
      AddFromJson(reader.text);
      return true;
    }
    return false;
  }
  private void AddFromMsgPack(byte[] bytes)
  {
    MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();
    // Each unpacked row is converted by SetFromRaw and then goes through the same SetupWork and
    // Add steps as the JSON path.
    dungeon_mast_raw[] rows = packer.Unpack<dungeon_mast_raw[]>(bytes);
    for (int i = 0; i < rows.Length; ++i)
    {
      entityDungeon entity = new entityDungeon();
      entity.SetFromRaw(rows[i]);

      SetupWork(entity);
      Add(entity);
    }
  }
  public bool LoadMessagePack(string filename)
  {
    CacheReader reader = new CacheReader();
    reader.Initialize(filename, eLOAD_PATH.eLOAD_PATH_RAW, true);
    // The reader is terminated on both the success path and the failure path.
    if (reader.Exist())
    {
      Clear();
      AddFromMsgPack(reader.GetAllBytes());
      reader.Terminate();
      return true;
    }
    reader.Terminate();
    return false;
  }

  /// <summary>
  /// クリアー情報の更新
  /// </summary>
  /// <param name="dungeonClears"></param>
  public void SyncDungeonClears(IList dungeonClears)
  {
    // Each entry overwrites the stored index, even when that lowers it, and a later entry for the
    // same objectId wins. Entries with an empty objectId are skipped.
    foreach (IDictionary chunk in dungeonClears)
    {
      string objectId = dbUtil.GetString(chunk, "objectId");
      int index = dbUtil.GetInt(chunk, "index");
      if(!string.IsNullOrEmpty(objectId))
      {
        m_dungeonClears[objectId] = index;
      }
    }
  }
  public void SetClearIndex(string objectId, int index)
  {
    // The stored index only ever rises. A lower index is ignored, and an equal index rewrites the
    // same value.
    if (m_dungeonClears.ContainsKey(objectId))
    {
      if (m_dungeonClears[objectId] > index)
      {
        return;
      }
    }
    m_dungeonClears[objectId] = index;
  }
  public int GetClearIndex(string objectId)
  {
    int index = 0;
    if (m_dungeonClears.TryGetValue(objectId, out index))
    {
      return index;
    }
    return 0;
  }
  public bool IsClear(entityDungeon dungeon)
  {
    // Any index at or below the stored one counts as cleared. For example, with a stored 3,
    // indices 1 to 3 are clear and 4 is not. With no record, only indices of 0 or less count as
    // cleared.
    if (dungeon.index <= GetClearIndex(dungeon.objectId))
    {
      return true;
    }
    return false;
  }
  /// <summary>
  /// プレイヤーの位置を調べるために、指定されたミッションに関わるオブジェクトIDのリストを返す
  /// </summary>
  public List<string> GetObjects(string missionId, int missionIndex)
  {
    List<string> objects = new List<string>();
    // An index of 0 or less goes through the index lookup's fallback that picks the first
    // non-daily mission.
    entityDungeon dungeon = Get(missionId, missionIndex);
    if (dungeon != null)
    {
      // A moving mission returns its start and end points plus the field-mission id. Every other
      // type returns only its own objectId, and an unknown mission returns an empty list.
      if (dungeon.type == eMISSION_TYPE.MOVING_POINT)
      {
        objects.Add(dungeon.routeObjectIdS);
        objects.Add(dungeon.routeObjectIdE);
        objects.Add(GAMEDEFINE.FIELDMISSION_OBJECT_ID);           // 拠点間移動の場合はフィールドミッションもチェックする
      }
      else
      {
        objects.Add(dungeon.objectId);
      }
    }
    return objects;
  }
  /// <summary>
  /// ミッションクリア時に表示するボスアイコンを取得する
  /// </summary>
  public string GetBossIcon(entityDungeon mission)
  {
    // The boss with the strictly highest HP wins, and ties keep the earlier boss. For example, HP
    // values 5, 8 and 8 pick boss2. boss1 is returned even when it is empty and no other boss has
    // more HP.
    string iconId = mission.boss1;
    byte maxHp = mission.bossHp1;
    if (!string.IsNullOrEmpty(mission.boss2) && maxHp < mission.bossHp2)
    {
      iconId = mission.boss2;
      maxHp = mission.bossHp2;
    }
    if (!string.IsNullOrEmpty(mission.boss3) && maxHp < mission.bossHp3)
    {
      iconId = mission.boss3;
      maxHp = mission.bossHp3;
    }
    return iconId;
  }

  public static string RewardBoxIndexToItemID(byte index)
  {
    // Only box indices 1 to 4 and 7 to 9 map to an item id; every other index gives null.
    switch (index)
    {
    case 1: return "ITMG1500";
    case 2: return "ITMG1501";
    case 3: return "ITMG1502";
    case 4: return "ITMG1503";
    case 7: return "ITMG1506";
    case 8: return "ITMG1507";
    case 9: return "ITMG1508";
    }
    return null;
  }
}
