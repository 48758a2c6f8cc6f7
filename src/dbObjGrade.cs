using System.Collections.Generic;
using UnityEngine;

// ジェムの合成のランクのマスタ操作.

/// <summary>
/// ジェムの強化のランクのマスタ操作.
/// </summary>
public class dbObjGrade : dbTemplate<dbObjGrade, entityObjGrade, obj_grade_mast_raw>
{
  private static System.Comparison<entityObjGrade> sortComparison;

  /// <summary>
  /// Initializes a new instance of the <see cref="dbObjGrade"/> class.
  /// </summary>
  public dbObjGrade()
  {
    this.cacheFileName = "cacheObjGrade";
  }

  /// <summary>
  /// エンティティデータ設定.
  /// </summary>
  /// <param name="entity">エンティティ</param>
  /// <param name="dict">辞書</param>
  protected override void SetEntity(entityObjGrade entity, Dictionary<string, object> dict)
  {
    entity.id = dbUtil.GetString(dict, "id", null);
    // Missing keys fall back to grade 1, gold 1 and counts of 1, while the raw path below applies
    // no defaults.
    entity.grade = dbUtil.GetInt(dict, "grade", 1);
    entity.valid = dbUtil.GetInt(dict, "valid", 1);
    entity.now_info = dbUtil.GetString(dict, "nowInfo", null);
    entity.gradeup_info = dbUtil.GetString(dict, "gradeupInfo", null);
    entity.rareAppeal = dbUtil.GetInt(dict, "rareAppeal", 0);
    entity.gold = dbUtil.GetInt(dict, "gold", 1);
    entity.time = dbUtil.GetInt(dict, "time", 0);
    entity.rareProb = dbUtil.GetInt(dict, "rareProb", 0);
    entity.itemId = dbUtil.GetString(dict, "itemId", null);
    entity.itemCnt = dbUtil.GetInt(dict, "itemCnt", 1);
    entity.rareItemId = dbUtil.GetString(dict, "rareItemId", null);
    entity.rareItemCnt = dbUtil.GetInt(dict, "rareItemCnt", 1);

    // Groups rows under their item id, so one id holds a list with one entry per grade.
    this.AddIDList(entity, entity.id);
  }

  /// <summary>
  /// エンティティデータ設定.
  /// </summary>
  /// <param name="entity">エンティティ</param>
  /// <param name="raw">プロトコルバッファ</param>
  protected override void SetEntityFromRaw(entityObjGrade entity, obj_grade_mast_raw raw)
  {
    entity.id = raw.id;
    entity.valid = (int)raw.valid;
    entity.grade = (int)raw.grade;
    entity.now_info = raw.nowInfo;
    entity.gradeup_info = raw.gradeupInfo;
    entity.rareAppeal = (int)raw.rareAppeal;
    entity.gold = (int)raw.gold;
    entity.time = (int)raw.time;
    entity.rareProb = (int)raw.rareProb;
    entity.itemId = raw.itemId;
    entity.itemCnt = (int)raw.itemCnt;
    entity.rareItemId = raw.rareItemId;
    entity.rareItemCnt = (int)raw.rareItemCnt;

    this.AddIDList(entity, entity.id);
  }

  /// <summary>
  /// ジェムの強化のランクの情報を説明文に盛り込む情報です.
  /// </summary>
  public enum eINFO_TYPE
  {
    INIT,       // 初期化.
    SHORT,      // 短い.
    INCREASE,   // 能力値の増加.
    RARELY,     // 激レアのバランス.
    BE_ABLE_TO, // この段でこう.

    /// <summary>
    /// Keep last so it equals the number of info types.
    /// </summary>
    NUM,        // 個数.
  };

  /// <summary>
  /// グレードの昇順にソート.
  /// </summary>
  public void SortIDList()
  {
    Dictionary<string, List<entityObjGrade>> id_list = this.GetIDListArry();
    foreach (List<entityObjGrade> list in id_list.Values)
    {
      // Sorts each item's grades ascending. List.Sort is not stable, so duplicate grades may come
      // out in any order, and Get then returns whichever comes first.
      list.Sort((a, b) => { return a.grade - b.grade; });
    }
  }

  public override bool Is(string id)
  {
    // True if the item has any grade at all. It does not check a specific grade.
    return this.m_id_list.ContainsKey(id);
  }

  /// <summary>
  /// 登録済みのID数.
  /// </summary>
  public override int GetCount()
  {
    return this.m_id_list.Count;
  }

  /// <summary>
  /// リスト内データ数.
  /// </summary>
  public int GetCountListItem(string id)
  {
    List<entityObjGrade> list;
    if (this.m_id_list.TryGetValue(id, out list))
    {
      return list.Count;
    }
    return 0;
  }

  public override entityObjGrade Add(entityObjGrade entity)
  {
    return null;
  }

  /// <summary>
  /// 処理後処理.
  /// </summary>
  protected override void AfterProc()
  {
    // Runs after loading, so every per-id list is in grade order before any lookup.
    this.SortIDList();
  }

  /// <summary>
  /// バトスキのグレードを取得します.
  /// </summary>
  public entityObjGrade Get(string id, int grade)
  {
    List<entityObjGrade> entity_list = this.GetIDList(id);
    if (entity_list == null) {
      return null;
    }
    return entity_list.Find((a) => { return a.grade == grade; });
  }

  /// <summary>
  /// エンティティを取得.
  /// </summary>
  /// <param name="id">ID</param>
  /// <param name="grade">強化度</param>
  /// <param name="entity">エンティティ</param>
  /// <returns>取得に成功したか.</returns>
  public bool TryGet(string id, int grade, out entityObjGrade entity)
  {
    entity = this.Get(id, grade);
    return entity != null;
  }

  /// <summary>
  /// 指定のジェムは限界かどうか.
  /// </summary>
  /// <param name="id">ID</param>
  /// <param name="grade">強化度</param>
  public bool IsLimitGrade(string id, int grade)
  {
    // Reports the limit when grade+1 is absent, so grades must run without gaps; an unknown id
    // also counts as being at the limit.
    return this.Get(id, grade + 1) == null;
  }

  /// <summary>
  /// 強化コスト, 持ち金での払う事が出来るか?
  /// </summary>
  /// <param name="id">ID</param>
  /// <param name="grade">強化度</param>
  /// <param name="money">所持玉数</param>
  /// <returns>払えるか</returns>
  public bool CanPayCost(string id, int grade, int money)
  {
    entityObjGrade entity;
    if (this.TryGet(id, grade, out entity))
    {
      // Having exactly the cost is enough to pay.
      return entity.gold <= money;
    }
    return false;
  }

  /// <summary>
  /// 強化コスト.
  /// </summary>
  /// <param name="id">ID</param>
  /// <param name="grade">強化度</param>
  /// <returns>強化コスト</returns>
  public int Cost(string id, int grade)
  {
    entityObjGrade entity;
    if (this.TryGet(id, grade, out entity))
    {
      return entity.gold;
    }
    // An unknown id or grade returns 0, the same as a free grade. Use TryGet or CanPayCost when
    // the two must be told apart.
    return 0;
  }

  /// <summary>
  /// 強化時に渡される合成時アイテム.
  /// </summary>
  /// <param name="id">ID</param>
  /// <param name="grade">強化度</param>
  /// <param name="rare">激レアか</param>
  /// <param name="item_id">出力のアイテムID</param>
  /// <param name="item_cnt">出力のアイテム数</param>
  /// <returns>取得に成功したか.</returns>
  public bool TryGetItemInfo(string id, int grade, bool rare, out string item_id, out int item_cnt)
  {
    // Outputs are cleared first so a failed lookup leaves null and 0.
    item_id = null;
    item_cnt = 0;

    entityObjGrade entity = null;
    if (this.TryGet(id, grade, out entity) == true)
    {
      if (rare == true)
      {
        item_id = entity.rareItemId;
        item_cnt = entity.rareItemCnt;
      }
      else
      {
        item_id = entity.itemId;
        item_cnt = entity.itemCnt;
      }
      return true;
    }
    return false;
  }

  /// <summary>
  /// 激レアか.
  /// </summary>
  /// <param name="id">ID</param>
  /// <param name="grade">強化度</param>
  /// <param name="item_id">アイテムID</param>
  /// <param name="item_cnt">アイテム数</param>
  /// <returns>激レアか.</returns>
  public bool IsRare(string id, int grade, string item_id, int item_cnt)
  {
    entityObjGrade entity = null;
    if (this.TryGet(id, grade, out entity) == true)
    {
      // Both the rare item id and its count must match. string.Compare treats two nulls as equal,
      // so a null id with a matching count counts as rare.
      return (string.Compare(entity.rareItemId, item_id) == 0) && (entity.rareItemCnt == item_cnt);
    }
    return false;
  }
}
