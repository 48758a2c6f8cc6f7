/// <summary>
/// entityPlant.cs
/// </summary>
using System.Collections.Generic;
/// <summary>
/// A plant master row. It adds the name number, display rank, resource file and a per-slot gold
/// cost list to the id and SortID it inherits.
/// </summary>
public class entityPlant : entityTemplate
{
	public int plant_name;
	public int dispRank;
	public string res_file;
	public int[] expandGold;
	public int init_slot;
	//エリア文字列取得
	public string GetResName () { return "base_" + res_file; }
}
/// <summary>
///  dbPlant.cs
/// </summary>
public class dbPlant : dbTemplate<dbPlant, entityPlant, plant_mast_raw> {

	/// <summary>
	/// cacheFileName is the dbTemplate field that names this table's cache file.
	/// </summary>
	public dbPlant()
	{
		cacheFileName = "cachePlant";
	}

	/// <summary>
	/// dbTemplate.AddFromJson calls this once per JSON row before Add. plantName and dispRank are
	/// read with 1 as the third (fallback) argument.
	/// </summary>
	protected override void SetEntity(entityPlant entity, Dictionary<string, object> dict )
	{
        entity.id = dbUtil.GetString(dict, "id" );
        entity.plant_name = (int)dbUtil.GetInt(dict, "plantName", 1);
        entity.dispRank = (int)dbUtil.GetInt(dict, "dispRank", 1);

		entity.init_slot = 1;	//初期開放スロット数は１固定（２スロ目から拡張）

		entity.res_file = dbUtil.GetString(dict, "resFile" );

		// エリア拡張コスト
		entity.expandGold = new int[GAMEDEFINE.PLNAT_EXPAND_MAX];

		// Reads the keys expandGold1 through expandGold{PLNAT_EXPAND_MAX}, passing 0 as the
		// fallback, into slots 0 through PLNAT_EXPAND_MAX-1.
		for (int j = 0; j < GAMEDEFINE.PLNAT_EXPAND_MAX; ++j )
		{
			entity.expandGold[j] = (int)dbUtil.GetInt(dict, "expandGold"+(1+j), 0 );
		}

		// Tags the entity with SortID "sortDisp" and appends it to that named list. AfterProc
		// sorts this list once every row has been read.
		AddIDList(entity, "sortDisp" );
	}
	/// <summary>
	///  セットエンティティフロムロー
	/// </summary>
	/// <param name="entity"></param>
	/// <param name="raw"></param>
	protected override void SetEntityFromRaw(entityPlant entity, plant_mast_raw raw)
	{
		entity.id = raw.id;
		entity.plant_name = (int)raw.plantName;
		entity.dispRank = (int)raw.dispRank;

		entity.init_slot = 1;	//初期開放スロット数は１固定（２スロ目から拡張）

		entity.res_file = raw.resFile;

		// エリア拡張コスト
		entity.expandGold = new int[GAMEDEFINE.PLNAT_EXPAND_MAX];

		// Writes slots 0, 1 and 2 directly, so PLNAT_EXPAND_MAX must be at least 3 or these lines
		// throw IndexOutOfRangeException. Any slots past 2 stay 0.
		entity.expandGold[0] = (int)raw.expandGold1;
		entity.expandGold[1] = (int)raw.expandGold2;
		entity.expandGold[2] = (int)raw.expandGold3;

		AddIDList(entity, "sortDisp");
	}

    /// <summary>
    ///  農園名取得
    /// </summary>
    /// <param name="plant_id"></param>
    /// <returns></returns>
    public string GetPlantName(string plant_id)
	{
		// Returns the numeric plant_name as a string, or null when the id is not loaded.
		entityPlant entity = Get(plant_id);
		if (entity != null)
			return entity.plant_name.ToString();
		return null; 
	}

	/// <summary>
	/// Runs once after all rows are added, on both the JSON path and the MessagePack path.
	/// </summary>
	protected override void AfterProc()
	{
		List<entityPlant> list = GetIDList("sortDisp");
		if (list != null) {
			list.Sort(SortProc);
		}
	}
	private int SortProc(entityPlant a, entityPlant b)
	{
		// Sorts by ascending dispRank, then by ascending plant_name. For example, dispRank 2
		// against 1 gives 1, so the dispRank 1 entity comes first. With equal ranks and names 5
		// and 3 the result is 2, so name 3 comes first.
		int sort = a.dispRank - b.dispRank;
		if(sort == 0)
		{
			return a.plant_name - b.plant_name;
		}
		return sort;
	}

    /// <summary>
    ///  @brief ソートリスト取得
    /// </summary>
    /// <returns></returns>
    public string[] GetSortDispIDList()
	{
		// Reads through the singleton instance. At least one row must have been loaded, because
		// GetIDList returns null for an unknown list name and list.Count would then throw.
		List<entityPlant> list = SingletonMonoBehaviour<dbPlant>.instance.GetIDList("sortDisp");

		string[] plant_list = new string[list.Count];
		int idx = 0;
		foreach (entityPlant entity in SingletonMonoBehaviour<dbPlant>.instance.GetIDList("sortDisp"))
		{
			plant_list[idx] = entity.id;
			idx++;
		}

		return plant_list;
	}

}
